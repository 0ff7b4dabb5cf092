/*
 * Filters customers by credit block. The value is a nullable bool chosen from true and false, and
 * null means the filter is inactive. When applied, true keeps customers with a credit block and
 * false keeps those without.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.BusinessLayer.Customers;

namespace Ixritec.ApplicationLayer.Customers.Filters;

public class CustomerCreditBlockFilter : CustomerOneFromManyFilter<bool?>
{
	internal CustomerCreditBlockFilter()
		: base(CustomerFilterType.CreditBlock, new List<bool?> { true, false }, GetIsActive, ExecuteSetFilter)
	{
	}

	internal override bool HasAvailableItems => true;

	/// <summary>
	/// Copies the restored value and raises OnValueChanged only when it differs from the current
	/// one.
	/// </summary>
	internal override void SetNewValue(SerializedCustomerFilterValue newValue)
	{
		if (!object.Equals(base.Value, newValue.CreditBlockValue))
		{
			base.Value = newValue.CreditBlockValue;
			OnValueChanged();
		}
	}

	private static Task ExecuteSetFilter(CustomerCollectionFilterBuilder filter, bool? value)
	{
		if (value.Value)
		{
			filter.FilterCustomerWithCreditBlock();
		}
		else
		{
			filter.FilterCustomerWithoutCreditBlock();
		}
		// Task.FromResult(0) returns the Task required by the delegate type, since the builder
		// calls are synchronous.
		return Task.FromResult(0);
	}

	private static bool GetIsActive(bool? value)
	{
		return value.HasValue;
	}
}
