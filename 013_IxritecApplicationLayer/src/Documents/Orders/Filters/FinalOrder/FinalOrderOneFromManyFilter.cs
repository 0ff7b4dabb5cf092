/*
 * Base for final-order filters whose selection is a single value of type T, picked from a supplied
 * list. The subclass passes in the filter type, the list, a test and an async action. The test
 * decides from the current Value whether the filter is active. The action writes Value into a
 * collection filter builder.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.BusinessLayer.Documents.Orders;

namespace Ixritec.ApplicationLayer.Documents.Orders.Filters.FinalOrder
{
    public abstract class FinalOrderOneFromManyFilter<T> : FinalOrderFilter
    {
        private readonly FinalOrderFilterType _filterType;
        private readonly IEnumerable<T> _availableValues;
        private readonly Func<T, bool> _getIsActive;
        private readonly Func<FinalOrderCollectionFilterBuilder, T, Task> _executeSetFilter;

        protected FinalOrderOneFromManyFilter(FinalOrderFilterType filterType, IEnumerable<T> availableValues,
            Func<T, bool> getIsActive, Func<FinalOrderCollectionFilterBuilder, T, Task> executeSetFilter)
        {
            _filterType = filterType;
            _availableValues = availableValues;
            _getIsActive = getIsActive;
            _executeSetFilter = executeSetFilter;
        }

        public override FinalOrderFilterType Type => _filterType;

        /// <summary>
        /// Recomputed on every read by passing the current Value to the supplied test.
        /// </summary>
        public override bool IsActive => _getIsActive(Value);

        public T Value { get; set; }

        public IEnumerable<T> AvailableValues => _availableValues;

        public override void ClearValue()
        {
            Value = default(T);
        }

        /// <summary>
        /// Returns false and skips the action when the builder is null or the filter is inactive.
        /// True means the action was awaited to completion.
        /// </summary>
        internal override async Task<bool> SetFilter(FinalOrderCollectionFilterBuilder filter)
        {
            var result = false;

            if (filter != null)
            {
                if (IsActive)
                {
                    await _executeSetFilter(filter, Value);
                    result = true;
                }
            }

            return result;
        }        
    }
}
