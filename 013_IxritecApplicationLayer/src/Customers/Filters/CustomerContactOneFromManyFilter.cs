/*
 * Base class for customer contact filters where one value of type T is chosen from a fixed set.
 * Subclasses pass in the filter type, the choices, a predicate that decides from the current value
 * whether the filter is active, and a delegate that applies the value to a contact filter builder.
 * SetFilter calls that delegate only when there is a builder and the filter is active, and returns
 * true when it did.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.BusinessLayer.Customers;

namespace Ixritec.ApplicationLayer.Customers.Filters;

public abstract class CustomerContactOneFromManyFilter<T> : CustomerContactFilter
{
	private readonly CustomerContactFilterType _filterType;

	private readonly IEnumerable<T> _availableValues;

	private readonly Func<T, bool> _getIsActive;

	private readonly Func<CustomerContactCollectionFilterBuilder, T, Task> _executeSetFilter;

	public override CustomerContactFilterType Type => _filterType;

	/// <summary>
	/// Recomputed on every read by running the predicate on the current Value.
	/// </summary>
	public override bool IsActive => _getIsActive.Invoke(Value);

	public T Value { get; set; }

	public IEnumerable<T> AvailableValues => _availableValues;

	/// <summary>
	/// True only when at least one choice exists.
	/// </summary>
	internal override bool HasAvailableItems => AvailableValues.Any();

	protected CustomerContactOneFromManyFilter(CustomerContactFilterType filterType, IEnumerable<T> availableValues, Func<T, bool> getIsActive, Func<CustomerContactCollectionFilterBuilder, T, Task> executeSetFilter)
	{
		_filterType = filterType;
		_availableValues = availableValues;
		_getIsActive = getIsActive;
		_executeSetFilter = executeSetFilter;
	}

	public override void ClearValue()
	{
		// Resets to default(T), for example null for bool?. A HasValue-style predicate then
		// reports the filter as inactive.
		Value = default(T);
	}

	internal override async Task<bool> SetFilter(CustomerContactCollectionFilterBuilder filter)
	{
		bool result = false;
		if ((object)filter != null && IsActive)
		{
			// The delegate receives the current Value, which the IsActive check has just accepted.
			await _executeSetFilter(filter, Value);
			result = true;
		}
		return result;
	}
}
