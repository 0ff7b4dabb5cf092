using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.BusinessLayer.Documents.Orders;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.ApplicationLayer.Documents.Orders.Filters
{
    using OrderDraft = Ixritec.BusinessLayer.Documents.Orders.OrderDraft;

    /// <summary>
    /// Order Product Logical Filter (true false)
    /// </summary>
    public abstract class OrderProductLogicalFilter : OrderProductOneFromManyFilter<bool>
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="filterType">filter Type</param>
        /// <param name="executeSetFilter">execute Set Filter</param>
        internal OrderProductLogicalFilter(OrderProductFilterType filterType, Func<ProductCollectionFilterBuilder, OrderDraft, bool, Task> executeSetFilter)
            : base(filterType,
                new List<bool>
                {
                    true,
                    false
                }, GetIsActive, executeSetFilter)
        {
        }
        /// <summary>
        /// return  true if value == true
        /// </summary>
        /// <param name="b">Value</param>
        /// <returns> true if value == true </returns>
        private static bool GetIsActive(bool b)
        {
            // The filter is active only for true. The false choice and a cleared value (false)
            // both leave it inactive.
            return b;
        }
    }
}
