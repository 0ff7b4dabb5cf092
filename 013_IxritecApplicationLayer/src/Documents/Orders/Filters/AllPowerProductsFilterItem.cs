/*
 * Defines the power product list entry that restricts an order's products to the customer's
 * minimum must-list for the order's sales team. Its label depends on whether several power product
 * lists exist.
 */
using Ixritec.BusinessLayer.Documents.Orders;
using Ixritec.BusinessLayer.Products;
using Ixritec.BusinessLayer.SalesTeams;

namespace Ixritec.ApplicationLayer.Documents.Orders.Filters
{
    using Order = Ixritec.BusinessLayer.Documents.Orders.Order;

    public class AllPowerProductsFilterItem : PowerProductListFilterItem
    {
        private readonly PowerProductListFilterItemLabelType _itemLabelType;

        public AllPowerProductsFilterItem(bool hasMultiplePowerProductList)
        {
            // Only the label varies with the flag; SetFilter applies the same restriction either
            // way.
            _itemLabelType = hasMultiplePowerProductList
                                 ? PowerProductListFilterItemLabelType.AllPowerProducts
                                 : PowerProductListFilterItemLabelType.PowerProductsOnly;
        }

        public override PowerProductListFilterItemLabelType ItemLabelType
        {
            get { return _itemLabelType; }
        }

        public override void SetFilter(ProductCollectionFilterBuilder filterBuilder, Order order)
        {
            // The sales team is wrapped in a one-element array because the builder takes a
            // collection of teams.
            filterBuilder.FilterProductsOnCustomerMinimumMustList(order.Customer, new[] { order.SalesTeam });
        }
    }
}
