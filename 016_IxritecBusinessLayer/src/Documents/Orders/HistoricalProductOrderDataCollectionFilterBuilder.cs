/*
 * Collects optional filters for HistoricalProductOrderDataCollection. A caller turns on the
 * product filter with a flag, and the condition is only added once the collection passes in its
 * product, since the builder does not hold one itself.
 */
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Documents.Orders
{
    public class HistoricalProductOrderDataCollectionFilterBuilder : BusinessObjectCollectionFilterBuilder
    {
        private const string OnlyOrderDataWhereProductWasOrderedStatement = @"
         and Order_tab.ORD_TID in (select OrderRow.ORD_TID
                                     from OrderRow                            
                                    where OrderRow.PRD_ID = @productId)";

        private bool _isProductWasOrderedFilterApplied;

        public void FilterOnlyHistoricalOrderDataWhereProductWasOrdered()
        {
            _isProductWasOrderedFilterApplied = true;
        }

        /// <summary>
        /// Without the flag nothing is added, so the collection returns orders whether or not they
        /// contain the product.
        /// </summary>
        internal void SetParametersForFilters(Products.Product product)
        {
            if (_isProductWasOrderedFilterApplied)
            {
                AddFilter(new Filter(OnlyOrderDataWhereProductWasOrderedStatement, new DbIntParameter("productId", product.ProductInternalId)));
            }
        }
    }
}
