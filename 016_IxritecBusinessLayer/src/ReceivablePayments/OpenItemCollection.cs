using System;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Users;
using Ixritec.BusinessLayer.ReceivablePayments.Repository;

namespace Ixritec.BusinessLayer.ReceivablePayments
{
    /// <summary>
    /// Represents a collection of open items in Logistea ERP5 database.
    /// </summary>
    public class OpenItemCollection : BusinessObjectCollection<int, OpenItem>
    {
        /// <summary>
        /// Initializing constructor.
        /// </summary>
        /// <param name="customer">Customer from which open items are loaded.</param>
        internal OpenItemCollection(Customer customer, User user) : base("RCV_ID", "Receivables", OnlyCustomerStatement + OnlyOpenItemsStatement, new DbIntParameter("@cusId", customer.CustomerInternalId), new DbDateTimeParameter("currentDateTimeRec", CurrentDateTime.Instance.Get()))
        {
            // The repository is created only when a load first needs the custom condition.
            _receivablePaymentConfigurationRepository = new Lazy<ReceivablePaymentConfigurationRepository>(() =>
            {
                return new ReceivablePaymentConfigurationRepository(customer, user);
            });

            _customer = customer;
            _user = user;
            // Sort order: receivables before credits (false sorts before true), then credits by
            // issue date and receivables by due date, then smallest remaining amount first, with
            // RCV_ID last so that ties keep a stable order.
            SetItemsOrder(
                new SortingDescription("(Receivables.RCV_Sum < 0)", SortingDirection.Ascending),
                new SortingDescription(@"(case when (Receivables.RCV_Sum < 0)
                                       then Receivables.RCV_Issued
                                       else Receivables.RCV_Due
                                      end)", SortingDirection.Ascending),
                new SortingDescription("(Receivables.RCV_Sum - Receivables.RCV_SumP)", SortingDirection.Ascending),
                new SortingDescription("Receivables.RCV_ID", SortingDirection.Ascending)
                );
        }

        /// <summary>
        /// Gets an open item with the specified internal ID from the collection.
        /// </summary>
        /// <param name="openItemId">Internal ID of the open item to get.</param>
        /// <returns>Open item with the specified internal ID.</returns>
        public OpenItem GetOpenItem(int openItemId)
        {
            return GetObjectByInternalId(openItemId);
        }

        /// <summary>
        /// Gets an open item at the specified index from the collection.
        /// </summary>
        /// <param name="index">Index of the open item to be get.</param>
        /// <returns>Open item at the specified index.</returns>
        public OpenItem GetOpenItemAtIndex(int index)
        {
            return GetObjectAtIndex(index);
        }

        /// <summary>
        /// Loads open items using the specified filter builder.
        /// </summary>
        /// <param name="filterBuilder">Filter builder to be used to configure specific filters for the collection.</param>
        /// <returns>Internal IDs of the loaded open items.</returns>
        public new System.Collections.Generic.IEnumerable<int> LoadItems(OpenItemCollectionFilterBuilder filterBuilder)
        {
            // The custom condition must be added before the base load builds the query; the
            // customer is handed to the filter builder so that its filters can use it.
            AddCustomCondition();
            filterBuilder.SetCustomerForFilter(_customer);
            return base.LoadItems(filterBuilder);
        }
        public override System.Collections.Generic.IEnumerable<int> LoadItems()
        {
            AddCustomCondition();
            return base.LoadItems();
        }

        private void AddCustomCondition()
        {
            // The flag stops the condition from being added again on later loads. It is set even
            // when there is no condition or the check fails, so the check is not repeated.
            if (!_isAvailableReceivablesCustomConditionAdded)
            {
                var result = _receivablePaymentConfigurationRepository.Value.GetCustomAvailableReceivables();
                if (result.HasValue)
                {
                    // Wraps the configured SQL as a subquery: {0} is the statement and {1} is the
                    // column whose values are matched against RCV_ID.
                    var statement = string.Format(CustomPatternStatement, result.Value.SqlStatement, result.Value.SqlField);
                    // The condition is used only if the check accepts it; otherwise the open items
                    // load without it.
                    if (CheckConditionStatement(statement, _receivablePaymentConfigurationRepository.Value.GetCustomSqlStatementParameters()))
                        AddDefaultCondition(statement, _receivablePaymentConfigurationRepository.Value.GetCustomSqlStatementParameters());
                }
                _isAvailableReceivablesCustomConditionAdded = true;
            }
        }
        /// <summary>
        /// Performs the loading of the specified open item.
        /// </summary>
        /// <param name="primaryKey">Internal ID of the open item to load.</param>
        /// <returns>Loaded open item with the specified internal ID.</returns>
        protected override OpenItem Load(int primaryKey)
        {
            return new OpenItem(primaryKey, _user, _customer);
        }

        private readonly Lazy<ReceivablePaymentConfigurationRepository> _receivablePaymentConfigurationRepository;
        private readonly Customer _customer;
        private readonly User _user;
        private bool _isAvailableReceivablesCustomConditionAdded;
        /// <summary>
        /// Covers items where the customer is the debtor, items where it is the payer, and items
        /// billed to its default payer.
        /// </summary>
        private const string OnlyCustomerStatement = @" AND
         (   (Receivables.RCV_CusID = @cusId)
          or (Receivables.RCV_PayerID = @cusId)
          or (Receivables.RCV_PayerID IN (select CustomerPayer.CP_Payer from CustomerPayer where CustomerPayer.CUS_ID = @cusId and CP_Default = 1))
         ) ";
        /// <summary>
        /// Open means paid and total still differ after rounding to 4 decimals. For example,
        /// 100.00001 paid against 100 counts as settled.
        /// </summary>
        private const string OnlyOpenItemsStatement = @"             
         and (round(Receivables.RCV_SUMP, 4) <> round(Receivables.RCV_SUM, 4))";

        private const string CustomPatternStatement = @"             
          AND RCV_ID in (
                           select customReceivables.{1} as RCV_ID from ({0}) as customReceivables
                        )";
    }

}
