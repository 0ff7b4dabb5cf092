/*
 * Holds a multi-select filter where callers fill Value with any subset of the fixed
 * AvailableValues. SetFilter hands that list to the injected callback only when it is non-empty.
 * An empty or null list leaves the builder untouched and reports no change.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.BusinessLayer.Monitorings;

namespace Ixritec.ApplicationLayer.Monitorings.Filters
{
	public abstract class EditableMonitoringProductManyFromManyFilter<T> : EditableMonitoringProductFilter
	{
		private readonly EditableMonitoringProductFilterType _filterType;
		private readonly IEnumerable<T> _availableValues;
		private readonly Func<MonitoringProductCollectionFilterBuilder, IEnumerable<T>, Task> _executeSetFilter;

		protected EditableMonitoringProductManyFromManyFilter(EditableMonitoringProductFilterType filterType, IEnumerable<T> availableValues, Func<MonitoringProductCollectionFilterBuilder, IEnumerable<T>, Task> executeSetFilter)
		{
			_filterType = filterType;
			_availableValues = availableValues;
			_executeSetFilter = executeSetFilter;

			// Starting with an empty list keeps IsActive false until something is selected, and
			// ClearValue restores that same state.
			Value = new List<T>();
		}

		public override EditableMonitoringProductFilterType Type => _filterType;
		public override bool IsActive => Value != null && Value.Count > 0;

		public List<T> Value { get; set; }		
		public IEnumerable<T> AvailableValues => _availableValues;

		public override void ClearValue()
		{
			Value = new List<T>();
		}

		internal override async Task<bool> SetFilter(MonitoringProductCollectionFilterBuilder filter)
		{
			var changed = false;

			// Returns false for a null builder or an empty selection, so callers can tell whether
			// any condition was added.
			if (filter != null && IsActive)
			{
				await _executeSetFilter(filter, Value);
				changed = true;
			}

			return changed;
		}
	}
}
