/*
 * A generic single-choice product filter. The constructor fixes the filter type, the choices, and
 * two delegates: one decides whether a value is active, the other writes it into a filter builder.
 * Callers set Value, and SetFilter applies it only when it is active.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.ApplicationLayer.Products.Filters
{
    public abstract class ProductOneFromManyFilter<T> : ProductFilter {
        #region fields 
        private readonly ProductFilterType _filterType;
        private readonly IEnumerable<T> _availableValues;
        private readonly System.Func<T, bool> _getIsActive;
        private readonly System.Func<ProductCollectionFilterBuilder, T, Task> _executeSetFilter;
        #endregion

        #region constructors
        protected ProductOneFromManyFilter(ProductFilterType filterType, IEnumerable<T> availableValues, System.Func<T, bool> getIsActive, System.Func<ProductCollectionFilterBuilder, T, Task> executeSetFilter) {
            _filterType = filterType;
            _availableValues = availableValues;
            _getIsActive = getIsActive;
            _executeSetFilter = executeSetFilter;
        }
        #endregion

        #region properties
        public T Value { get; set; }
        public override ProductFilterType Type => _filterType;
        public override bool IsActive => _getIsActive(Value);
        public IEnumerable<T> AvailableValues => _availableValues;
        #endregion

        #region methods
        public override void ClearValue() {
            // default(T) is false for bool and null for nullable or reference types, and the shown
            // subclasses' GetIsActive treat both as inactive.
            Value = default(T);
        }
        internal override async Task<bool> SetFilter(ProductCollectionFilterBuilder filter) {
            bool performed = false;
            // Returns false without calling the action when the builder is null or the value is
            // inactive, so callers can tell whether anything was added.
            if (filter != null && IsActive) {
                await _executeSetFilter(filter, Value);
                performed = true;
            }
            return performed;
        }
        #endregion
    }
}
