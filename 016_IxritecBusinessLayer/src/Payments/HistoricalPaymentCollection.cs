/*
 * Lists the payments of one customer, or those created by one user, ordered newest first, and
 * builds each as a HistoricalPayment when it is requested. Listing ids and lookup by id or by
 * index come from the base collection. This class supplies the key column, the table, a filter
 * fragment with its parameter, and the Load override that turns an id into an item.
 */
using System;
using System.Collections.Generic;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Territories;
using System.Data.Common;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.Payments
{
    /// <summary>
    /// Predstavlja kolekciju svih plaćanja opredeljenog kupca ili korisnika
    /// </summary>
    public class HistoricalPaymentCollection : BusinessObjectCollection<Int32, HistoricalPayment>
    {
        /// <summary>
        /// Each fragment starts with "and" and names the parameter that its constructor passes
        /// alongside it.
        /// </summary>
        private const string HistoricalPaymentsStatement
            = @"
         and Payment.CUS_ID = @customerId";

        private const string HistoricalPaymentsStatementForUserOnly
            = @"
         and Payment.PMT_Creator = @userId";

        internal HistoricalPaymentCollection(Ixritec.BusinessLayer.Customers.Customer customer) : base("PMT_ID", "Payment", HistoricalPaymentsStatement, new DbIntParameter("customerId", customer.CustomerInternalId))
        {
            // Orders by creation date converted to local time, descending, so the most recent
            // payment comes first.
            SetItemsOrder(new SortingDescription("datetime(Payment.PMT_DateCreated,'localtime')", SortingDirection.Descending));
        }

        internal HistoricalPaymentCollection(User user) : base("PMT_ID", "Payment", HistoricalPaymentsStatementForUserOnly, new DbIntParameter("userId", user.UserInternalId))
        {
            SetItemsOrder(new SortingDescription("datetime(Payment.PMT_DateCreated,'localtime')", SortingDirection.Descending));
        }

        public HistoricalPayment GetPayment(int paymentInternalId)
        {
            return GetObjectByInternalId(paymentInternalId);
        }

        public HistoricalPayment GetPaymentAtIndex(int index)
        {
            return GetObjectAtIndex(index);
        }

        public IEnumerable<Int32> LoadItems(HistoricalPaymentCollectionFilterBuilder historicalPaymentCollectionFilterBuilder)
        {
            return base.LoadItems(historicalPaymentCollectionFilterBuilder);
        }

        /// <summary>
        /// Each call runs the single-payment query in the HistoricalPayment constructor. It throws
        /// RecordNotFoundException when the id matches no row.
        /// </summary>
        protected override HistoricalPayment Load(int paymentInternalId)
        {
            return new HistoricalPayment(paymentInternalId);
        }
    }
}
