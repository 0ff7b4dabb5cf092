/*
 * Supplies the base for single-choice filters: it stores the filter type, the options, an activity
 * test and the apply callback, and holds one selected Value. IsActive asks the test about the
 * current Value. SetFilter calls back with that Value only when the builder is non-null and the
 * test passes.
 */
using System;
using Ixritec.BusinessLayer.Monitorings;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Ixritec.ApplicationLayer.Monitorings.Filters
{
    public abstract class HistoricalMonitoringProductOneFromManyFilter<T> : HistoricalMonitoringProductFilter
    {
        private readonly HistoricalMonitoringProductFilterType _filterType;
        private readonly IEnumerable<T> _availableValues;
        private readonly Func<T, bool> _getIsActive;
        private readonly Func<MonitoringProductCollectionFilterBuilder, T, Task> _executeSetFilter;


        protected HistoricalMonitoringProductOneFromManyFilter(HistoricalMonitoringProductFilterType filterType,
            IEnumerable<T> availableValues, Func<T, bool> getIsActive, Func<MonitoringProductCollectionFilterBuilder, T, Task> executeSetFilter)
        {
            _filterType = filterType;
            _availableValues = availableValues;
            _getIsActive = getIsActive;
            _executeSetFilter = executeSetFilter;
        }


        public override HistoricalMonitoringProductFilterType Type => _filterType;

        public override bool IsActive => _getIsActive(Value);


        public T Value { get; set; }
        public IEnumerable<T> AvailableValues => _availableValues;


        public override void ClearValue()
        {
            // Resets to default(T), which is null for reference types, false for bool and the zero
            // member for enums; whether that counts as inactive depends on the activity test.
            Value = default(T);
        }


        internal override async Task<bool> SetFilter(MonitoringProductCollectionFilterBuilder filter)
        {
            bool result = false;

            // Returns false without calling back when the builder is null or the current Value
            // fails the activity test.
            if (filter != null && IsActive)
            {
                await _executeSetFilter(filter, Value);

                result = true;
            }
            return result;
        }
    }
}
