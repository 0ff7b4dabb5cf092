/*
 * Holds the common state of a filter whose value is chosen from a fixed set: the type, the set, an
 * active test and a setter, all given once by a subclass. Value is set from outside, and IsActive
 * runs the test on it. SetFilter calls the setter only when a builder is given and the test
 * passes.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.ApplicationLayer.Documents.Compensations.ProductFilters
{
    public abstract class CompensatedProductOneFromManyFilter<T> : CompensatedProductFilter
    {
        private readonly CompensatedProductFilterType _filterType;

        private readonly IEnumerable<T> _availableValues;

        private readonly Func<T, bool> _getIsActive;

        private readonly Func<ProductCollectionFilterBuilder, T, Task> _executeSetFilter;

        protected CompensatedProductOneFromManyFilter(CompensatedProductFilterType filterType, IEnumerable<T> availableValues,
            Func<T, bool> getIsActive, Func<ProductCollectionFilterBuilder, T, Task> executeSetFilter)
        {
            _filterType = filterType;
            // Stored by reference, so a lazy sequence would be enumerated again on each Any call.
            _availableValues = availableValues;
            _getIsActive = getIsActive;
            _executeSetFilter = executeSetFilter;
        }

        public override CompensatedProductFilterType Type
        {
            get { return _filterType; }
        }

        public override bool IsActive
        {
            get { return _getIsActive(Value); }
        }

        /// <summary>
        /// Not checked against AvailableValues, so any value of T may be assigned.
        /// </summary>
        public T Value { get; set; }

        public IEnumerable<T> AvailableValues
        {
            get { return _availableValues; }
        }

        public override void ClearValue()
        {
            // default(T) is null for reference and nullable types and false for bool. Every active
            // test in these filters treats that as inactive.
            Value = default(T);
        }

        internal override async Task<bool> SetFilter(ProductCollectionFilterBuilder filter)
        {
            var setFilter = false;

            // A null builder or an inactive value returns false without running the setter. If the
            // setter throws, the exception propagates instead of a result.
            if (filter != null && IsActive)
            {
                await _executeSetFilter(filter, Value);
                setFilter = true;
            }

            return setFilter;
        }
    }
}
