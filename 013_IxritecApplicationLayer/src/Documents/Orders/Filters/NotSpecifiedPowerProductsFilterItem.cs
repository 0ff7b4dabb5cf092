using Ixritec.BusinessLayer.Documents.Orders;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.ApplicationLayer.Documents.Orders.Filters
{
    using Order = Ixritec.BusinessLayer.Documents.Orders.Order;

    /// <summary>
    /// PowerProductsFilterItem
    /// </summary>
    public class NotSpecifiedPowerProductsFilterItem : PowerProductListFilterItem
    {
        /// <summary>
        /// PowerProductsListItemLabelType
        /// </summary>
        public override PowerProductListFilterItemLabelType ItemLabelType
        {
            // NotSpecified is the label that PowerProductsFilter.GetIsActive treats as inactive.
            // Selecting this item therefore applies no must-stock restriction.
            get { return PowerProductListFilterItemLabelType.NotSpecified; }
        }

        /// <summary>
        /// Set Filter For NotSpecifiedPowerProductsFilterItem
        /// This class does not require a filter
        /// </summary>
        /// <param name="filterBuilder">filter Builder</param>
        /// <param name="order">order</param>
        public override void SetFilter(ProductCollectionFilterBuilder filterBuilder, Order order)
        {

        }
    }
}
