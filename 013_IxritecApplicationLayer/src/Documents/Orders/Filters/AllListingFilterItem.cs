/*
 * Defines the listing filter entry that restricts an order's products to those listed at the
 * order's customer for the order's sales team. Its label depends on whether the creator reports
 * multiple customer listings.
 */
using Ixritec.BusinessLayer.Documents.Orders;
using Ixritec.BusinessLayer.Products;
using Ixritec.BusinessLayer.SalesTeams;

namespace Ixritec.ApplicationLayer.Documents.Orders.Filters
{
    using Order = Ixritec.BusinessLayer.Documents.Orders.Order;

    public class AllListingFilterItem : ListingFilterItem
    {
        private readonly ListingFilterItemLabelType _itemLabelType;

        public AllListingFilterItem(bool hasMultipleCustomerListings, bool representsEmptyValue)
        {
            // GetAllFilters passes true here for two or more listings, which gives the
            // AllListedProducts label; one listing gives ListedProductsOnly.
            _itemLabelType = hasMultipleCustomerListings
                ? ListingFilterItemLabelType.AllListedProducts
                : ListingFilterItemLabelType.ListedProductsOnly;
            // When true, CustomerListingProductFilter treats this entry as its empty choice, so
            // selecting it leaves the filter inactive.
            RepresentsEmptyValue = representsEmptyValue;
        }

        public override ListingFilterItemLabelType ItemLabelType
        {
            get { return _itemLabelType; }
        }

        public override void SetFilter(ProductCollectionFilterBuilder filterBuilder, Order order)
        {
            filterBuilder.FilterProductsListedAtCustomer(order.Customer, new[] { order.SalesTeam });
        }

        public override bool RepresentsEmptyValue { get; }
    }
}
