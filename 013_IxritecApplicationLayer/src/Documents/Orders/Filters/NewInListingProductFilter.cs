/*
 * Defines a yes/no product filter on products new in the customer's listing for the order's sales
 * team. Only true restricts, and that restriction runs on CustomTaskScheduler.
 */
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.BusinessLayer.Documents.Orders;
using Ixritec.BusinessLayer.Products;
using Ixritec.BusinessLayer.SalesTeams;

namespace Ixritec.ApplicationLayer.Documents.Orders.Filters
{
    using OrderDraft = Ixritec.BusinessLayer.Documents.Orders.OrderDraft;

    public class NewInListingProductFilter : OrderProductLogicalFilter
    {
        public NewInListingProductFilter()
            : base(OrderProductFilterType.NewInListing, ExecuteSetFilter) { }

        internal override bool HasAvailableItems
        {
            get { return AvailableValues.Any(); }
        }

        /// <summary>
        /// Takes an OrderDraft because it reads the customer and sales team from the draft
        /// directly.
        /// </summary>
        private static async Task ExecuteSetFilter(ProductCollectionFilterBuilder filter, OrderDraft order, bool itemValue)
        {
            if (itemValue)      // for false we don't need to set filter it contains all products
            {   // in background thread
                await CustomTaskScheduler.Schedule(() => filter.FilterProductsNewInListing(order.Customer, new[] { order.SalesTeam }));
            }
        }
    }
}
