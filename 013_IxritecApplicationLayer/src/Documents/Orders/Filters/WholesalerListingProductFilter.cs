using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.BusinessLayer.Documents.Orders;
using Ixritec.BusinessLayer.Products;


namespace Ixritec.ApplicationLayer.Documents.Orders.Filters
{
    using OrderDraft = Ixritec.BusinessLayer.Documents.Orders.OrderDraft;

    /// <summary>
    /// WholesalerListingProductFilter
    /// </summary>
    public class WholesalerListingProductFilter : OrderProductLogicalFilter
    {
        /// <summary>
        /// Constructor WholesalerListing Filter type
        /// calls FilterProductsListedAtWholesaler in ProductCollectionFilterBuilder 
        /// </summary>
        internal WholesalerListingProductFilter()
            : base(OrderProductFilterType.WholesalerListing,
                ExecuteSetFilter)
        {
        }

        /// <summary>
        /// returns true if filter has available items
        /// if its AvailableValues.Lenght 0 
        /// return false
        /// </summary>
        internal override bool HasAvailableItems
        {
            // Always true, because the base class fixes the options to true and false.
            get { return AvailableValues.Any(); }
        }

        /// <summary>
        /// Calls FilterProductsListedAtWholesaler in ProductCollectionFilterBuilder with CustomTaskScheduler.Schedule() 
        /// </summary>
        /// <param name="filter">filter</param>
        /// <param name="order">order</param>
        /// <param name="itemValue">itemValue</param>
        private static async Task ExecuteSetFilter(ProductCollectionFilterBuilder filter, OrderDraft order, bool itemValue)
        {
            // False adds no restriction, though GetIsActive already keeps false from reaching
            // here.
            if (itemValue)
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    // Only the order's own sales team is passed.
                    filter.FilterProductsListedAtWholesaler(order.Wholesaler, new[] { order.SalesTeam });
                });
            }
        }
    }
}
