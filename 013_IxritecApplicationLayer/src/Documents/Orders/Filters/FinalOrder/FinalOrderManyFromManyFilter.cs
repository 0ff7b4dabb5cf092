using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.BusinessLayer.Documents.Orders;

namespace Ixritec.ApplicationLayer.Documents.Orders.Filters.FinalOrder
{
    /// <summary>
    /// FinalOrderManyFromManyFilter
    /// </summary>
    public abstract class FinalOrderManyFromManyFilter<T> : FinalOrderFilter
    {
        #region Fields

        private readonly FinalOrderFilterType _filterType;
        /// <summary>
        /// Fixed at construction; unlike the product filters, the options here cannot be replaced.
        /// </summary>
        private readonly IEnumerable<T> _availableValues;
        private readonly System.Func<FinalOrderCollectionFilterBuilder, IEnumerable<T>, Task> _executeSetFilter;

        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="filterType">filter Type</param>
        /// <param name="availableValues">available Values</param>
        /// <param name="executeSetFilter">execute Set Filter</param>
        protected FinalOrderManyFromManyFilter(FinalOrderFilterType filterType, IEnumerable<T> availableValues, System.Func<FinalOrderCollectionFilterBuilder, IEnumerable<T>, Task> executeSetFilter)
            : base()
        {
            _filterType = filterType;
            _availableValues = availableValues;
            _executeSetFilter = executeSetFilter;

            // Starts as an empty list, so a new filter is inactive but Value is never null unless
            // a caller assigns null.
            Value = new List<T>();
        }

        #region Properties

        /// <summary>
        /// Type of filter. 
        /// </summary>
        public override FinalOrderFilterType Type
        {
            get { return _filterType; }
        }

        /// <summary>
        /// return true if Value != null && Value.Count > 0.
        /// </summary>
        public override bool IsActive
        {
            // Both a null list and an empty list count as inactive. For example, selecting two
            // users makes the filter active.
            get { return Value != null && Value.Count > 0; }
        }

        /// <summary>
        /// generic value, it's changing depend on value selected from filter control
        /// </summary>
        public List<T> Value
        {
            // The setter accepts any list, including null; IsActive treats null as inactive.
            get;
            set;
        }

        /// <summary>
        ///AvailableValues return available values for filter. These options are listed in the dropdown list and are compatible with the “ItemType” of the items in that dropdown. The user selects from among those options.
        /// </summary>
        public IEnumerable<T> AvailableValues
        {
            get { return _availableValues; }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Value = new List
        /// </summary>
        public override void ClearValue()
        {
            // A fresh list replaces the old one instead of clearing it in place, so a caller
            // holding the old list keeps its contents.
            Value = new List<T>();
        }

        /// <summary>
        /// Applies the filter when it is active.
        /// </summary>
        /// <param name="filter">filter</param>
        /// <returns>true if the filter was applied</returns>
        internal override async Task<bool> SetFilter(FinalOrderCollectionFilterBuilder filter)
        {
            bool ret = false;
            // A null builder or an inactive filter is skipped and false is returned.
            if (filter != null && IsActive)
            {
                // The same list instance is passed, so changes to it during the await are seen by
                // the action.
                await _executeSetFilter(filter, Value);
                ret = true;
            }
            return ret;
        }

        #endregion
    }
}
