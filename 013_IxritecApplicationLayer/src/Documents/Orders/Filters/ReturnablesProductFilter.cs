using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Filters;
using Ixritec.BusinessLayer.Documents.Orders;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.ApplicationLayer.Documents.Orders.Filters
{
    using Order = Ixritec.BusinessLayer.Documents.Orders.Order;

    /// <summary>
    /// ReturnablesProductFilter
    /// depends on value will execut filterBuilder (ProductCollectionFilterBuilder) returnablesFilter methods .
    /// </summary>
    public class ReturnablesProductFilter : OrderProductOneFromManyFilter<ReturnablesFilterItemType?>
    {
        /// <summary>
        /// Constructor
        /// </summary>
        internal ReturnablesProductFilter()
            : base(OrderProductFilterType.Returnables, GetAvailableValues(), GetIsActive, ExecuteSetFilter)
        {
        }

        /// <summary>
        /// returns true if filter has available items
        /// if its AvailableValues.Lenght 0 
        /// return false
        /// </summary>
        internal override bool HasAvailableItems
        {
            // Always true, because GetAvailableValues returns two fixed values.
            get { return AvailableValues.Any(); }
        }

        /// <summary>
        /// if value !=null
        /// Depending on the ReturnablesFilterItemType, applies the returnables filter to filterBuilder (ProductCollectionFilterBuilder) with CustomTaskScheduler.
        ///</summary>
        /// <param name="filterBuilder">ProductCollectionFilterBuilder</param>
        /// <param name="order">order</param>
        /// <param name="returnablesFilterItemType">Value</param>
        private static async Task ExecuteSetFilter(ProductCollectionFilterBuilder filterBuilder, Order order, ReturnablesFilterItemType? returnablesFilterItemType)
        {
            // The whole switch runs through CustomTaskScheduler, not on the caller's thread.
            await CustomTaskScheduler.Schedule(() =>
            {
                // Inactive filters never reach here; this check also covers a direct call with
                // null.
                if (returnablesFilterItemType != null)
                {
                    // An enum value not matched by these cases adds no restriction.
                    switch (returnablesFilterItemType.Value)
                    {
                        case ReturnablesFilterItemType.ProductsWithReturnables:
                            filterBuilder.FilterProductsWithReturnables();
                            break;
                        case ReturnablesFilterItemType.ReturnablesOnly:
                            filterBuilder.FilterOnlyReturnables();
                            break;
                    }
                }
            });
        }

        /// <summary>
        /// get Available Values
        /// </summary>
        /// <returns> including ReturnablesFilterItemType.ProductsWithReturnables and ReturnablesFilterItemType.ReturnablesOnly </returns>
        private static IEnumerable<ReturnablesFilterItemType?> GetAvailableValues()
        {
            // The order of this list sets the dropdown order: products with returnables first,
            // then returnables only.
            return new List<ReturnablesFilterItemType?>
            {
                ReturnablesFilterItemType.ProductsWithReturnables,
                ReturnablesFilterItemType.ReturnablesOnly
            };
        }

        /// <summary>
        ///  GetIsActive(OrderProductOneFromManyFilter) is true if current Value is not null
        /// </summary>
        /// <param name="returnablesFilterItemType">Value</param>
        /// <returns>
        /// true if Value != null,
        /// </returns>
        private static bool GetIsActive(ReturnablesFilterItemType? returnablesFilterItemType)
        {
            // Null means no returnables choice is made; ClearValue sets the value back to null.
            return returnablesFilterItemType != null;
        }
    }
}
