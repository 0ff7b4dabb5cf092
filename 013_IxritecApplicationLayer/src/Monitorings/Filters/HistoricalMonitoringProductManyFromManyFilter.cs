/*
 * Supplies the base for multi-select filters: it stores the filter type, the options and the apply
 * callback, and keeps the selection as a list. The filter is active only while that list is
 * non-null and non-empty, and SetFilter then passes the list itself to the callback.
 */
using System;
using Ixritec.BusinessLayer.Monitorings;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Ixritec.ApplicationLayer.Monitorings.Filters
{
    public abstract class HistoricalMonitoringProductManyFromManyFilter<T> : HistoricalMonitoringProductFilter
    {
        private readonly HistoricalMonitoringProductFilterType _filterType;
        private readonly IEnumerable<T> _availableValues;
        private readonly Func<MonitoringProductCollectionFilterBuilder, IEnumerable<T>, Task> _executeSetFilter;


        protected HistoricalMonitoringProductManyFromManyFilter(HistoricalMonitoringProductFilterType filterType,
            IEnumerable<T> availableValues, Func<MonitoringProductCollectionFilterBuilder, IEnumerable<T>, Task> executeSetFilter)
        {
            _filterType = filterType;
            _availableValues = availableValues;
            _executeSetFilter = executeSetFilter;
            // Starting with an empty list keeps a new filter inactive and lets callers add to
            // Value without a null check.
            Value = new List<T>();
        }


        public override HistoricalMonitoringProductFilterType Type => _filterType;

        public override bool IsActive => Value != null && Value.Count > 0;


        public List<T> Value { get; set; }
        public IEnumerable<T> AvailableValues => _availableValues;


        public override void ClearValue()
        {
            Value = new List<T>();
        }


        internal override async Task<bool> SetFilter(MonitoringProductCollectionFilterBuilder filter)
        {
            bool result = false;

            // Returns false without calling back when the builder is null or nothing is selected,
            // so callers can tell whether the filter was applied.
            if (filter != null && IsActive)
            {
                await _executeSetFilter(filter, Value);

                result = true;
            }
            return result;
        }
    }
}
