/*
 * Holds a single-select filter: Value is one of AvailableValues, and an injected predicate decides
 * whether that choice actually restricts anything. SetFilter passes the value to an injected
 * callback only when the predicate says it is active.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.BusinessLayer.Monitorings;

namespace Ixritec.ApplicationLayer.Monitorings.Filters
{
	public abstract class EditableMonitoringProductOneFromManyFilter<T> : EditableMonitoringProductFilter
	{
		private readonly EditableMonitoringProductFilterType _filterType;
		private readonly IEnumerable<T> _availableValues;
		private readonly Func<T, bool> _getIsActive;
		private readonly Func<MonitoringProductCollectionFilterBuilder, T, Task> _executeSetFilter;

		protected EditableMonitoringProductOneFromManyFilter(EditableMonitoringProductFilterType filterType, IEnumerable<T> availableValues, Func<T, bool> getIsActive, Func<MonitoringProductCollectionFilterBuilder, T, Task> executeSetFilter)
		{
			_filterType = filterType;
			_availableValues = availableValues;
			_getIsActive = getIsActive;
			_executeSetFilter = executeSetFilter;
		}

		public override EditableMonitoringProductFilterType Type => _filterType;
		/// <summary>
		/// Activity is left to the subclass predicate, so a choice such as an All option can be a
		/// valid value and still be inactive.
		/// </summary>
		public override bool IsActive => _getIsActive(Value);

		public T Value { get; set; }
		public IEnumerable<T> AvailableValues => _availableValues;

		public override void ClearValue()
		{
			// default(T) is null for reference types and false for bool; whether that counts as
			// inactive is decided by the predicate.
			Value = default(T);
		}

		internal override async Task<bool> SetFilter(MonitoringProductCollectionFilterBuilder filter)
		{
			var changed = false;

			// A null builder or an inactive choice skips the callback and returns false.
			if (filter != null && IsActive)
			{
				await _executeSetFilter(filter, Value);
				changed = true;
			}

			return changed;
		}
	}
}
