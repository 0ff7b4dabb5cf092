/*
 * Filters customers by the direct flag. The value is a nullable bool chosen from true and false,
 * and null means the filter is inactive. When applied, true selects direct customers and false
 * selects the rest.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.BusinessLayer.Customers;

namespace Ixritec.ApplicationLayer.Customers.Filters;

public class CustomerDirectFilter : CustomerOneFromManyFilter<bool?>
{
	internal CustomerDirectFilter()
		: base(CustomerFilterType.Direct, new List<bool?> { true, false }, GetIsActive, ExecuteSetFilter)
	{
	}

	internal override bool HasAvailableItems => true;

	/// <summary>
	/// Skips the update and OnValueChanged when the restored value equals the current one.
	/// </summary>
	internal override void SetNewValue(SerializedCustomerFilterValue newValue)
	{
		if (!object.Equals(base.Value, newValue.DirectValue))
		{
			base.Value = newValue.DirectValue;
			OnValueChanged();
		}
	}

	private static Task ExecuteSetFilter(CustomerCollectionFilterBuilder filter, bool? value)
	{
		if (value.Value)
		{
			filter.FilterCustomerWithDirect();
		}
		else
		{
			filter.FilterCustomerWithoutDirect();
		}
		// A completed Task satisfies the base delegate signature for this synchronous work.
		return Task.FromResult(0);
	}

	private static bool GetIsActive(bool? value)
	{
		return value.HasValue;
	}
}
