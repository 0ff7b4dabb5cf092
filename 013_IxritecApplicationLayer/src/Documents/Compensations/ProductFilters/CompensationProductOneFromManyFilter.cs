/*
 * Shared state for a CompensationProductFilter whose value is picked from a fixed set. The
 * subclass gives the type, the set, an active test and a setter once, through the constructor.
 * Callers assign Value, IsActive evaluates the test on it, and SetFilter forwards builder and
 * value to the setter only when both checks pass.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.ApplicationLayer.Documents.Compensations.ProductFilters
{
    public abstract class CompensationProductOneFromManyFilter<T> : CompensationProductFilter
    {
        private readonly CompensationProductFilterType _filterType;

        private readonly IEnumerable<T> _availableValues;

        private readonly Func<T, bool> _getIsActive;

        private readonly Func<ProductCollectionFilterBuilder, T, Task> _executeSetFilter;

        protected CompensationProductOneFromManyFilter(CompensationProductFilterType filterType, IEnumerable<T> availableValues,
            Func<T, bool> getIsActive, Func<ProductCollectionFilterBuilder, T, Task> executeSetFilter)
        {
            _filterType = filterType;
            // Kept by reference; a deferred sequence would be re-enumerated each time
            // HasAvailableItems calls Any.
            _availableValues = availableValues;
            _getIsActive = getIsActive;
            _executeSetFilter = executeSetFilter;
        }

        public override CompensationProductFilterType Type
        {
            get { return _filterType; }
        }

        public override bool IsActive
        {
            get { return _getIsActive(Value); }
        }

        /// <summary>
        /// There is no check that the assigned value belongs to AvailableValues.
        /// </summary>
        public T Value { get; set; }

        public IEnumerable<T> AvailableValues
        {
            get { return _availableValues; }
        }

        public override void ClearValue()
        {
            // Resets to null for nullable types, which the validation filter's active test reads
            // as no selection.
            Value = default(T);
        }

        internal override async Task<bool> SetFilter(ProductCollectionFilterBuilder filter)
        {
            var setFilter = false;

            // Returns false without calling the setter for a null builder or an inactive value. An
            // exception from the setter propagates to the caller.
            if (filter != null && IsActive)
            {
                await _executeSetFilter(filter, Value);
                setFilter = true;
            }

            return setFilter;
        }
    }
}
