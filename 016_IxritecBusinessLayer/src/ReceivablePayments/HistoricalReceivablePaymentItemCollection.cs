using System;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.ReceivablePayments
{
    /// <summary>
    /// Represents a collection of historical payment items in Logistea ERP5 database.
    /// </summary>
    public class HistoricalReceivablePaymentItemCollection : BusinessObjectCollection<int, HistoricalReceivablePaymentItem>
    {
        /// <summary>
        /// Initializing constructor.
        /// </summary>
        /// <param name="historicalReceivablePayment">Historical payment in which historical payment items exist.</param>
        internal HistoricalReceivablePaymentItemCollection(HistoricalReceivablePayment historicalReceivablePayment) : base("ReceivablePaymentItem.RCV_ID", "ReceivablePaymentItem left outer join Receivables on Receivables.RCV_ID = ReceivablePaymentItem.RCV_ID", OnlyHistoricalPaymentStatement, new DbIntParameter("@rpTid", historicalReceivablePayment.PaymentInternalId))
        {
            // The payment is kept so that every item loaded later through Load is built against
            // this same historical payment.
            _historicalReceivablePayment = historicalReceivablePayment;
        }

        /// <summary>
        /// Gets the historical payment item with the specified internal ID.
        /// </summary>
        /// <param name="openItemInternalId">Internal ID of the historical payment item to get.</param>
        /// <returns>Historical payment item with the specified internal ID.</returns>
        public HistoricalReceivablePaymentItem GetPaymentItem(int openItemInternalId)
        {
            // The ID is the open item's RCV_ID, because the collection is keyed on
            // ReceivablePaymentItem.RCV_ID.
            return GetObjectByInternalId(openItemInternalId);
        }

        /// <summary>
        /// Gets the historical payment item at the specified index.
        /// </summary>
        /// <param name="index">Index of the historical payment item to get.</param>
        /// <returns>Historical payment item at the specified index.</returns>
        public HistoricalReceivablePaymentItem GetPaymentItemAtIndex(int index)
        {
            return GetObjectAtIndex(index);
        }

        /// <summary>
        /// Loads payment items using the specified filter builder.
        /// </summary>
        /// <param name="filterBuilder">>Filter builder to be used to configure specific filters for the collection.</param>
        /// <returns>Internal IDs of the loaded payment items.</returns>
        public new System.Collections.Generic.IEnumerable<int> LoadItems(HistoricalReceivablePaymentItemCollectionFilterBuilder filterBuilder)
        {
            // Hides the base overload so that callers can only pass a filter builder made for this
            // collection.
            return base.LoadItems(filterBuilder);
        }

        /// <summary>
        /// Performs the loading of the specified historical payment item.
        /// </summary>
        /// <param name="primaryKey">Internal ID of the historical payment item to load.</param>
        /// <returns>Loaded historical payment item with the specified internal ID.</returns>
        protected override HistoricalReceivablePaymentItem Load(int primaryKey)
        {
            // Each item is created with the owning payment, so it always belongs to the payment
            // the collection was built for.
            return new HistoricalReceivablePaymentItem(_historicalReceivablePayment, primaryKey);
        }

        private readonly HistoricalReceivablePayment _historicalReceivablePayment;

        private const string OnlyHistoricalPaymentStatement = @" AND
         ReceivablePaymentItem.RP_TID = @rpTid";
    }
}
