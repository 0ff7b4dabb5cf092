/*
 * A generic filter holding one chosen value out of a fixed set. Delegates passed in by the
 * subclass decide when that value makes the filter active and how it is written into a product
 * filter builder.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.ApplicationLayer.Locations.Filters
{
    public abstract class EditableLocationProductOneFromManyFilter<T> : EditableLocationProductFilter
    {
        private readonly EditableLocationProductFilterType _filterType;
        private readonly IEnumerable<T> _availableValues;
        private readonly Func<T, bool> _getIsActive;
        private readonly Func<ProductCollectionFilterBuilder, T, Task> _executeSetFilter;

        protected EditableLocationProductOneFromManyFilter(
            EditableLocationProductFilterType filterType,
            IEnumerable<T> availableValues,
            Func<T, bool> getIsActive,
            Func<ProductCollectionFilterBuilder, T, Task> executeSetFilter)
        {
            _filterType = filterType;
            _availableValues = availableValues;
            _getIsActive = getIsActive;
            _executeSetFilter = executeSetFilter;
        }

        public override EditableLocationProductFilterType Type => _filterType;

        public override bool IsActive => _getIsActive(Value);

        public T Value { get; set; }

        public IEnumerable<T> AvailableValues => _availableValues;

        public override void ClearValue()
        {
            // Resets to default(T), which is null for reference types and false for bool; the
            // brand, category, codelist and logical filters all treat that value as inactive.
            Value = default(T);
        }

        /// <summary>
        /// Returns true only when the condition was added. With a null builder or an inactive value
        /// it does nothing and returns false; otherwise it awaits the delegate with the current
        /// Value.
        /// </summary>
        internal override async Task<bool> SetFilter(ProductCollectionFilterBuilder filter)
        {
            var isFilterSet = false;

            if (filter != null && IsActive)
            {
                await _executeSetFilter(filter, Value);

                isFilterSet = true;
            }

            return isFilterSet;
        }
    }
}
