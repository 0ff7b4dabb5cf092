using System;

namespace Ixritec.BusinessLayer.ReceivablePayments
{
    /// <summary>
    /// Represents a collection filter builder for <see cref="HistoricalReceivablePaymentItemCollection"/>.
    /// </summary>
    public class HistoricalReceivablePaymentItemCollectionFilterBuilder : Infrastructure.BusinessObjectCollectionFilterBuilder
    {
        /// <summary>
        /// Adds a filter to the surrouding collection. The filter specifies that only payment items in which the values specified in its parameters are returned.
        /// </summary>
        /// <param name="openItemType">Type of the open items of which the payment items are to be returned.</param>
        public void FilterPaymentItemsWhereOpenItemIs(OpenItemType openItemType)
        {
            // Any OpenItemType value other than Receivable or Credit adds no filter, so all
            // payment items stay in the result.
            switch (openItemType)
            {
                case OpenItemType.Receivable:
                    AddFilter(new Infrastructure.Filter(OnlyOpenItemsWherePaymentItemIsReceivableStatement));
                    break;
                case OpenItemType.Credit:
                    AddFilter(new Infrastructure.Filter(OnlyOpenItemsWherePaymentItemIsCreditStatement));
                    break;
            }
        }

        /// <summary>
        /// A sum of zero counts as a receivable, matching OpenItem.Type, which only treats a
        /// negative sum as a credit.
        /// </summary>
        private const string OnlyOpenItemsWherePaymentItemIsReceivableStatement = @"
         and (Receivables.RCV_Sum >= 0)";
        /// <summary>
        /// Needs Receivables in the query, which the collection's left outer join provides; items
        /// with no matching receivable have a null sum and are excluded.
        /// </summary>
        private const string OnlyOpenItemsWherePaymentItemIsCreditStatement = @"
         and (Receivables.RCV_Sum < 0)";
    }

}
