/*
 * One selectable power product list offered by PowerProductsFilter; applying it limits products to
 * the customer's minimum must lists for the order's sales team, then to this list.
 */
using Ixritec.BusinessLayer.Documents.Orders;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.ApplicationLayer.Documents.Orders.Filters
{
    using Order = Ixritec.BusinessLayer.Documents.Orders.Order;

    /// <summary>
    /// OnePowerProductListFilterItem
    /// </summary>
    public class OnePowerProductListFilterItem : PowerProductListFilterItem
    {
        #region Fields

        /// <summary>
        /// Supplies both the display name and the list used in SetFilter.
        /// </summary>
        private readonly MinimumMustList _minimumMustList;

        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="minimumMustList">minimumMustList</param>
        public OnePowerProductListFilterItem(MinimumMustList minimumMustList)
        {
            _minimumMustList = minimumMustList;
        }

        /// <summary>
        /// Get PowerProductListFilterItemLabelType
        /// </summary>
        public override PowerProductListFilterItemLabelType ItemLabelType
        {
            // Any label other than NotSpecified makes PowerProductsFilter count the selection as
            // active.
            get { return PowerProductListFilterItemLabelType.PowerProductListName; }
        }

        /// <summary>
        /// Power Products List Name
        /// </summary>
        public string PowerProductListName
        {
            get { return _minimumMustList.Name; }
        }

        /// <summary>
        /// Set Filter
        /// </summary>
        /// <param name="filterBuilder">filterBuilder</param>
        /// <param name="order">order</param>
        public override void SetFilter(ProductCollectionFilterBuilder filterBuilder, Order order)
        {
            // Only the order's sales team is passed, as a one-element array.
            filterBuilder.FilterProductsOnCustomerMinimumMustList(order.Customer, new[] { order.SalesTeam });
            filterBuilder.FilterProductsOnMinimumMustList(_minimumMustList);
        }
    }
}
