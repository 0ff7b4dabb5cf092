/*
 * Defines a yes/no product filter on highlighting for the order's sales team. True keeps
 * highlighted products and false keeps non-highlighted ones.
 */
using System.Linq;
using System.Threading.Tasks;
using Ixritec.BusinessLayer.Documents.Orders;
using Ixritec.BusinessLayer.Products;
using Ixritec.BusinessLayer.SalesTeams;

namespace Ixritec.ApplicationLayer.Documents.Orders.Filters
{
    using Order = Ixritec.BusinessLayer.Documents.Orders.Order;

    public class HighlightedProductFilter : OrderProductLogicalFilter
    {
        internal HighlightedProductFilter()
            : base(OrderProductFilterType.Highlighted, ExecuteSetFilter) { }

        internal override bool HasAvailableItems
        {
            get { return AvailableValues.Any(); }
        }

        /// <summary>
        /// Both branches pass the order's sales team as a one-element array, so highlighting is
        /// judged for that team only.
        /// </summary>
        private static Task ExecuteSetFilter(ProductCollectionFilterBuilder filter, Order order, bool itemValue)
        {
            if (itemValue)
            {
                filter.FilterHighlightedProducts(new[] { order.SalesTeam });
            }
            else
            {
                filter.FilterNonHighlightedProducts(new[] { order.SalesTeam });
            }
            return Task.FromResult(0);
        }
    }
}
