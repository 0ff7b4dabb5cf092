using System.Collections.Generic;

using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Documents.Orders;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.Documents.Invoices
{
    /// <summary>
    /// Represents itemized data about a invoice.
    /// </summary>
    public class InvoiceCollection : BusinessObjectCollection<int, Invoice>
    {
        /// <summary>
        /// Limits the rows to invoice-with-delivery orders that have an invoice number assigned.
        /// </summary>
        private const string OnlyInvoiceStatement = @" 
         and Order_tab.ORD_IntType = @invoiceWithDeliveryOrderIntType 
         and Order_tab.ORD_InvoiceID is not NULL";

        /// <summary>
        /// This is appended to the table name, so it joins on the order's related invoices. "like"
        /// with no wildcard in the column acts as an equality match on the invoice number.
        /// </summary>
        private const string OnlyForFinalOrderStatement = @" 
         join OrderRelatedInvoices 
           on OrderRelatedInvoices.ORI_OrderInternalID = @orderId
          and OrderRelatedInvoices.ORI_InvoiceID like Order_tab.ORD_InvoiceID";

        /// <summary>
        /// Lists every invoice in Order_tab, keyed by ORD_TID.
        /// </summary>
        public InvoiceCollection() :
            base("ORD_TID", "Order_tab", OnlyInvoiceStatement, new DbStringParameter(
                "invoiceWithDeliveryOrderIntType", "InvoiceWithDelivery", true))
        {
        }

        /// <summary>
        /// Lists only the invoices linked to the given final order through OrderRelatedInvoices.
        /// </summary>
        internal InvoiceCollection(FinalOrder finalOrder) :
            base("ORD_TID", $"Order_tab {OnlyForFinalOrderStatement}", OnlyInvoiceStatement,
                 new DbIntParameter("orderId", finalOrder.OrderInternalId),
                 new DbStringParameter("invoiceWithDeliveryOrderIntType", "InvoiceWithDelivery", true))
        {
        }

        /// <summary>
        /// Gets the invoice object given its internal identifier.
        /// </summary>
        /// <param name="invoiceInternalId">The internal identifier of the invoice.</param>
        /// <returns>The invoice related to this internal identifier.</returns>
        public Invoice GetInvoice(int invoiceInternalId) =>
            GetObjectByInternalId(invoiceInternalId);

        /// <summary>
        /// Gets the invoice object given its index in the collection.
        /// </summary>
        /// <param name="index">The index of the invoice in the collection.</param>
        /// <returns>The invoice located at the specified position in the collection.</returns>
        public Invoice GetInvoiceAtIndex(int index) =>
            GetObjectAtIndex(index);

        /// <summary>
        /// Loads the collection if the filter builder has any change since the last time it was loaded.
        /// </summary>
        /// <param name="filterBuilder">The builder that constructs the filter that will be used to obtain the items.</param>
        public IEnumerable<int> LoadItems(InvoiceCollectionFilterBuilder filterBuilder)
        {
            // The cast calls the base overload rather than recursing into this method.
            return LoadItems((BusinessObjectCollectionFilterBuilder)filterBuilder);
        }

        /// <summary>
        /// Throws RecordNotFoundException when the identifier has no matching row.
        /// </summary>
        protected override Invoice Load(int invoiceInternalId)
        {
            return new Invoice(invoiceInternalId);
        }
    }

    /// <summary>
    /// Represents builds filters over invoice collection.
    /// </summary>
    public class InvoiceCollectionFilterBuilder : BusinessObjectCollectionFilterBuilder
    {
        /// <summary>
        /// These columns are unqualified and are resolved against Order_tab in the collection's
        /// query.
        /// </summary>
        private const string OnlyInvoicesCreatedOnActivityStatement = @" AND APP_ID = @activityId";

        private const string OnlyInvoicesCreatedForCustomerStatement = @" AND CUS_ID = @customerId";

        private const string OnlyInvoicesCreatedByUserStatement = @" AND USR_ID = @userId";

        /// <summary>
        /// Includes the invoices that were created for the specified customer.
        /// </summary>
        /// <param name="customer">The customer that created the orders.</param>
        public void FilterInvoicesCreatedForCustomer(Customer customer)
        {
            // Filters are appended with AND, so calling several filters narrows the results to
            // invoices that meet all of them.
            AddFilter(new Filter(
                          OnlyInvoicesCreatedForCustomerStatement, new DbIntParameter(
                              "customerId", customer.CustomerInternalId)));
        }

        public void FilterInvoicesCreatedByUser(User user)
        {
            AddFilter(new Filter(OnlyInvoicesCreatedByUserStatement,
                                 new DbIntParameter("userId", user.UserInternalId)));
        }

        /// <summary>
        /// Includes the invoices that were created from the specified activity.
        /// </summary>
        /// <param name="activity">The activity used in the creation.</param>
        internal void FilterInvoicesCreatedOnActivity(CustomerActivity activity)
        {
            AddFilter(new Filter(
                          OnlyInvoicesCreatedOnActivityStatement, new DbIntParameter(
                              "activityId", activity.GetActivityInternalId())));
        }
    }
}
