/*
 * Holds the settings of a contract filter: an optional date, a comparison operator that starts as
 * HigherOrEqual, and contract type and status lists that start empty, so callers can add to them
 * without null checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.ApplicationLayer.Contracts;
using Ixritec.ApplicationLayer.Core.Attributes;
using Ixritec.ApplicationLayer.Core.Filters;

namespace Ixritec.ApplicationLayer.Customers.Filters;

public class ContractFilterValue
{
	[ParameterlessConstructor]
	public ContractFilterValue()
	{
		Operator = FilterSettingOperator.HigherOrEqual;
		ContractStatusValues = new List<ContractStatus>();
		ContractTypeValues = new List<ContractType>();
	}

	public DateTime? Date { get; set; }

	public FilterSettingOperator Operator { get; set; }

	public List<ContractType> ContractTypeValues { get; set; }

	public List<ContractStatus> ContractStatusValues { get; set; }

	public bool Equals(ContractFilterValue filterValue)
	{
		if (filterValue == null)
		{
			return false;
		}

		// The list checks run in one direction only: they test that every type and status in the
		// other value is also in this one. For example, other {A} against this {A, B} returns
		// true. Date and operator must match exactly.
		return object.Equals(filterValue.Date, Date) && object.Equals(filterValue.Operator, Operator) && !filterValue.ContractTypeValues.Except(ContractTypeValues).Any() && !filterValue.ContractStatusValues.Except(ContractStatusValues).Any();
	}
}
