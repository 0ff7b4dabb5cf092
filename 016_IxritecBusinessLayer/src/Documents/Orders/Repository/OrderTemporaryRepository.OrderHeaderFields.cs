/*
 * Reads and writes a temporary order's data through one part of a partial repository class: header
 * fields, totals, commitment data, one-time customer info, mail notification recipients, row and
 * product queries, and the order's set of available products. Each method binds its arguments as
 * named parameters to one of the class's statement fields. It then runs that statement through
 * DatabaseContext.Current.Database, so every call uses whatever database the current context
 * holds. Object arguments such as CodelistItem and Budget are reduced to their internal ids, and a
 * null object becomes a null parameter. The InitialSetOfProducts methods all follow one order:
 * clear the order's available products, fill any customer-specific product lists, build the insert
 * SQL from allowed item types and exclusions, then run it with a common set of product flags and
 * the delivery date.
 */
using System;
using Ixritec.BusinessLayer.Budgets;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.AdditionalObjects.Tables;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.Documents.Orders.Repository
{
    /// <summary>
    /// Class for accessing order data specific for temporary orders.
    /// </summary>
    internal partial class OrderTemporaryRepository
    {
        /// <summary>
        /// Stores the third codelist value of the temporary order by its CodelistItemInternalId.
        /// Passing null writes a null id, which is how the field is cleared. For example, an item
        /// with internal id 42 binds Codelist3Value = 42, while null binds Codelist3Value = null.
        /// </summary>
        internal void UpdateOrderCodelist3(string orderInternalId, CodelistItem codelist3Value)
        {
            // Stays null unless an item is given, so a missing item reaches the database as a null
            // parameter rather than as zero.
            int? codelistItemId = null;
            if (null != codelist3Value)
            {
                codelistItemId = codelist3Value.CodelistItemInternalId;
            }
            DatabaseContext.Current.Database.ExecuteNonQuery(
                UpdateOrderCodelist3Statement,
                true,
                new DbIntParameter("Codelist3Value", codelistItemId),
                new DbStringParameter("orderInternalId", orderInternalId, true));
        }

        /// <summary>
        /// Works like UpdateOrderCodelist3 but targets the fourth codelist column through its own
        /// statement and parameter name. A null item clears the value.
        /// </summary>
        internal void UpdateOrderCodelist4(string orderInternalId, CodelistItem codelist4Value)
        {
            int? codelistItemId = null;
            if (null != codelist4Value)
            {
                codelistItemId = codelist4Value.CodelistItemInternalId;
            }

            DatabaseContext.Current.Database.ExecuteNonQuery(
                UpdateOrderCodelist4Statement,
                true,
                new DbIntParameter("Codelist4Value", codelistItemId),
                new DbStringParameter("orderInternalId", orderInternalId, true));
        }

        /// <summary>
        /// Works like UpdateOrderCodelist3 for the fifth codelist value. A null item writes a null
        /// id.
        /// </summary>
        internal void UpdateOrderCodelist5(string orderInternalId, CodelistItem codelist5Value)
        {
            int? codelistItemId = null;
            if (null != codelist5Value)
            {
                codelistItemId = codelist5Value.CodelistItemInternalId;
            }

            DatabaseContext.Current.Database.ExecuteNonQuery(
                UpdateOrderCodelist5Statement,
                true,
                new DbIntParameter("Codelist5Value", codelistItemId),
                new DbStringParameter("orderInternalId", orderInternalId, true));
        }

        /// <summary>
        /// Works like UpdateOrderCodelist3 for the sixth codelist value. A null item writes a null
        /// id.
        /// </summary>
        internal void UpdateOrderCodelist6(string orderInternalId, CodelistItem codelist6Value)
        {
            int? codelistItemId = null;
            if (null != codelist6Value)
            {
                codelistItemId = codelist6Value.CodelistItemInternalId;
            }

            DatabaseContext.Current.Database.ExecuteNonQuery(
                UpdateOrderCodelist6Statement,
                true,
                new DbIntParameter("Codelist6Value", codelistItemId),
                new DbStringParameter("orderInternalId", orderInternalId, true));
        }

        /// <summary>
        /// Writes the order identifier string for the given temporary order, with both values bound
        /// as string parameters.
        /// </summary>
        internal void UpdateOrderIdentifier(string orderInternalId, string identifier)
        {
            DatabaseContext.Current.Database.ExecuteNonQuery(
                UpdateOrderIdentifierStatement,
                true,
                new DbStringParameter("identifier", identifier, true),
                new DbStringParameter("orderInternalId", orderInternalId, true));
        }

        /// <summary>
        /// Writes the purchase order number. The parameter is named orderPONumber, so the bound
        /// name must match the one used by UpdateOrderPoNumberStatement.
        /// </summary>
        internal void UpdateOrderPoNumber(string orderInternalId, string orderPoNumber)
        {
            DatabaseContext.Current.Database.ExecuteNonQuery(
                UpdateOrderPoNumberStatement,
                true,
                new DbStringParameter("orderPONumber", orderPoNumber, true),
                new DbStringParameter("orderInternalId", orderInternalId, true));
        }

        /// <summary>
        /// Writes the free text field of the temporary order header.
        /// </summary>
        internal void UpdateOrderTextField(string orderInternalId, string textField)
        {
            DatabaseContext.Current.Database.ExecuteNonQuery(
                UpdateOrderTextFieldStatement,
                true,
                new DbStringParameter("TextField", textField, true),
                new DbStringParameter("orderInternalId", orderInternalId, true));
        }

        /// <summary>
        /// Writes the integer header field. Because the value is nullable, null is passed through
        /// as a null parameter instead of being turned into zero.
        /// </summary>
        internal void UpdateOrderIntegerField(string orderInternalId, int? integerField)
        {
            DatabaseContext.Current.Database.ExecuteNonQuery(
                UpdateOrderIntegerFieldStatement,
                true,
                new DbIntParameter("IntegerField", integerField),
                new DbStringParameter("orderInternalId", orderInternalId, true));
        }

        /// <summary>
        /// Writes the decimal header field. As with the integer field, a null decimal binds a null
        /// parameter.
        /// </summary>
        internal void UpdateOrderDecimalField(string orderInternalId, decimal? decimalField)
        {
            DatabaseContext.Current.Database.ExecuteNonQuery(
                          UpdateOrderDecimalFieldStatement,
                          true,
                         new DbDecimalParameter("DecimalField", decimalField),
                        new DbStringParameter("orderInternalId", orderInternalId, true));
        }

        /// <summary>
        /// Writes the header note of the temporary order. The commitment note is a separate value,
        /// written by UpdateOrderCommitmentNote.
        /// </summary>
        internal void UpdateOrderNote(string orderInternalId, string note)
        {
            DatabaseContext.Current.Database.ExecuteNonQuery(
                UpdateOrderNoteStatement,
                true,
                new DbStringParameter("note", note, true),
                new DbStringParameter("orderInternalId", orderInternalId, true));
        }

        /// <summary>
        /// Stores the signature as a binary blob parameter. The byte array is handed to
        /// DbBlobParamter as is.
        /// </summary>
        internal void UpdateOrderSignature(string orderInternalId, Byte[] signature)
        {
            DatabaseContext.Current.Database.ExecuteNonQuery(
                UpdateOrderSignatureStatement,
                true,
                new DbBlobParamter("signature", signature, true),
                new DbStringParameter("orderInternalId", orderInternalId, true));
        }

        /// <summary>
        /// Writes all four order totals in a single statement, so they are stored together and not
        /// one field at a time. Callers must pass every total, even when only one of them has
        /// changed.
        /// </summary>
        internal void UpdateOrderTotals(
            string orderInternalId,
            decimal totalValueWithoutVat,
            decimal totalValue,
            decimal totalValueWithoutDiscountsAndVat,
            decimal roundTotalValue)
        {
            DatabaseContext.Current.Database.ExecuteNonQuery(
                UpdateOrderTotalValueStatement,
                true,
                new DbDecimalParameter("totalValueWithoutVAT", totalValueWithoutVat),
                new DbDecimalParameter("totalValue", totalValue),
                new DbDecimalParameter("totalValueWithoutDiscountsAndVAT", totalValueWithoutDiscountsAndVat),
                new DbDecimalParameter("roundTotalValue", roundTotalValue),
                new DbStringParameter("orderInternalId", orderInternalId, true));
        }

        /// <summary>
        /// Sets or clears, with null, the commitment id of the temporary order. The commitment
        /// budget, amount and note are written by the separate methods below.
        /// </summary>
        internal void UpdateOrderCommitmentInternalId(string temporaryOrderInternalId, int? commitmentInternalId)
        {
            DatabaseContext.Current.Database.ExecuteNonQuery(
            UpdateTemporaryOrderCommitmentInternalIdStatement,
            true,
            new DbIntParameter("commitmentInternalId", commitmentInternalId),
            new DbStringParameter("orderInternalId", temporaryOrderInternalId, true));
        }

        /// <summary>
        /// Stores the commitment budget as two ids taken from the same Budget, so the budget and
        /// territory written together always come from one object. A null budget clears both ids.
        /// </summary>
        internal void UpdateOrderCommitmentBudget(string temporaryOrderInternalId, Budget budget)
        {
            int? budgetInternalId = null;
            int? territoryInternalId = null;

            // Both ids stay null unless a budget is given. For example, a budget with
            // BudgetInternalId 7 and TerritoryInternalId 3 binds 7 and 3, and null binds null for
            // each.
            if (null != budget)
            {
                budgetInternalId = budget.BudgetInternalId;
                territoryInternalId = budget.TerritoryInternalId;
            }

            DatabaseContext.Current.Database.ExecuteNonQuery(
                UpdateTemporaryOrderCommitmentBudgetStatement,
                true,
                new DbIntParameter("budgetInternalId", budgetInternalId),
                new DbIntParameter("territoryInternalId", territoryInternalId),
                new DbStringParameter("orderInternalId", temporaryOrderInternalId, true));
        }

        /// <summary>
        /// Writes the commitment amount. The value is a non-nullable decimal, so this method cannot
        /// clear the amount to null.
        /// </summary>
        internal void UpdateOrderCommitmentAmount(string temporaryOrderInternalId, decimal amount)
        {
            DatabaseContext.Current.Database.ExecuteNonQuery(
                UpdateTemporaryOrderCommitmentAmountStatement,
                true,
                new DbDecimalParameter("amount", amount),
                new DbStringParameter("orderInternalId", temporaryOrderInternalId, true));
        }

        /// <summary>
        /// Writes the commitment note, which is separate from the order note set by
        /// UpdateOrderNote.
        /// </summary>
        internal void UpdateOrderCommitmentNote(string temporaryOrderInternalId, string note)
        {
            DatabaseContext.Current.Database.ExecuteNonQuery(
                UpdateTemporaryOrderCommitmentNoteStatement,
                true,
                new DbStringParameter("note", note, true),
                new DbStringParameter("orderInternalId", temporaryOrderInternalId, true));
        }

        /// <summary>
        /// Inserts the one-time customer data for the order, tagged with the customer info type.
        /// When customer is null nothing is executed and no row is inserted.
        /// </summary>
        internal void InsertOneTimeCustomer(
            string orderInternalId,
            ICustomerInfo customer,
            OrderCustomerInfoType orderCustomerInfoType)
        {
            OrderCustomerInfoType typeOfCustomer = orderCustomerInfoType;

            if(null != customer)
            {
                // Stores the type as the enum member's name from ToString, so renaming an enum
                // member changes the text written here. Customer.Name is bound to
                // oneTimeCustomerName1, while Name2 to Name4 map to the matching numbered
                // parameters.
                DatabaseContext.Current.Database.ExecuteNonQuery(
                InsertOneTimeCustomerInfoStatement,
                true,
                new DbStringParameter("orderInternalId", orderInternalId, true),
                new DbStringParameter("oneTimeCustomerTypeName", typeOfCustomer.ToString(), true),
                new DbStringParameter("oneTimeCustomerName1", customer.Name, true),
                new DbStringParameter("oneTimeCustomerName2", customer.Name2, true),
                new DbStringParameter("oneTimeCustomerName3", customer.Name3, true),
                new DbStringParameter("oneTimeCustomerName4", customer.Name4, true),
                new DbStringParameter("oneTimeCustomerAddress1", customer.Address1, true),
                new DbStringParameter("oneTimeCustomerAddress2", customer.Address2, true),
                new DbStringParameter("oneTimeCustomerCity", customer.City, true),
                new DbStringParameter("oneTimeCustomerZIP", customer.Zip, true),
                new DbStringParameter("oneTimeCustomerDistrict", customer.District, true),
                new DbStringParameter("oneTimeCustomerState", customer.State, true),
                new DbStringParameter("oneTimeCustomerCountry", customer.Country, true));
            }
        }

        /// <summary>
        /// Updates the stored one-time customer data with the same parameter set as
        /// InsertOneTimeCustomer, type name included. A null customer makes the call do nothing.
        /// </summary>
        internal void UpdateTemporaryOneTimeCustomer(
            string orderInternalId,
            ICustomerInfo customer,
            OrderCustomerInfoType orderCustomerInfoType)
        {
            OrderCustomerInfoType typeOfCustomer = orderCustomerInfoType;

            if (null != customer)
            {
                // The type name is produced by the same enum ToString as on insert, so the text
                // matches for the same enum value.
                DatabaseContext.Current.Database.ExecuteNonQuery(
                UpdateTemporaryOneTimeCustomerInfoStatement,
                true,
                new DbStringParameter("orderInternalId", orderInternalId, true),
                new DbStringParameter("oneTimeCustomerTypeName", typeOfCustomer.ToString(), true),
                new DbStringParameter("oneTimeCustomerName1", customer.Name, true),
                new DbStringParameter("oneTimeCustomerName2", customer.Name2, true),
                new DbStringParameter("oneTimeCustomerName3", customer.Name3, true),
                new DbStringParameter("oneTimeCustomerName4", customer.Name4, true),
                new DbStringParameter("oneTimeCustomerAddress1", customer.Address1, true),
                new DbStringParameter("oneTimeCustomerAddress2", customer.Address2, true),
                new DbStringParameter("oneTimeCustomerCity", customer.City, true),
                new DbStringParameter("oneTimeCustomerZIP", customer.Zip, true),
                new DbStringParameter("oneTimeCustomerDistrict", customer.District, true),
                new DbStringParameter("oneTimeCustomerState", customer.State, true),
                new DbStringParameter("oneTimeCustomerCountry", customer.Country, true));
            }
        }

        /// <summary>
        /// Removes the one-time customer data of the given type from the temporary order. Unlike
        /// insert and update, the guard checks the order id rather than a customer, so a null order
        /// id makes the call do nothing.
        /// </summary>
        internal void RemoveTemporaryOneTimeCustomer(
            string orderInternalId,
            OrderCustomerInfoType orderCustomerInfoType)
        {
            OrderCustomerInfoType typeOfCustomer = orderCustomerInfoType;

            if(null != orderInternalId)
            {
                DatabaseContext.Current.Database.ExecuteNonQuery(
                    RemoveTemporaryOneTimeCustomerInfoStatement,
                    true,
                    new DbStringParameter("orderInternalId", orderInternalId, true),
                    new DbStringParameter("oneTimeCustomerTypeName", typeOfCustomer.ToString(), true));
            }
        }

        /// <summary>
        /// Adds a mail notification recipient, given by email and name, to the temporary order. No
        /// check for an existing email is made here before the insert runs.
        /// </summary>
        internal void InsertOrderMailNotificationRecipient(
            string orderInternalId,
            string email,
            string name)
        {
            DatabaseContext.Current.Database.ExecuteNonQuery(
                InsertTemporaryOrderMailNotificationRecipientStatement,
                true,
                new DbStringParameter("orderInternalId", orderInternalId, true),
                new DbStringParameter("email", email, true),
                new DbStringParameter("name", name, true));
        }

        /// <summary>
        /// Removes a notification recipient by order and email only. The name is not needed to find
        /// the recipient.
        /// </summary>
        internal void RemoveOrderMailNotificationRecipient(
            string orderInternalId,
            string email)
        {
            DatabaseContext.Current.Database.ExecuteNonQuery(
                RemoveTemporaryOrderMailNotificationRecipientStatement,
                true,
                new DbStringParameter("orderInternalId", orderInternalId, true),
                new DbStringParameter("email", email, true));
        }

        /// <summary>
        /// Runs the order item query for the temporary order and returns the open DbDataReader to
        /// the caller, who reads the rows from it.
        /// </summary>
        internal DbDataReader GetOrderRows(string orderInternalId)
        {
            return DatabaseContext.Current.Database.ExecuteQuery(
                TemporaryOrderItemStatement,
                true,
                new DbStringParameter("orderInternalId", orderInternalId, true));
        }

        /// <summary>
        /// Returns a reader over the products ordered on the temporary order.
        /// </summary>
        internal DbDataReader GetOrderedProducts(string orderInternalId)
        {
          return DatabaseContext.Current.Database.ExecuteQuery(
               TemporaryOrderProductsStatement,
               true,
               new DbStringParameter("orderInternalId", orderInternalId, true));
        }

        /// <summary>
        /// Returns a reader over the custom product inventory records of the temporary order.
        /// </summary>
        internal DbDataReader GetOrderCustomerProductInventories(string orderInternalId)
        {
            return DatabaseContext.Current.Database.ExecuteQuery(
                 TemporaryOrderCustomProductInventoryStatement,
                 true,
                 new DbStringParameter("orderInternalId", orderInternalId, true));
        }

        /// <summary>
        /// Returns a reader over the combo member rows of one order item, found by both the order
        /// id and the item's integer id.
        /// </summary>
        internal DbDataReader GetOrderRowComboMembers(string orderInternalId, int orderItemInternalId)
        {
            return DatabaseContext.Current.Database.ExecuteQuery(
                TemporaryOrderItemComboMembersStatement,
                true,
                new DbStringParameter("orderInternalId", orderInternalId, true),
                new DbIntParameter("orderItemInternalId", orderItemInternalId));
        }

        /// <summary>
        /// Returns a reader over the delivery schedules of one order item, keyed the same way as
        /// GetOrderRowComboMembers.
        /// </summary>
        internal DbDataReader GetTemporaryOrderItemDeliverySchedules(string orderInternalId, int orderItemInternalId)
        {
            return DatabaseContext.Current.Database.ExecuteQuery(
                TemporaryOrderItemDeliverySchedulesStatement,
                true,
                new DbStringParameter("orderInternalId", orderInternalId, true),
                new DbIntParameter("orderItemInternalId", orderItemInternalId));
        }

        /// <summary>
        /// Returns the summed delivery schedule quantity of one order item as a scalar, read as a
        /// decimal through ExecuteScalar.
        /// </summary>
        internal decimal GetSumQuantityTemporaryOrderItemDeliverySchedules(
            string orderInternalId,
            int orderItemInternalId)
        {
             return DatabaseContext.Current.Database.ExecuteScalar<decimal>(
                SumQuantityTemporaryOrderItemDeliverySchedulesStatement,
                true,
                new DbStringParameter("orderInternalId", orderInternalId, true),
                new DbIntParameter("orderItemInternalId", orderItemInternalId));
        }

        /// <summary>
        /// Rebuilds the order's available products from the full product range. A non-null
        /// tmpOrderInternalId overrides orderDraft.TemporaryOrderInternalId. The same fallback is
        /// applied at delete and at insert, so both steps act on the same order id.
        /// </summary>
        internal void InitialSetOfProductsAll(
            OrderDraft orderDraft,
            OrderDraft.InitialSetOfProductsParameters initialSetOfProductsParameters,
            string tmpOrderInternalId)
        {
            // Clears the previous set first, so the insert below starts from an empty set for this
            // order instead of adding to older rows.
            DeleteAvailableProducts(tmpOrderInternalId ?? orderDraft.TemporaryOrderInternalId);

            // Adds the allowed item type rules to the base insert SQL, then the exclusions from
            // the parameters are added. The resulting string is what gets executed.
            string sqlStatement = GetSqlStatemntAllowedItemTypes(
                orderDraft,
                InsertAvailableProductsAllStatement,
                AvailableProductPrimaryKey);

            sqlStatement = GetSqlExcludingProducts(sqlStatement, initialSetOfProductsParameters);

            // The four product flag constants, the draft's delivery date and the order row type
            // codelist id are bound in every InitialSetOfProducts variant. Any SQL change must
            // keep these parameter names.
            orderDraft.OrderConfigurationRepository.Value.ExecuteCustomSqlStatement(
                sqlStatement,
                null,
                null,
                new DbStringParameter(
                    "insertTmpOrderInternalId",
                    tmpOrderInternalId ?? orderDraft.TemporaryOrderInternalId,
                    true),
                new DbIntParameter("flagCompetetive", Product.FlagCompetetive),
                new DbIntParameter("flagPosMaterial", Product.FlagPosMaterial),
                new DbIntParameter("flagService", Product.FlagService),
                new DbIntParameter("flagVirtual", Product.FlagVirtual),
                new DbDateParameter("validDeliveryDate", orderDraft.DeliveryDate),
                new DbIntParameter("codelistOrderItemType", (int)CodelistItemId.OrderRowType));
        }

        /// <summary>
        /// Rebuilds the available products from those listed for the draft's customer. Customer and
        /// SalesTeam must be non-null, because their ids are read before the insert runs.
        /// </summary>
        internal void InitialSetOfProductsListedAtCustomer(
            OrderDraft orderDraft,
            OrderDraft.InitialSetOfProductsParameters initialSetOfProductsParameters,
            string tmpOrderInternalId)
        {
            DeleteAvailableProducts(tmpOrderInternalId ?? orderDraft.TemporaryOrderInternalId);

            // Fills the listed products for this customer and sales team after the old set is
            // cleared and before the insert SQL is executed.
            ListedProducts.InsertListedProducts(
                orderDraft.Customer.CustomerInternalId,
                orderDraft.SalesTeam.SalesTeamInternalId);

            var sqlStatement = GetSqlStatemntAllowedItemTypes(
                orderDraft,
                InsertAvailableProductsListedAtCustomerStatement,
                AvailableProductPrimaryKey);

            sqlStatement = GetSqlExcludingProducts(sqlStatement, initialSetOfProductsParameters);

            orderDraft.OrderConfigurationRepository.Value.ExecuteCustomSqlStatement(
                sqlStatement,
                null,
                null,
                new DbStringParameter(
                    "insertTmpOrderInternalId",
                    tmpOrderInternalId ?? orderDraft.TemporaryOrderInternalId,
                    true),
                new DbIntParameter("flagCompetetive", Product.FlagCompetetive),
                new DbIntParameter("flagPosMaterial", Product.FlagPosMaterial),
                new DbIntParameter("flagService", Product.FlagService),
                new DbIntParameter("flagVirtual", Product.FlagVirtual),
                new DbDateParameter("validDeliveryDate", orderDraft.DeliveryDate),
                new DbIntParameter("codelistOrderItemType", (int)CodelistItemId.OrderRowType));
        }

        /// <summary>
        /// Rebuilds the available products from the full range minus restricted ones. Both the
        /// listed and the restricted product lists are filled for the draft's customer and sales
        /// team before the insert runs.
        /// </summary>
        internal void InitialSetOfProductsAllExceptRestricted(
            OrderDraft orderDraft,
            OrderDraft.InitialSetOfProductsParameters initialSetOfProductsParameters,
            string tmpOrderInternalId)
        {
            DeleteAvailableProducts(tmpOrderInternalId ?? orderDraft.TemporaryOrderInternalId);

            ListedProducts.InsertListedProducts(
                orderDraft.Customer.CustomerInternalId,
                orderDraft.SalesTeam.SalesTeamInternalId);

            // Fills the restricted products for the same customer and sales team right after the
            // listed products.
            RestrictedProducts.InsertRestrictedProducts(
                orderDraft.Customer.CustomerInternalId,
                orderDraft.SalesTeam.SalesTeamInternalId);

            string sqlStatement = GetSqlStatemntAllowedItemTypes(
                orderDraft,
                InsertAvailableProductsAllExceptRestrictedStatement,
                AvailableProductPrimaryKey);

            sqlStatement = GetSqlExcludingProducts(sqlStatement, initialSetOfProductsParameters);

            orderDraft.OrderConfigurationRepository.Value.ExecuteCustomSqlStatement(
                sqlStatement,
                null,
                null,
                new DbStringParameter(
                    "insertTmpOrderInternalId",
                    tmpOrderInternalId ?? orderDraft.TemporaryOrderInternalId,
                    true),
                new DbIntParameter("flagCompetetive", Product.FlagCompetetive),
                new DbIntParameter("flagPosMaterial", Product.FlagPosMaterial),
                new DbIntParameter("flagService", Product.FlagService),
                new DbIntParameter("flagVirtual", Product.FlagVirtual),
                new DbDateParameter("validDeliveryDate", orderDraft.DeliveryDate),
                new DbIntParameter("codelistOrderItemType", (int)CodelistItemId.OrderRowType));
        }

        /// <summary>
        /// Rebuilds the available products from one product group. Only this variant also binds
        /// grpId, taken from the parameters' GroupInternalId, and the current date and time.
        /// </summary>
        internal void InitialSetOfProductsFromProductGroup(
            OrderDraft orderDraft,
            OrderDraft.InitialSetOfProductsParameters initialSetOfProductsParameters,
            string tmpOrderInternalId)
        {
            DeleteAvailableProducts(tmpOrderInternalId ?? orderDraft.TemporaryOrderInternalId);

            string sqlStatement = GetSqlStatemntAllowedItemTypes(
                orderDraft,
                InsertAvailableProductsFromProductGroupStatement,
                AvailableProductPrimaryKey);

            sqlStatement = GetSqlExcludingProducts(sqlStatement, initialSetOfProductsParameters);
            // Besides the shared parameters, this binds grpId and currentDateTimeBs, which come
            // from CurrentDateTime.Instance rather than from the draft.
            orderDraft.OrderConfigurationRepository.Value.ExecuteCustomSqlStatement(
                sqlStatement,
                null,
                null,
                new DbStringParameter(
                    "insertTmpOrderInternalId",
                    tmpOrderInternalId ?? orderDraft.TemporaryOrderInternalId,
                    true),
                new DbIntParameter("flagCompetetive", Product.FlagCompetetive),
                new DbIntParameter("flagPosMaterial", Product.FlagPosMaterial),
                new DbIntParameter("flagService", Product.FlagService),
                new DbIntParameter("flagVirtual", Product.FlagVirtual),
                new DbDateParameter("validDeliveryDate", orderDraft.DeliveryDate),
                new DbIntParameter("codelistOrderItemType", (int)CodelistItemId.OrderRowType),
                new DbIntParameter("grpId", initialSetOfProductsParameters.GroupInternalId),
                new DbDateParameter("currentDateTimeBs", CurrentDateTime.Instance.Get()));
        }
    }
}
