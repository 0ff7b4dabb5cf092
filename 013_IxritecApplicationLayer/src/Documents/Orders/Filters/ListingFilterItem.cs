/*
 * Base for listing filter entries: each gives its label kind, applies its restriction to a product
 * filter builder for an order, and says whether it is the empty choice.
 */
using Ixritec.BusinessLayer.Documents.Orders;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.ApplicationLayer.Documents.Orders.Filters
{
    using Order = Ixritec.BusinessLayer.Documents.Orders.Order;

    public abstract class ListingFilterItem
    {
        public abstract ListingFilterItemLabelType ItemLabelType { get; }

        public abstract void SetFilter(ProductCollectionFilterBuilder filterBuilder, Order order);

        public abstract bool RepresentsEmptyValue { get; }
    }
}
