/*
 * Builds the conditions for an open item (receivable) query by adding SQL fragments and their
 * parameters through the inherited AddFilter. Most methods add their fragment at once.
 * FilterOpenItemsWhereCustomerIs only records which customer relation is wanted, and
 * SetCustomerForFilter adds the matching fragment later, once the customer is known, so those two
 * must be called in that order. Every fragment starts with "and", so each call narrows the result
 * further and several calls combine as a conjunction.
 */
using System;
using System.Linq;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.ReceivablePayments
{
    public class OpenItemCollectionFilterBuilder : BusinessObjectCollectionFilterBuilder
    {
        /// <summary>
        /// An open item counts as a receivable when its sum is zero or positive and as a credit
        /// when it is negative, so the two fragments split items without overlap.
        /// </summary>
        private const string OnlyOpenItemsWhereOpenItemIsReceivableStatement = @"
         and (Receivables.RCV_Sum >= 0)";
        private const string OnlyOpenItemsWhereOpenItemIsCreditStatement = @"
         and (Receivables.RCV_Sum < 0)";

        private const string OnlyDirectCustomerStatement = @"
         and (Receivables.RCV_CusID = @directCustomerId)";
        private const string OnlyPayerCustomerStatement = @"
         and (Receivables.RCV_PayerID = @payerCustomerId)";
        private const string OnlyCustomerStatement = @"
         and (Receivables.RCV_CusID = @onlyCustomerId)";
        private const string CustomerOrPayerStatement = @"
         and ((Receivables.RCV_CusID = @customerId) OR (Receivables.RCV_PayerID = @customerId))";
        private const string CustomersDefaultPayersStatement = @"
         and (Receivables.RCV_PayerID IN (select CustomerPayer.CP_Payer from CustomerPayer where CustomerPayer.CUS_ID = @customerId and CP_Default = 1))";

        /// <summary>
        /// Both date ranges compare date parts only and include both ends, so a from and till on
        /// the same day match every item of that day whatever its time.
        /// </summary>
        private const string OnlyOpenItemIssuedStatement = @"
         and (date(Receivables.RCV_Issued) >= date(@fromDateIssued))
         and (date(Receivables.RCV_Issued) <= date(@tillDateIssued))";
        private const string OnlyOpenItemDueStatement = @"
         and (date(Receivables.RCV_Due) >= date(@fromDateDue))
         and (date(Receivables.RCV_Due) <= date(@tillDateDue))";
        private const string OnlyOpenItemIssuedEqualDueStatement = @"
         and (date(Receivables.RCV_Due) = date(Receivables.RCV_Issued))";

        /// <summary>
        /// Set by FilterOpenItemsWhereCustomerIs and read by SetCustomerForFilter; nothing in this
        /// class clears them, so once set they add their fragment on each later
        /// SetCustomerForFilter call.
        /// </summary>
        private bool _isDirectCustomerFilterApplied;
        private bool _isPayerCustomerFilterApplied;

        public void FilterOpenItemsWhereOpenItemIs(OpenItemType openItemType)
        {
            // Any other OpenItemType value adds no condition, which leaves both receivables and
            // credits in the result.
            switch (openItemType)
            {
                case OpenItemType.Receivable:
                    AddFilter(new Filter(OnlyOpenItemsWhereOpenItemIsReceivableStatement));
                    break;
                case OpenItemType.Credit:
                    AddFilter(new Filter(OnlyOpenItemsWhereOpenItemIsCreditStatement));
                    break;
            }
        }

        public void FilterOpenItemsWhereCustomerIs(CustomerToOpenItemRelation customerToOpenItemRelation)
        {
            // This only flags the choice. Calling it once for each relation sets both flags, and
            // SetCustomerForFilter then adds both the direct and the payer condition for the same
            // customer.
            switch (customerToOpenItemRelation)
            {
                case CustomerToOpenItemRelation.Direct:
                    _isDirectCustomerFilterApplied = true;

                    break;
                case CustomerToOpenItemRelation.Payer:
                    _isPayerCustomerFilterApplied = true;

                    break;
            }
        }

        public void FilterOpenItemsForCustomer(Customer customer)
        {
            AddFilter(new Filter(OnlyCustomerStatement, new DbIntParameter("onlyCustomerId", customer.CustomerInternalId)));
        }

        /// <summary>
        /// Matches items where the customer is either the direct customer or the payer, with one
        /// parameter serving both sides of the OR.
        /// </summary>
        public void FilterOpenItemsForCustomerOrPayer(Customer customer)
        {
            AddFilter(new Filter(CustomerOrPayerStatement, new DbIntParameter("customerId", customer.CustomerInternalId)));
        }

        public void FilterOpenItemsForPayer(Customer payer)
        {
            AddFilter(new Filter(OnlyPayerCustomerStatement, new DbIntParameter("payerCustomerId", payer.CustomerInternalId)));
        }

        /// <summary>
        /// Matches items whose payer is one of the customer's default payers, looked up in the
        /// CustomerPayer table when the query runs.
        /// </summary>
        public void FilterOpenItemsForCustomersDefaultPayers(Customer customer)
        {
            AddFilter(new Filter(CustomersDefaultPayersStatement, new DbIntParameter("customerId", customer.CustomerInternalId)));
        }

        internal void FilterOpenItemWithinIssued(DateTime from, DateTime till)
        {
            AddFilter(new Filter(OnlyOpenItemIssuedStatement, new DbDateParameter("fromDateIssued", from), new DbDateParameter("tillDateIssued", till)));
        }

        internal void FilterOpenItemWithinDue(DateTime from, DateTime till)
        {
            AddFilter(new Filter(OnlyOpenItemDueStatement, new DbDateParameter("fromDateDue", from), new DbDateParameter("tillDateDue", till)));
        }

        internal void FilterOpenItemWithinIssuedEqualDue()
        {
            AddFilter(new Filter(OnlyOpenItemIssuedEqualDueStatement));
        }

        /// <summary>
        /// If no relation was flagged beforehand, this adds nothing and the query is not filtered
        /// by customer.
        /// </summary>
        internal void SetCustomerForFilter(Customer customer)
        {
            if (_isDirectCustomerFilterApplied)
                AddFilter(new Filter(OnlyDirectCustomerStatement, new DbIntParameter("@directCustomerId", customer.CustomerInternalId)));

            if (_isPayerCustomerFilterApplied)
                AddFilter(new Filter(OnlyPayerCustomerStatement, new DbIntParameter("@payerCustomerId", customer.CustomerInternalId)));
        }
    }
}
