/*
 * Keeps the working database rows of an order being edited, keyed by a temporary order internal
 * id: the products available to the order, delivery schedules, order item types, base prices
 * (combo products included) and checks that compare two temporary copies of an order.
 * InitialSetOfProductsCustom first clears the available products, then builds one insert statement
 * by macro substitution (custom product query, allowed row types, exclusion clauses) and runs it
 * through the order configuration repository. Most other methods bind a few parameters to a
 * statement kept elsewhere in the class and run it on DatabaseContext.Current.Database, either as
 * a non-query or as an existence check that only asks whether the reader has a row. Pricing
 * methods must price combo members before rolling their prices up into the parent order items, and
 * the comparison methods need both temporary ids to hold data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Configurations;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.Documents.Orders.Repository
{
    internal partial class OrderTemporaryRepository
    {
        /// <summary>
        /// Rebuilds the available products of the order from the custom product query configured
        /// under customId. A non-null tmpOrderInternalId replaces the draft's own temporary id, and
        /// the same choice is used for both the delete and the insert, so both act on one set of
        /// rows. Returns false when no query is configured for customId; otherwise returns the
        /// result of ExecuteCustomSqlStatement.
        /// </summary>
        internal bool InitialSetOfProductsCustom(OrderDraft orderDraft,
                                                 string customId,
                                                 OrderDraft.InitialSetOfProductsParameters initialSetOfProductsParameters,
                                                 string tmpOrderInternalId)
        {
            bool retVal = false;

            // The delete runs before the query is looked up, so when no custom query exists the
            // order is left with no available products at all, not with the previous set.
            DeleteAvailableProducts(tmpOrderInternalId ?? orderDraft.TemporaryOrderInternalId);

            // A null result means no custom product list is configured for this id, and the insert
            // is skipped.
            string sqlStatement = orderDraft.OrderConfigurationRepository.Value.GetCustomProductListSqlStatement(customId);

            if (sqlStatement != null)
            {
                // The custom query is put in first, so any macro text it contains is also replaced
                // by the next two steps, which work on the whole combined statement.
                sqlStatement = InsertAvailableProductsStatement.Replace("%CUSTOM_SQL_STATEMENT%", sqlStatement);
                // AvailableProductPrimaryKey is the text that replaces @ProductInternalId in a
                // customised row-type query.
                sqlStatement = GetSqlStatemntAllowedItemTypes(orderDraft, sqlStatement, AvailableProductPrimaryKey);
                // Fills the exclusion macro from the flags in initialSetOfProductsParameters. If
                // no flag is set, the macro is replaced with an empty string.
                sqlStatement = GetSqlExcludingProducts(sqlStatement, initialSetOfProductsParameters);

                // Parameters are bound by name, so the combined statement may use any of them: the
                // product flag constants for flag tests, the delivery date for validity, and the
                // OrderRowType codelist id that the allowed-row-type subquery compares against.
                retVal = orderDraft.OrderConfigurationRepository.Value.ExecuteCustomSqlStatement(sqlStatement,
                                                                                                 null,
                                                                                                 null,
                                                                                                 new DbParameter[]
                                                                                                 {
                                                                                                     new DbStringParameter("insertTmpOrderInternalId", tmpOrderInternalId ?? orderDraft.TemporaryOrderInternalId),
                                                                                                     new DbIntParameter("flagCompetetive", Product.FlagCompetetive), 
                                                                                                     new DbIntParameter("flagPosMaterial", Product.FlagPosMaterial), 
                                                                                                     new DbIntParameter("flagService", Product.FlagService), 
                                                                                                     new DbIntParameter("flagVirtual", Product.FlagVirtual), 
                                                                                                     new DbDateParameter("validDeliveryDate", orderDraft.DeliveryDate), 
                                                                                                     new DbIntParameter("codelistOrderItemType", (int)CodelistItemId.OrderRowType) // available order row type
                                                                                                 });
            }

            return retVal;
        }

        /// <summary>
        /// Replaces MacroAvailableOrderItemTypesStatement in sqlStatement with a subquery giving
        /// the allowed order row types. By default this is DefaultAvailableOrderTypeStatement. A
        /// custom subquery is used only when the initialization repository reports the type
        /// "CustomOrderRowTypes" and a custom configuration exists for its id. If the macro is not
        /// in sqlStatement, the statement comes back unchanged.
        /// </summary>
        internal string GetSqlStatemntAllowedItemTypes(OrderDraft orderDraft, string sqlStatement, string primaryKeyAvailableProduct)
        {
            string sqlStatementProductType = DefaultAvailableOrderTypeStatement;

            OrderInitializationRepository.AllowedOrderRowTypesParameters parameters = orderDraft.OrderInitializationRepository.GetAllowedOrderRowTypesParameters();

            // Any other type, or a customised type with no configuration found on the next line,
            // keeps the default subquery.
            if (parameters.Type.Equals("CustomOrderRowTypes")) //it is customized => take CustomOrderRowTypes
            {
                XmlConfigurationSqlParameters? customConfigurationSqlParameters = orderDraft.OrderInitializationRepository.GetDocumentCustomConfigurationSqlParameters(parameters.Id);

                if (customConfigurationSqlParameters != null)
                {
                    // @ProductInternalId is replaced as text, not bound as a parameter, so the
                    // configured query uses the primaryKeyAvailableProduct expression wherever it
                    // named that placeholder.
                    sqlStatementProductType = customConfigurationSqlParameters.Value.SqlStatement.Replace("@ProductInternalId", primaryKeyAvailableProduct);
                    // Example: SqlField "F" and SqlStatement "select F from T where T.P =
                    // @ProductInternalId" become " select F from (select F from T where T.P =
                    // <key>)", which the next step then filters.
                    sqlStatementProductType = " select " + customConfigurationSqlParameters.Value.SqlField + " from (" + sqlStatementProductType + ")";
                    // Keeps only the values of SqlField that are keys of the
                    // @codelistOrderItemType codelist enabled for the @SalesTeamInternalId sales
                    // team in CodelistST.
                    sqlStatementProductType += @"                  
                  where Exists (select 1 
                                  from CodelistST 
                                 where CodelistST.CL_ID = @codelistOrderItemType
                                   and CodelistST.CL_KEY = " + customConfigurationSqlParameters.Value.SqlField + @"
                                   and CodelistST.ST_ID = @SalesTeamInternalId)";
                }
            }

            // string.Replace swaps every occurrence of the macro, so a statement that contains it
            // more than once gets the same subquery at each place.
            sqlStatement = sqlStatement.Replace(MacroAvailableOrderItemTypesStatement, sqlStatementProductType);

            return sqlStatement;
        }

        /// <summary>
        /// Returns true as soon as the query for this temporary order and product yields a row. No
        /// column values are read.
        /// </summary>
        internal bool CheckProductIfAvailable(OrderDraft orderDraft, Product product)
        {
            using (DbDataReader reader = DatabaseContext.Current.Database.ExecuteQuery(CheckProductIfAvailableStatement,
                                                                                           true,
                                                                                           new DbStringParameter("orderInternalId", orderDraft.TemporaryOrderInternalId),
                                                                                           new DbIntParameter("productId", product.ProductInternalId)))
            {
                return reader.Any();
            }
        }

        /// <summary>
        /// An existence check keyed only by the inventory's TemporaryInternalId. It does not use
        /// any order id.
        /// </summary>
        internal bool ExistOrderCustomerProductInventory(CustomerOrderProductInventory customerOrderProductInventory)
        {
            using (DbDataReader reader = DatabaseContext.Current.Database.ExecuteQuery(CheckOrderCustomerProductInventoryStatement,
                                                                                       true,
                                                                                       new DbStringParameter("customerOrderProductInventoryInternalId", customerOrderProductInventory.TemporaryInternalId)))
            {
                return reader.Any();
            }
        }

        /// <summary>
        /// Runs four deletes in a fixed order, all scoped to the draft's temporary order id: order
        /// items, combo members, removed manual discounts, and then manual discounts. Each delete
        /// is a separate call, so an exception in one stops the ones after it.
        /// </summary>
        internal void DeleteOrderItemNotExistAvailableProducts(OrderDraft orderDraft)
        {
            DatabaseContext.Current.Database.ExecuteNonQuery(DeleteOrderItemNotExistAvailableProductsStatement,
                                                             true,
                                                             new DbStringParameter("orderInternalId", orderDraft.TemporaryOrderInternalId));

            DatabaseContext.Current.Database.ExecuteNonQuery(DeleteOrderItemComboMembersWhereNotExistAvailableProductsStatement,
                                                             true,
                                                             new DbStringParameter("orderInternalId", orderDraft.TemporaryOrderInternalId));

            DatabaseContext.Current.Database.ExecuteNonQuery(DeleteTemporaryOrderRemovedManualDiscountNotExistAvailableProductsStatement,
                                                             true,
                                                             new DbStringParameter("orderInternalId", orderDraft.TemporaryOrderInternalId));

            DatabaseContext.Current.Database.ExecuteNonQuery(DeleteTemporaryOrderManualDiscountNotExistAvailableProductsStatement,
                                                             true,
                                                             new DbStringParameter("orderInternalId", orderDraft.TemporaryOrderInternalId));
        }

        /// <summary>
        /// Compares the draft's current temporary order (bound as originalOrderInternalId) with
        /// another temporary copy, tmpOrderInternalId. Returns true when
        /// RemoveOrderedProductsStatement yields any row.
        /// </summary>
        internal bool AreSomeOrderedProductsRemovedBasedOnChangedOrderHeader(OrderDraft orderDraft, string tmpOrderInternalId)
        {
            using (DbDataReader reader = DatabaseContext.Current.Database.ExecuteQuery(RemoveOrderedProductsStatement,
                                                                                       true,
                                                                                       new DbStringParameter("originalOrderInternalId", orderDraft.TemporaryOrderInternalId),
                                                                                       new DbStringParameter("tmpOrderInternalId", tmpOrderInternalId)))
            {
                return reader.Any();
            }
        }

        /// <summary>
        /// Returns true when the available products differ between the draft's temporary order and
        /// tmpOrderInternalId, in either direction. The "new products" query runs first, and the
        /// "removed products" query runs only when the first finds nothing.
        /// </summary>
        internal bool AreSomeProductsChangedBasedOnChangedOrderHeader(OrderDraft orderDraft, string tmpOrderInternalId)
        {
            bool retVal;

            using (DbDataReader reader = DatabaseContext.Current.Database.ExecuteQuery(NewAvailableProductsStatement,
                                                                                       true,
                                                                                       new DbStringParameter("originalOrderInternalId", orderDraft.TemporaryOrderInternalId),
                                                                                       new DbStringParameter("tmpOrderInternalId", tmpOrderInternalId)))
            {
                retVal = reader.Any();
            }

            // Short-circuit: when the first query has already found a row, the second query is
            // never run.
            if (!retVal)
            {
                using (DbDataReader reader2 = DatabaseContext.Current.Database.ExecuteQuery(RemoveAvailableProductsStatement,
                                                                                         true,
                                                                                         new DbStringParameter("originalOrderInternalId", orderDraft.TemporaryOrderInternalId),
                                                                                         new DbStringParameter("tmpOrderInternalId", tmpOrderInternalId)))
                {
                    retVal = reader2.Any();
                }
            }

            return retVal;
        }


        /// <summary>
        /// Removes every available-product row of the given temporary order.
        /// InitialSetOfProductsCustom calls it before it inserts a new set.
        /// </summary>
        internal void DeleteAvailableProducts(string temporaryOrderInternalId)
        {
            DatabaseContext.Current.Database.ExecuteNonQuery(DeleteAvailableProductsStatement,
                                                             false,
                                                             new DbStringParameter("orderInternalId", temporaryOrderInternalId));
        }

        /// <summary>
        /// Moves the available-product rows from oldOrderInternalId to newOrderInternalId. Both ids
        /// are bound by name, so their order in the call does not matter.
        /// </summary>
        internal void UpdateOrderInternalIdForTemporaryAvailableProducts(string oldOrderInternalId, string newOrderInternalId)
        {
            DatabaseContext.Current.Database.ExecuteNonQuery(UpdateOrderIdTemporaryAvailableProductsStatement,
                                                             false,
                                                             new DbStringParameter("newOrderInternalId", newOrderInternalId),
                                                             new DbStringParameter("oldOrderInternalId", oldOrderInternalId));
        }

        /// <summary>
        /// Adds a delivery schedule row. The order id, item id and delivery date together identify
        /// the row that the update and delete methods below match on.
        /// </summary>
        internal void InsertNewOrderItemDeliverySchedule(string temporaryOrderInternalId, int orderItemInternalId, DateTime deliveryDate, decimal quantity)
        {
            DatabaseContext.Current.Database.ExecuteNonQuery(InsertNewOrderItemDeliveryScheduleStatement,
                                                             false,
                                                             new DbStringParameter("orderInternalId", temporaryOrderInternalId),
                                                             new DbIntParameter("orderItemId", orderItemInternalId),
                                                             new DbDateParameter("deliveryDate", deliveryDate),
                                                             new DbDecimalParameter("quantity", quantity));
        }

        /// <summary>
        /// Sets a new quantity on the schedule row matched by order, item and delivery date. A date
        /// with no row is left for the statement to handle; this method does not insert one.
        /// </summary>
        internal void UpdateOrderItemDeliveryScheduleQuantity(string temporaryOrderInternalId, int orderItemInternalId, DateTime deliveryDate, decimal quantity)
        {
            DatabaseContext.Current.Database.ExecuteNonQuery(UpdateOrderItemDeliveryScheduleQuantityStatement,
                                                             false,
                                                             new DbStringParameter("orderInternalId", temporaryOrderInternalId),
                                                             new DbIntParameter("orderItemId", orderItemInternalId),
                                                             new DbDateParameter("deliveryDate", deliveryDate),
                                                             new DbDecimalParameter("quantity", quantity));
        }

        /// <summary>
        /// Deletes the schedule entry for one delivery date of one order item.
        /// </summary>
        internal void DeleteOrderItemDeliverySchedule(string temporaryOrderInternalId, int orderItemInternalId, DateTime deliveryDate)
        {
            DatabaseContext.Current.Database.ExecuteNonQuery(DeleteOrderItemDeliveryScheduleStatement,
                                                             false,
                                                             new DbStringParameter("orderInternalId", temporaryOrderInternalId),
                                                             new DbIntParameter("orderItemId", orderItemInternalId),
                                                             new DbDateParameter("deliveryDate", deliveryDate));
        }

        /// <summary>
        /// Stores the codelist item's internal id as the item's type. type is dereferenced, so it
        /// must not be null.
        /// </summary>
        internal void UpdateOrderItemStandardType(string temporaryOrderInternalId,
                                                 int orderItemInternalId,
                                                 CodelistItem type)
        {
            DatabaseContext.Current.Database.ExecuteNonQuery(UpdateOrderItemTypeStatement,
                                                             true,
                                                             new DbIntParameter("typeId", type.CodelistItemInternalId),
                                                             new DbStringParameter("orderInternalId", temporaryOrderInternalId),
                                                             new DbIntParameter("orderItemInternalId", orderItemInternalId));
        }

        private void UpdateBasePrice(string temporaryOrderInternalId,
                                    int orderItemInternalId,
                                    int? customerInternalId,
                                    int? wholesalerInternalId,
                                    int? salesTeamInternalId,
                                    DateTime? deliveryDate)
        {
            DatabaseContext.Current.Database.ExecuteNonQuery(
                UpdateBasePriceOrderItemsStatement.Replace("@deliveryDate", PriceListRowWithDateStatement) + OnlyOrderItemStatement,
                true,
                new DbIntParameter("wholesalerInternalId", wholesalerInternalId),
                new DbIntParameter("customerInternalId", customerInternalId),
                new DbBoolParamter("deliveryDateMode", Configuration.PricingDateMode.Equals(PricingDateMode.DeliveryDate)),
                new DbBoolParamter("quickOrder", !Configuration.OrderScreenMode.Equals(OrderScreenMode.Classic)),
                new DbDateParameter("currentDate", CurrentDateTime.Instance.Get()),
                new DbIntParameter("salesTeamId", salesTeamInternalId),
                new DbStringParameter("orderInternalId", temporaryOrderInternalId),
                new DbIntParameter("orderItemInternalId", orderItemInternalId));
        }

        /// <summary>
        /// Prices the combo members of one order item, and then rolls their prices up into the
        /// parent item. The members must be priced first so that the sum uses their new prices.
        /// </summary>
        private void UpdateComboProductBasePrice(string temporaryOrderInternalId,
                                                 int orderItemInternalId,
                                                 int? customerInternalId,
                                                 int? wholesalerInternalId,
                                                 int? salesTeamInternalId,
                                                 DateTime? deliveryDate)
        {
            DatabaseContext.Current.Database.ExecuteNonQuery(
                UpdateBasePriceOrderItemsComboMembersStatement.Replace("@deliveryDate", PriceListRowWithDateStatement) + OnlyOrderItemComboMembersStatement,
                true,
                new DbIntParameter("wholesalerInternalId", wholesalerInternalId),
                new DbIntParameter("customerInternalId", customerInternalId),
                new DbBoolParamter("deliveryDateMode", Configuration.PricingDateMode.Equals(PricingDateMode.DeliveryDate)),
                new DbBoolParamter("quickOrder", !Configuration.OrderScreenMode.Equals(OrderScreenMode.Classic)),
                new DbDateParameter("currentDate", CurrentDateTime.Instance.Get()),
                new DbIntParameter("salesTeamId", salesTeamInternalId),
                new DbStringParameter("orderInternalId", temporaryOrderInternalId),
                new DbIntParameter("orderItemInternalId", orderItemInternalId));

            // Sets the parent's PriceOfEach to the sum of PriceOfEach * EachesPerUoM *
            // UnitsInCombo over its members, or to 0 when it has none. Example: members priced
            // 1.50*6*1 and 2.00*1*2 give 9 + 4 = 13. Only items whose product has PRD_ComboProduct
            // set are updated.
            DatabaseContext.Current.Database.ExecuteNonQuery(@"
         update TemporaryOrderItem
            set PriceOfEach = coalesce((select sum(TemporaryOrderItemComboMember.PriceOfEach * TemporaryOrderItemComboMember.EachesPerUoM * TemporaryOrderItemComboMember.UnitsInCombo)
                                          from TemporaryOrderItemComboMember
                                         where TemporaryOrderItemComboMember.OrderInternalId = TemporaryOrderItem.OrderInternalId
                                           and TemporaryOrderItemComboMember.OrderItemInternalId = TemporaryOrderItem.OrderItemInternalId), 0)
          where TemporaryOrderItem.OrderInternalId = @orderInternalId
            and exists(select 1
                         from Product
                        where Product.PRD_ID = TemporaryOrderItem.ProductInternalId
                          and Product.PRD_ComboProduct == 1)
         and TemporaryOrderItem.OrderItemInternalId = @orderItemInternalId",
                               true,
                               new DbStringParameter("orderInternalId", temporaryOrderInternalId),
                               new DbIntParameter("orderItemInternalId", orderItemInternalId));
        }

        /// <summary>
        /// Reprices the whole temporary order in three steps: combo member rows, then combo parents
        /// rolled up from those members, then all order items through AllOrderItemsStatement.
        /// Unlike the single-item method, the roll-up here only touches items with a quantity
        /// greater than 0.
        /// </summary>
        private void UpdateOrderBasePrice(string temporaryOrderInternalId,
                                         int? customerInternalId,
                                         int? wholesalerInternalId,
                                         int? salesTeamInternalId)
        {
            DatabaseContext.Current.Database.ExecuteNonQuery(
                UpdateBasePriceOrderItemsComboMembersStatement.Replace("@deliveryDate", PriceListRowWithDateStatement) + AllOrderItemsComboMembersStatement,
                true,
                new DbIntParameter("wholesalerInternalId", wholesalerInternalId),
                new DbIntParameter("customerInternalId", customerInternalId),
                new DbBoolParamter("deliveryDateMode", Configuration.PricingDateMode.Equals(PricingDateMode.DeliveryDate)),
                new DbBoolParamter("quickOrder", !Configuration.OrderScreenMode.Equals(OrderScreenMode.Classic)),
                new DbDateParameter("currentDate", CurrentDateTime.Instance.Get()),
                new DbIntParameter("salesTeamId", salesTeamInternalId),
                new DbStringParameter("orderInternalId", temporaryOrderInternalId));

            // The same member sum as the single-item roll-up, with items of quantity 0 or less
            // left at their current PriceOfEach.
            DatabaseContext.Current.Database.ExecuteNonQuery(@"
         update TemporaryOrderItem
            set PriceOfEach = coalesce((select sum(TemporaryOrderItemComboMember.PriceOfEach * TemporaryOrderItemComboMember.EachesPerUoM * TemporaryOrderItemComboMember.UnitsInCombo)
                                          from TemporaryOrderItemComboMember
                                         where TemporaryOrderItemComboMember.OrderInternalId = TemporaryOrderItem.OrderInternalId
                                           and TemporaryOrderItemComboMember.OrderItemInternalId = TemporaryOrderItem.OrderItemInternalId), 0)
          where TemporaryOrderItem.OrderInternalId = @orderInternalId
            and exists(select 1
                         from Product
                        where Product.PRD_ID = TemporaryOrderItem.ProductInternalId
                          and Product.PRD_ComboProduct == 1)
         and TemporaryOrderItem.Quantity > 0",
                               true,
                               new DbStringParameter("orderInternalId", temporaryOrderInternalId));

            // Runs last, after the combo parents have been rolled up.
            DatabaseContext.Current.Database.ExecuteNonQuery(
                UpdateBasePriceOrderItemsStatement.Replace("@deliveryDate", PriceListRowWithDateStatement) + AllOrderItemsStatement,
                true,
                new DbIntParameter("wholesalerInternalId", wholesalerInternalId),
                new DbIntParameter("customerInternalId", customerInternalId),
                new DbBoolParamter("deliveryDateMode", Configuration.PricingDateMode.Equals(PricingDateMode.DeliveryDate)),
                new DbBoolParamter("quickOrder", !Configuration.OrderScreenMode.Equals(OrderScreenMode.Classic)),
                new DbDateParameter("currentDate", CurrentDateTime.Instance.Get()),
                new DbIntParameter("salesTeamId", salesTeamInternalId),
                new DbStringParameter("orderInternalId", temporaryOrderInternalId));
        }

        /// <summary>
        /// Concatenates the chosen exclusion clauses in a fixed order: trade assets, then service,
        /// then virtual. With all three flags set, the macro becomes all three clauses joined end
        /// to end.
        /// </summary>
        private string GetSqlExcludingProducts(string sqlStatement, OrderDraft.InitialSetOfProductsParameters initialSetOfProductsParameters)
        {
            string replacement = string.Empty;

            if (initialSetOfProductsParameters.ExcludingTradeAssets)
            {
                replacement += ExcludingTradeAssetsStatement;
            }
            if (initialSetOfProductsParameters.ExcludingService)
            {
                replacement += ExcludingServiceStatement;
            }
            if (initialSetOfProductsParameters.ExcludingVirtual)
            {
                replacement += ExcludingVirtualStatement;
            }

            sqlStatement = sqlStatement.Replace(ExcludingProductMacro, replacement);

            return sqlStatement;
        }

        /// <summary>
        /// Writes one combo member row for each member product of a combo order item. Items whose
        /// product is not a combo are skipped.
        /// </summary>
        private void InsertTemporaryComboMembers(EditableOrderItem orderItem, OrderDraft order)
        {
            if (orderItem.Product.IsComboProduct)
            {
                ComboProductMemberCollection comboMembers = orderItem.Product.GetComboProductMembers();
                // The members are loaded before their keys are read.
                comboMembers.LoadItems();
                List<int> products = comboMembers.GetPrimaryKeys().ToList();

                // Member ids start at 1 and follow the order returned by GetPrimaryKeys, so
                // re-inserting the same members gives the same numbering.
                int comboProductMemberId = 1;

                // Stays null for any item type other than OrderStandardItemType, so the
                // orderRowType parameter is bound as null.
                CodelistItem type = null;
                if (orderItem.Type is OrderStandardItemType)
                {
                    type = ((OrderStandardItemType)orderItem.Type).Value;
                }

                foreach (int productInternalId in products)
                {
                    // Every member gets the same quantity, the item quantity times the unit's Qty.
                    // For example, 3 units of 12 give 36. The customer, parent product and current
                    // time are also bound for the statement.
                    DatabaseContext.Current.Database.ExecuteNonQuery(InsertNewOrderItemComboMemberStatement,
                                                                  true,
                                                                  new DbStringParameter("orderInternalId", order.TemporaryOrderInternalId),
                                                                  new DbIntParameter("ordrId", orderItem.OrderItemInternalId),
                                                                  new DbIntParameter("comboMemberId", comboProductMemberId),
                                                                  new DbIntParameter("memberPrdId", productInternalId),
                                                                  new DbDecimalParameter("quantity", orderItem.Quantity * orderItem.Unit.Qty),
                                                                  new DbDateTimeParameter("currentDateTime", CurrentDateTime.Instance.Get()),
                                                                  new DbIntParameter("customerId", order.Customer.CustomerInternalId),
                                                                  new DbIntParameter("prdId", orderItem.Product.ProductInternalId),
                                                                  new DbStringParameter("orderIntType", "Order"),
                                                                  new DbIntParameter("orderRowType", type?.CodelistItemInternalId)
                                                                 );
                    // Advances the member id for the next member product.
                    comboProductMemberId++;
                }
            }
        }

        /// <summary>
        /// Binds the order's temporary id and the limit, and returns true when
        /// CountOfTemporaryOrderItemsExceedingMaxAllowedValueStatement yields at least one row. The
        /// row's values are not read.
        /// </summary>
        internal bool DoAnyOrderItemsExceedMaxAllowedValue(Order order, decimal maxAllowedValue)
        {
            using (DbDataReader reader = DatabaseContext.Current.Database.ExecuteQuery(CountOfTemporaryOrderItemsExceedingMaxAllowedValueStatement,
                                                                                       true,
                                                                                       new DbStringParameter("orderInternalId", order.TemporaryOrderInternalId),
                                                                                       new DbDecimalParameter("maxAllowedValue", maxAllowedValue)))
            {

                return reader.Any();
            }
        }
    }
}
