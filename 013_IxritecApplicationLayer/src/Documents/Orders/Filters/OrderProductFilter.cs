using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.BusinessLayer.Documents.Orders;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.ApplicationLayer.Documents.Orders.Filters
{
    using OrderDraft = Ixritec.BusinessLayer.Documents.Orders.OrderDraft;

    /// <summary>
    /// Generic Order Product Filter
    /// </summary>
    /// <typeparam name="TValue">type of the selected value</typeparam>
    /// <typeparam name="TAvaliableValue">type of the available values</typeparam>
    public abstract class OrderProductFilter<TValue, TAvaliableValue> : OrderProductFilterBase
    {
        #region Fields

        /// <summary>
        /// The type, the activity test and the builder action are supplied by subclasses and fixed
        /// at construction.
        /// </summary>
        private readonly OrderProductFilterType _filterType;
        private readonly Func<TValue, bool> _getIsActive;
        private readonly Func<ProductCollectionFilterBuilder, OrderDraft, TValue, Task> _executeSetFilter;
        /// <summary>
        /// Not readonly, because the internal AvailableValues setter may replace the options after
        /// construction.
        /// </summary>
        private IEnumerable<TAvaliableValue> _availableValues;
        #endregion

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="filterType">filter Type</param>
        /// <param name="availableValues">available Values</param>
        /// <param name="getIsActive">decides from the current Value whether the filter is active</param>
        /// <param name="executeSetFilter">execute Set Filter</param>
        protected OrderProductFilter(OrderProductFilterType filterType, IEnumerable<TAvaliableValue> availableValues,
            Func<TValue, bool> getIsActive, Func<ProductCollectionFilterBuilder, OrderDraft, TValue, Task> executeSetFilter)
        {
            _filterType = filterType;
            // The sequence is stored as given, not copied. A lazy sequence is re-evaluated on each
            // enumeration, for example in HasAvailableItems.
            _availableValues = availableValues;
            _getIsActive = getIsActive;
            _executeSetFilter = executeSetFilter;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Selected value of the filter, chosen from <see cref="AvailableValues"/>.
        /// </summary>
        public TValue Value
        {
            // Value is not checked against AvailableValues, so any TValue can be assigned.
            get;
            set;
        }

        /// <summary>
        /// IEnumerable of TAvaliableValue values
        /// These options are listed in the drop-down list
        /// and are compatible with the "ItemType" of the items in that dropdown
        /// </summary>
        public IEnumerable<TAvaliableValue> AvailableValues
        {
            get { return _availableValues; }
            // Replacing the options does not reset Value, so Value can point to an option that is
            // no longer listed.
            internal set { _availableValues = value; }
        }

        /// <summary>
        /// Order Product Filter Type
        /// </summary>
        public override OrderProductFilterType Type
        {
            get { return _filterType; }
        }

        /// <summary>
        /// True if getIsActive returns true for the current Value
        /// </summary>
        public override bool IsActive
        {
            // Evaluated on every read, so it always reflects the current Value.
            get { return _getIsActive(Value); }
        }

        #endregion

        #region Public Methods


        /// <summary>
        /// Sets Value to default(TValue)
        /// </summary>
        public override void ClearValue()
        {
            // Resets to default(TValue): null for reference and nullable types, false for bool.
            // Each subclass's GetIsActive then reads that as inactive.
            Value = default(TValue);
        }

        /// <summary>
        /// Applies the filter to the builder when the filter is not null and IsActive is true.
        /// Returns true if the filter was applied
        /// </summary>
        internal override async Task<bool> SetFilter(ProductCollectionFilterBuilder filter, OrderDraft order)
        {
            bool ret = false;
            // A null builder or an inactive filter is skipped, and the method returns false
            // without calling the action.
            if (filter != null && IsActive)
            {
                // Value is read at this point. A change to Value made after this call starts does
                // not affect this application.
                await _executeSetFilter(filter, order, Value);
                ret = true;
            }
            return ret;
        }
        #endregion
    }
}
