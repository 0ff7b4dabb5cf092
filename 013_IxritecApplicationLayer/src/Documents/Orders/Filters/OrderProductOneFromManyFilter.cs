using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.BusinessLayer.Documents.Orders;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.ApplicationLayer.Documents.Orders.Filters
{
    using OrderDraft = Ixritec.BusinessLayer.Documents.Orders.OrderDraft;

    /// <summary>
    /// Order Product OneFromManyFilter generec
    /// </summary>
    public abstract class OrderProductOneFromManyFilter<T> : OrderProductFilter<T, T>
    {
        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="filterType">filter Type</param>
        /// <param name="availableValues">available Values</param>
        /// <param name="getIsActive">getIsActive</param>
        /// <param name="executeSetFilter">execute Set Filter</param>
        protected OrderProductOneFromManyFilter(OrderProductFilterType filterType, IEnumerable<T> availableValues, Func<T, bool> getIsActive, Func<ProductCollectionFilterBuilder, OrderDraft, T, Task> executeSetFilter)
            : base(filterType, availableValues, getIsActive, executeSetFilter)
        {
        }

        #endregion
    }
}
