/*
 * Defines a yes/no product filter on new products, independent of customer or sales team. True
 * keeps new products and false keeps the rest.
 */
using System.Linq;
using System.Threading.Tasks;
using Ixritec.BusinessLayer.Documents.Orders;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.ApplicationLayer.Documents.Orders.Filters
{
    using Order = Ixritec.BusinessLayer.Documents.Orders.Order;

    public class NewProductProductFilter : OrderProductLogicalFilter
    {
        internal NewProductProductFilter()
            : base(OrderProductFilterType.NewProduct, ExecuteSetFilter) { }

        internal override bool HasAvailableItems
        {
            get { return AvailableValues.Any(); }
        }

        /// <summary>
        /// The order is not consulted; both values restrict the builder, unlike the new-in-listing
        /// filter, where false applies nothing.
        /// </summary>
        private static Task ExecuteSetFilter(ProductCollectionFilterBuilder filter, Order orde, bool itemValue)
        {
            if (itemValue)
            {
                filter.FilterNewProducts();
            }
            else
            {
                filter.FilterNonNewProducts();
            }

            return Task.FromResult(0);
        }
    }
}
