/*
 * Generic filter that holds one chosen value out of a supplied set. Subclasses pass in two
 * functions: one decides whether the current value makes the filter active, and one pushes that
 * value into a ProductCollectionFilterBuilder. Callers set Value, then the owning code calls
 * SetFilter, which invokes the push function only when the filter is active.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.ApplicationLayer.Warehouses.Filters
{
    [SuppressMessage("Microsoft.Design", "CA1005")]
    public abstract class WarehouseProductOneFromManyFilter<T> : WarehouseProductFilter
    {
        private readonly WarehouseProductFilterType _filterType;
        private readonly IEnumerable<T> _availableValues;
        private readonly Func<T, bool> _getIsActive;
        private readonly Func<ProductCollectionFilterBuilder, T, Task> _executeSetFilter;

        protected WarehouseProductOneFromManyFilter(WarehouseProductFilterType filterType, IEnumerable<T> availableValues,
            Func<T, bool> getIsActive, Func<ProductCollectionFilterBuilder, T, Task> executeSetFilter)
        {
            _filterType = filterType;
            _availableValues = availableValues;
            _getIsActive = getIsActive;
            _executeSetFilter = executeSetFilter;
        }

        public override WarehouseProductFilterType Type { get { return _filterType; } }

        public override bool IsActive { get { return _getIsActive(Value); } }

        public T Value { get; set; }

        public IEnumerable<T> AvailableValues { get { return _availableValues; } }

        public override void ClearValue()
        {
            Value = default(T);
        }

        internal override async Task<bool> SetFilter(ProductCollectionFilterBuilder filter)
        {
            var completed = false;
            // Returns false without touching the builder when the builder is null or the filter is
            // inactive. Otherwise it awaits the subclass function and returns true, so the caller
            // can tell whether a condition was added.
            if (filter != null && IsActive)
            {
                await _executeSetFilter(filter, Value);
                completed = true;
            }

            return completed;
        }
    }
}
