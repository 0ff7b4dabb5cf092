using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.BusinessLayer.Documents.Orders;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.ApplicationLayer.Documents.Orders.Filters
{
    using Order = Ixritec.BusinessLayer.Documents.Orders.Order;

    /// <summary>
    /// OrderItemTypeProductFilter
    /// </summary>
    public class OrderItemTypeProductFilter : OrderProductOneFromManyFilter<CodelistItem>
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="availableValues">available values</param>
        internal OrderItemTypeProductFilter(IEnumerable<CodelistItem> availableValues)
            : base(OrderProductFilterType.OrderItemType,
                availableValues, GetIsActive, ExecuteSetFilter)
        {
        }

        /// <summary>
        /// returns true if filter has available items
        /// if its AvailableValues.Lenght 0 
        /// return false
        /// </summary>
        internal override bool HasAvailableItems
        {
            // False when the constructor was given an empty list of codelist items.
            get { return AvailableValues.Any(); }
        }

        /// <summary>
        /// This filter does not restrict the product collection
        /// </summary>
        /// <param name="productCollectionFilterBuilder">filter</param>
        /// <param name="order">order</param>
        /// <param name="orderItemType">orderItemType</param>
        /// <returns>completed task</returns>
        private static Task ExecuteSetFilter(ProductCollectionFilterBuilder productCollectionFilterBuilder, Order order, CodelistItem orderItemType)
        {
            // Selecting an item type marks the filter as active, but it adds no restriction to the
            // product builder here.
            return Task.FromResult(0);
        }

        /// <summary>
        /// GetIsActive(OrderProductOneFromManyFilter) is true if current Value is not null
        /// </summary>
        /// <param name="orderItemType">Value</param>
        /// <returns>
        /// true if Value != null,
        /// </returns>
        private static bool GetIsActive(CodelistItem orderItemType)
        {
            // A null item means nothing is selected; ClearValue sets Value back to null.
            return orderItemType != null;
        }
    }
}
