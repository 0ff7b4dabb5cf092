using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.BusinessLayer.Documents.Orders;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.ApplicationLayer.Documents.Orders.Filters
{
    using OrderDraft = Ixritec.BusinessLayer.Documents.Orders.OrderDraft;

    /// <summary>
    /// OrderHistoryProductFilter
    /// </summary>
    public class OrderHistoryProductFilter : OrderProductOneFromManyFilter<OrderHistoryFilterType?>
    {
        /// <summary>
        /// Constructor
        /// AvailableValues == OrderHistoryFilterType OrdersFromLastActivity | OrderHistoryFilterType AllHistoricalOrders
        /// </summary>
        internal OrderHistoryProductFilter()
            : this(new List<OrderHistoryFilterType?>
            {
                OrderHistoryFilterType.OrdersFromLastActivity,
                OrderHistoryFilterType.AllHistoricalOrders
            })
        {
        }

        /// <summary>
        /// returns true if filter has available items
        /// if its AvailableValues.Lenght 0 
        /// return false
        /// </summary>
        internal override bool HasAvailableItems
        {
            // True for the default constructor. With the other constructor it depends on the list
            // passed in; an empty list gives false.
            get { return AvailableValues.Any(); }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="availableValues">available Values</param>
        internal OrderHistoryProductFilter(IEnumerable<OrderHistoryFilterType?> availableValues)
            : base(OrderProductFilterType.OrderHistory,
                availableValues, GetIsActive, ExecuteSetFilter)
        {
        }

        /// <summary>
        /// if Value == OrderHistoryFilterType.OrdersFromLastActivity
        /// filter is OrderedProductsFromLastHistoricalActivity
        /// if Value == OrderHistoryFilterType.AllHistoricalOrders
        /// FilterOrderedProductsFromHistoricalOrders        
        /// </summary>
        /// <param name="productCollectionFilterBuilder">filter</param>
        /// <param name="order">order</param>
        /// <param name="validationResultType">validation Result Type</param>
        /// <returns>completed task</returns>
        private static Task ExecuteSetFilter(ProductCollectionFilterBuilder productCollectionFilterBuilder, OrderDraft order, OrderHistoryFilterType? validationResultType)
        {
            // A null Value or any unlisted value matches neither branch, so no restriction is
            // added.
            if (validationResultType == OrderHistoryFilterType.AllHistoricalOrders)
            {
                // All historical orders: products ordered in any historical order of this order's
                // context.
                productCollectionFilterBuilder.FilterOrderedProductsFromHistoricalOrders(order);
            }
            else if (validationResultType == OrderHistoryFilterType.OrdersFromLastActivity)
            {
                // Only the products ordered at the most recent historical activity.
                productCollectionFilterBuilder.FilterOrderedProductsFromLastHistoricalActivity(order);
            }

            // The filtering is synchronous, so a finished task is returned.
            return Task.FromResult(0);
        }

        /// <summary>
        ///  GetIsActive(OrderProductOneFromManyFilter) is true if current Value is not null
        /// </summary>
        /// <param name="validationResultType">Value</param>
        /// <returns>
        /// true if Value != null
        /// false Value == null
        /// </returns>
        private static bool GetIsActive(OrderHistoryFilterType? validationResultType)
        {
            // Null means nothing is selected. ClearValue sets the nullable to null, which turns
            // the filter off.
            return validationResultType != null;
        }
    }
}
