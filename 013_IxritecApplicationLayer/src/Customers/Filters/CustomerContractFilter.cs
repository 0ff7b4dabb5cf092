/*
 * Filters customers by contract date, contract type and contract status, stored in a
 * ContractFilterValue. SetFilter maps types to their BL objects, casts statuses to the BL enum,
 * and converts the operator through the repository, then calls the builder on CustomTaskScheduler.
 * SetNewValue compares the stored settings as sets and copies them only when they differ.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Contracts;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Filters;
using Ixritec.BusinessLayer.Customers;

namespace Ixritec.ApplicationLayer.Customers.Filters;

public class CustomerContractFilter : CustomerFilter
{
	/// <summary>
	/// Converts the application-layer comparison operator into the BL one when the filter is
	/// applied.
	/// </summary>
	private readonly FilterSettingOperatorRepository _repository;

	public ContractFilterValue Value { get; private set; }

	public IEnumerable<ContractStatus> ContractStatusPossibleValues { get; private set; }

	public IEnumerable<ContractType> ContractTypePossibleValues { get; private set; }

	public override CustomerFilterType Type => CustomerFilterType.Contract;

	public override bool IsActive
	{
		get
		{
			// Inactive only when there is no date and both lists are empty. Any one of the three
			// settings activates the filter.
			if (!Value.Date.HasValue && !Value.ContractTypeValues.Any<ContractType>())
			{
				return Value.ContractStatusValues.Any<ContractStatus>();
			}

			return true;
		}
	}

	internal override bool HasAvailableItems => true;

	internal CustomerContractFilter(IEnumerable<ContractStatus> contractStatusPossibleValues, IEnumerable<ContractType> contractTypePossibleValues)
	{
		Value = new ContractFilterValue();
		_repository = new FilterSettingOperatorRepository();
		ContractStatusPossibleValues = contractStatusPossibleValues;
		ContractTypePossibleValues = contractTypePossibleValues;
	}

	/// <summary>
	/// Operator is left as it is, so a date set later reuses the previous operator.
	/// </summary>
	public override void ClearValue()
	{
		Value.Date = null;
		Value.ContractStatusValues.Clear();
		Value.ContractTypeValues.Clear();
	}

	internal override async Task<bool> SetFilter(CustomerCollectionFilterBuilder filter)
	{
		bool result = false;
		if ((object)filter != null && IsActive)
		{
			await CustomTaskScheduler.Schedule(delegate
			{
				// Statuses are cast directly to the BL enum, so both enums rely on matching
				// underlying values. Types go through BlContractType.
				filter.FilterCustomersWithContacts(Value.ContractTypeValues.Select((ContractType x) => x.BlContractType), Value.ContractStatusValues.Select<ContractStatus, Ixritec.BusinessLayer.Contracts.ContractStatus>((ContractStatus x) => (Ixritec.BusinessLayer.Contracts.ContractStatus)x), Value.Date, _repository.TransformComparsionOperatorFromAlToBl(Value.Operator));
				result = true;
			});
		}
		return result;
	}

	internal override void SetNewValue(SerializedCustomerFilterValue value)
	{
		// Compares date and operator, then runs Except in both directions on type ids and
		// statuses, so list order and duplicates are ignored. For example, current {1, 2} against
		// stored {2, 1} counts as unchanged. A null stored list counts as empty.
		if (!object.Equals(Value.Date, value.ContractFilterSettings.Date.ContractValidFrom) || !object.Equals(Value.Operator, value.ContractFilterSettings.Date.ContractDateOperator) || Value.ContractTypeValues.Select((ContractType x) => x.BlContractType.ContractTypeInternalId).Except(value.ContractFilterSettings.ContractTypeInternalIds ?? new List<int>()).Any() || Value.ContractStatusValues.Except(value.ContractFilterSettings.ContractStatuses ?? new List<ContractStatus>()).Any()
			|| (value.ContractFilterSettings.ContractTypeInternalIds ?? new List<int>()).Except(Value.ContractTypeValues.Select((ContractType x) => x.BlContractType.ContractTypeInternalId)).Any()
			|| (value.ContractFilterSettings.ContractStatuses ?? new List<ContractStatus>()).Except(Value.ContractStatusValues).Any())
		{
			Value.Date = value.ContractFilterSettings.Date.ContractValidFrom;
			Value.Operator = value.ContractFilterSettings.Date.ContractDateOperator;
			Value.ContractStatusValues.Clear();
			Value.ContractStatusValues.AddRange(value.ContractFilterSettings.ContractStatuses ?? new List<ContractStatus>());
			Value.ContractTypeValues.Clear();
			// Types are rebuilt from ContractTypePossibleValues by internal id, so ids with no
			// matching possible value are dropped.
			Value.ContractTypeValues.AddRange(ContractTypePossibleValues.Where((ContractType x) => (value.ContractFilterSettings.ContractTypeInternalIds ?? new List<int>()).Contains(x.BlContractType.ContractTypeInternalId)));
			OnValueChanged();
		}
	}
}
