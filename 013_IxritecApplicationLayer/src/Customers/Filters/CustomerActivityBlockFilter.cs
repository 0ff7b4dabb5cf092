/*
 * Filters customers by activity block. The value is a nullable bool chosen from true and false,
 * and null means the filter is inactive. When applied, true keeps blocked customers and false
 * keeps unblocked ones.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.BusinessLayer.Customers;

namespace Ixritec.ApplicationLayer.Customers.Filters;

public class CustomerActivityBlockFilter : CustomerOneFromManyFilter<bool?>
{
	internal CustomerActivityBlockFilter()
		: base(CustomerFilterType.ActivityBlock, new List<bool?> { true, false }, GetIsActive, ExecuteSetFilter)
	{
	}

	internal override bool HasAvailableItems => true;

	/// <summary>
	/// OnValueChanged fires only when the restored value differs, so applying the same saved
	/// setting again raises no change.
	/// </summary>
	internal override void SetNewValue(SerializedCustomerFilterValue newValue)
	{
		if (!object.Equals(base.Value, newValue.ActivityBlockValue))
		{
			base.Value = newValue.ActivityBlockValue;
			OnValueChanged();
		}
	}

	private static Task ExecuteSetFilter(CustomerCollectionFilterBuilder filter, bool? value)
	{
		if (value.Value)
		{
			filter.FilterCustomerWithActivityBlock();
		}
		else
		{
			filter.FilterCustomerWithoutActivityBlock();
		}
		// Task.FromResult(0) wraps the synchronous builder calls in the Task that the base
		// delegate signature requires.
		return Task.FromResult(0);
	}

	private static bool GetIsActive(bool? value)
	{
		return value.HasValue;
	}
}
