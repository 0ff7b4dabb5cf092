/*
 * Evaluates the order-entry validation rules configured for an order and collects their failures
 * into one OrderEntryValidation. The rules come from the order's configuration repository and are
 * dispatched by failure kind. One kind checks credit blocks on the customer or its payer partners.
 * The other runs a configured custom SQL check. The result is cached in an instance field after
 * the first call.
 */
using System;
using System.Linq;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Documents.Orders.Repository
{
    internal class EntryValidationRepository
    {
        /// <summary>
        /// Once set, later calls return this same object even when called with a different order.
        /// </summary>
        private OrderEntryValidation _orderEntryValidation;

        internal OrderEntryValidation GetOrderEntryValidation(Order order)
        {
            if (_orderEntryValidation == null)
            {
                _orderEntryValidation = ValidateOrderEntryValidation(order);
            }
            return _orderEntryValidation;
        }

        /// <summary>
        /// Rule kinds other than the two handled cases are ignored.
        /// </summary>
        private OrderEntryValidation ValidateOrderEntryValidation(Order order)
        {
            OrderEntryValidation orderValidation = new OrderEntryValidation();
            var orderEntryValidations = order.OrderConfigurationRepository.Value.GetOrderEntryValidations();
            foreach (var orderEntryValidation in orderEntryValidations)
            {
                switch (orderEntryValidation.OrderValidationFailure)
                {
                    case OrderEntryValidationFailure.CreateDocumentsForCustomersWithCreditBlock:
                        ValidateDocumentsForCustomersWithCreditBlock(order, orderValidation, orderEntryValidation.ValidationResultType);
                        break;
                    case OrderEntryValidationFailure.CustomValidation:
                        ValidationCustomOrderEntryValidation(order, orderValidation, orderEntryValidation.CustomId, orderEntryValidation.ValidationResultType);
                        break;
                }
            }
            return orderValidation;
        }

        private void ValidateDocumentsForCustomersWithCreditBlock(Order order, OrderEntryValidation orderValidation, ValidationResultType validationResultType)
        {
            // The payer partners of the customer in the order's sales team are loaded only if not
            // already loaded.
            CustomerCollection payerCustomers = order.Customer.GetSTData(order.SalesTeam).PayerPartners;
            if (!payerCustomers.IsLoaded)
                payerCustomers.LoadItems();

            // Fails when there are no payers and the customer itself is blocked, or when payers
            // exist and all of them are blocked. Example: two payers with one blocked passes.
            if (!payerCustomers.Any() && order.Customer.IsCreditBlocked || 
                (payerCustomers.Any() && payerCustomers.All(x => x.IsCreditBlocked)) )
            {
                OrderEntryValidationResult result = new OrderEntryValidationResult(validationResultType, OrderEntryValidationFailure.CreateDocumentsForCustomersWithCreditBlock);
                orderValidation.AddFailedValidation(result);
            }
        }

        private void ValidationCustomOrderEntryValidation(Order order, OrderEntryValidation orderValidation, String customId, ValidationResultType validationResultType)
        {
            // Does nothing if no configuration exists for customId or the statement returns no
            // reader. Any value of the configured field other than "0" counts as a failure. The
            // message text has its macros replaced from the same reader.
            XmlConfigurationSqlParameters? xmlConfigurationSqlParameters = order.OrderConfigurationRepository.Value.GetCustomOrderEntryValidation(customId);
            if (xmlConfigurationSqlParameters.HasValue)
            {
                using (var dataReader = order.OrderConfigurationRepository.Value.GetResultCustomSqlStatement(xmlConfigurationSqlParameters.Value.SqlStatement))
                {
                    if (dataReader != null)
                    {
                        string sqlField = dataReader.GetStringValue(xmlConfigurationSqlParameters.Value.SqlField, true);
                        if (sqlField != "0")
                        {
                            String messageText = order.OrderConfigurationRepository.Value.ReplaceMacroValidation(
                                xmlConfigurationSqlParameters.Value.Text, dataReader);
                            OrderEntryValidationResult result = new OrderEntryValidationResult(validationResultType, OrderEntryValidationFailure.CustomValidation, customId, messageText);
                            orderValidation.AddFailedValidation(result);
                        }
                    }
                }
            }
        }
    }
}
