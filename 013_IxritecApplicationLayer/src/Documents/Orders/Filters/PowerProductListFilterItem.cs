using Ixritec.BusinessLayer.Documents.Orders;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.ApplicationLayer.Documents.Orders.Filters
{
    using Order = Ixritec.BusinessLayer.Documents.Orders.Order;

    /// <summary>
    /// PowerProductListFilterItem
    /// </summary>
    public abstract class PowerProductListFilterItem
    {
        #region Public Properties

        /// <summary>
        /// Returns the PowerProductListFilterItemLabelType
        /// </summary>
        public abstract PowerProductListFilterItemLabelType ItemLabelType { get; }
        #endregion

        #region Public methods
        /// <summary>
        /// Set Filter
        /// </summary>
        /// <param name="filterBuilder">filterBuilder</param>
        /// <param name="order">order</param>
        public abstract void SetFilter(ProductCollectionFilterBuilder filterBuilder, Order order);
        #endregion
    }
}
