/*
 * Builds and maintains the temporary working copy of an order in the database through a fixed
 * series of parameterised statements. InitTemporaryTable is the entry point: it clears every
 * temporary table for the order id, seeds the order row, then branches on editDraft. For a draft
 * it seeds one-time customers, order items, commitments and delivery schedules. Otherwise it
 * copies standard and combo items and delivery schedules. Both paths end with InitDiscounts, which
 * writes each valid manual discount as a signed value. The remaining methods update initialization
 * fields, last-used discounts and per-item product inventory rows on that same copy.
 */
namespace Ixritec.BusinessLayer.Documents.Orders.Repository
{
    using System;
    using System.Linq;
    using System.Text;
    using Codelists;
    using Configurations;
    using Customers;
    using Infrastructure;
    using Infrastructure.Database.DbWrappers;
    using SalesTeams;

    internal partial class OrderTemporaryRepository
    {
        // Orders
        /// <summary>
        /// Uppdaterar temporära tabellen med information som ska sparas på ordern.
        /// Om ordern redan existerar görs en uppdatering annars en insert.
        /// </summary>
        internal void UpdateOrderCustomerProductInventory(CustomerOrderProductInventory customerOrderProductInventory)
        {
            // The existence check decides which parameter set is needed. The update path binds
            // only the row's own id plus unit name, unit quantity and quantity, so it never
            // touches OrderProduct. The insert path also reads OrderProduct.OrderDraft and its
            // Customer to bind the order, customer and product ids, so those must be non-null when
            // the row is new.
            if (this.ExistOrderCustomerProductInventory(customerOrderProductInventory))
            {
                DbParameter[] parameters =
                {
                    new DbStringParameter(
                        TemporaryOrderParameter.customerOrderProductInventoryInternalId.ToString(), customerOrderProductInventory.TemporaryInternalId),
                    new DbStringParameter(TemporaryOrderParameter.unitName.ToString(), customerOrderProductInventory.UnitName),
                    new DbIntParameter(TemporaryOrderParameter.unitQuantity.ToString(), customerOrderProductInventory.UnitQty),
                    new DbDecimalParameter(TemporaryOrderParameter.quantity.ToString(), customerOrderProductInventory.Quantity)
                };
                // Every parameter name comes from TemporaryOrderParameter.ToString(), so renaming
                // an enum member also renames the SQL parameter that the statement text must
                // contain.
                DatabaseContext.Current.Database.ExecuteNonQuery(UpdateOrderCustomerProductInventoryStatement, true, parameters);
            }
            else
            {
                DbParameter[] parameters =
                {
                    new DbStringParameter(
                        TemporaryOrderParameter.customerOrderProductInventoryInternalId.ToString(), customerOrderProductInventory.TemporaryInternalId),
                    new DbStringParameter(TemporaryOrderParameter.orderInternalId.ToString(), customerOrderProductInventory.OrderProduct.OrderDraft.TemporaryOrderInternalId),
                    new DbIntParameter(TemporaryOrderParameter.customerInternalId.ToString(), customerOrderProductInventory.OrderProduct.OrderDraft.Customer.CustomerInternalId),
                    new DbIntParameter(TemporaryOrderParameter.productInternalId.ToString(), customerOrderProductInventory.OrderProduct.ProductInternalId),
                    new DbStringParameter(TemporaryOrderParameter.unitName.ToString(), customerOrderProductInventory.UnitName),
                    new DbIntParameter(TemporaryOrderParameter.unitQuantity.ToString(), customerOrderProductInventory.UnitQty),
                    new DbDecimalParameter(TemporaryOrderParameter.quantity.ToString(), customerOrderProductInventory.Quantity)
                };
                // Unlike the update, the insert also binds orderInternalId, customerInternalId and
                // productInternalId, so a new row is linked to its order, customer and product.
                DatabaseContext.Current.Database.ExecuteNonQuery(InsertOrderCustomerProductInventoryStatement, true, parameters);
            }
        }

        /// <summary>
        /// Raderar ett butiksinventery från temporära tabellen.
        /// </summary>
        internal void DeleteOrderCustomerProductInventory(CustomerOrderProductInventory customerOrderProductInventory)
        {
            // The row is identified only by its temporary internal id, the same key the update and
            // insert paths bind.
            DbParameter[] parameters =
            {
                new DbStringParameter(
                    TemporaryOrderParameter.customerOrderProductInventoryInternalId.ToString(), customerOrderProductInventory.TemporaryInternalId)
            };
            DatabaseContext.Current.Database.ExecuteNonQuery(DeleteOrderCustomerProductInventoryStatement, true, parameters);
        }

        /// <summary>
        /// Rebuilds the temporary copy from scratch. The delete block always runs first, so calling
        /// this twice for the same order leaves no leftover rows from the earlier call. The final
        /// InitDiscounts call runs on both branches.
        /// </summary>
        internal void InitTemporaryTable(Order order, bool editDraft)
        {
            OrderStatusToDbValueConverter statusConverter = new OrderStatusToDbValueConverter();
            // A null OrderInternalId becomes 0, so every statement below is then bound with order
            // id 0.
            int orderInternalId = order.OrderInternalId.GetValueOrDefault();
            {
                // One single-parameter array is shared by all ten delete statements, since each is
                // keyed only by the order id.
                DbParameter[] parameters =
                {
                    new DbIntParameter(TemporaryOrderParameter.orderInternalId.ToString(), orderInternalId)
                };
                DatabaseContext.Current.Database.ExecuteNonQuery(DeleteTemporaryOrderItemStatement, true, parameters);
                DatabaseContext.Current.Database.ExecuteNonQuery(DeleteTemporaryOrderItemComboMembersStatement, true, parameters);
                DatabaseContext.Current.Database.ExecuteNonQuery(DeleteTemporaryOrderStatement, true, parameters);
                DatabaseContext.Current.Database.ExecuteNonQuery(DeleteTemporaryOrderRemovedManualDiscountStatement, true, parameters);
                DatabaseContext.Current.Database.ExecuteNonQuery(DeleteTemporaryOrderManualDiscountStatement, true, parameters);
                DatabaseContext.Current.Database.ExecuteNonQuery(DeleteOneTimeCustomerStatement, true, parameters);
                DatabaseContext.Current.Database.ExecuteNonQuery(DeleteTemporaryOrderCommitmentStatement, true, parameters);
                DatabaseContext.Current.Database.ExecuteNonQuery(DeleteTemporaryOrderMailNotificationRecipientStatement, true, parameters);
                DatabaseContext.Current.Database.ExecuteNonQuery(DeleteTemporaryOrderItemDeliveryScheduleStatement, true, parameters);
                DatabaseContext.Current.Database.ExecuteNonQuery(DeleteTemporaryOrderProductInventoryStatement, true, parameters);
            }
            {
                // The order row is seeded with the database form of OrderStatus.Created, produced
                // by OrderStatusToDbValueConverter.
                DbParameter[] parameters =
                {
                    new DbIntParameter(TemporaryOrderParameter.orderInternalId.ToString(), orderInternalId),
                    new DbStringParameter(TemporaryOrderParameter.statusCreated.ToString(), statusConverter.Convert(OrderStatus.Created))
                };
                DatabaseContext.Current.Database.ExecuteNonQuery(InitOrderStatement, true, parameters);
            }

            if (editDraft == true)
            {
                // This is null when the order is not an OrderDraft. UpdateInitializationFields
                // then does nothing, and the one-time customer block and draft rows are skipped.
                OrderDraft orderDraft = order as OrderDraft;

                // This is called before the one-time customer rows and draft items are written, so
                // the temporary order row already carries customer, type, delivery date and party
                // ids when those statements run.
                this.UpdateInitializationFields(orderDraft);
                if (orderDraft != null)
                {
                    // BillTo, ShipTo and Payer are tested independently, so one draft can produce
                    // zero to three of these rows. Each row passes the enum member's name and its
                    // integer value as two separate parameters.
                    if (orderDraft.BillTo is OneTimeCustomer)
                    {
                        DbParameter[] parameters =
                        {
                            new DbIntParameter(TemporaryOrderParameter.orderInternalId.ToString(), orderInternalId),
                            new DbStringParameter(TemporaryOrderParameter.oneTimeCustomerTypeName.ToString(), OrderCustomerInfoType.BillTo.ToString()),
                            new DbIntParameter(TemporaryOrderParameter.oneTimeCustomerTypeId.ToString(), (int)OrderCustomerInfoType.BillTo)
                        };
                        DatabaseContext.Current.Database.ExecuteNonQuery(InitOneTimeCustomerInfoStatement, true, parameters);
                    }

                    if (orderDraft.ShipTo is OneTimeCustomer)
                    {
                        DbParameter[] parameters =
                        {
                            new DbIntParameter(TemporaryOrderParameter.orderInternalId.ToString(), orderInternalId),
                            new DbStringParameter(TemporaryOrderParameter.oneTimeCustomerTypeName.ToString(), OrderCustomerInfoType.ShipTo.ToString()),
                            new DbIntParameter(TemporaryOrderParameter.oneTimeCustomerTypeId.ToString(), (int)OrderCustomerInfoType.ShipTo)
                        };
                        DatabaseContext.Current.Database.ExecuteNonQuery(InitOneTimeCustomerInfoStatement, true, parameters);
                    }

                    if (orderDraft.Payer is OneTimeCustomer)
                    {
                        DbParameter[] parameters =
                        {
                            new DbIntParameter(TemporaryOrderParameter.orderInternalId.ToString(), orderInternalId),
                            new DbStringParameter(TemporaryOrderParameter.oneTimeCustomerTypeName.ToString(), OrderCustomerInfoType.Payer.ToString()),
                            new DbIntParameter(TemporaryOrderParameter.oneTimeCustomerTypeId.ToString(), (int)OrderCustomerInfoType.Payer)
                        };
                        DatabaseContext.Current.Database.ExecuteNonQuery(InitOneTimeCustomerInfoStatement, true, parameters);
                    }

                    // SoldTo is chosen by a non-null OneTimeCustomer property rather than a type
                    // test on a party, unlike the three blocks above.
                    if (orderDraft.OneTimeCustomer != null)
                    {
                        DbParameter[] parameters =
                        {
                            new DbIntParameter(TemporaryOrderParameter.orderInternalId.ToString(), orderInternalId),
                            new DbStringParameter(TemporaryOrderParameter.oneTimeCustomerTypeName.ToString(), OrderCustomerInfoType.SoldTo.ToString()),
                            new DbIntParameter(TemporaryOrderParameter.oneTimeCustomerTypeId.ToString(), (int)OrderCustomerInfoType.SoldTo)
                        };
                        DatabaseContext.Current.Database.ExecuteNonQuery(InitOneTimeCustomerInfoStatement, true, parameters);
                    }

                    // InitAvailableProducts runs before InitEditDraftOrderItems, which receives
                    // the order's TemporaryOrderInternalId as its originalOrderInternalId
                    // argument.
                    orderDraft.InitAvailableProducts();

                    this.InitEditDraftOrderItems(orderDraft, order.TemporaryOrderInternalId);
                }

                {
                    // These two inserts sit outside the orderDraft null check, so they run for any
                    // order whenever editDraft is true.
                    DbParameter[] parameters =
                    {
                        new DbIntParameter(TemporaryOrderParameter.orderInternalId.ToString(), orderInternalId)
                    };
                    DatabaseContext.Current.Database.ExecuteNonQuery(InsertTemporaryOrderCommitmentStatement, true, parameters);
                    DatabaseContext.Current.Database.ExecuteNonQuery(InsertTemporaryOrderMailNotificationRecipientsStatement, true, parameters);
                }

                // Leveransdatum
                if (order.DeliveryScheduleTypeOfPermit() == DeliveryScheduleType.AnyDate
                    || order.DeliveryScheduleTypeOfPermit() == DeliveryScheduleType.BasedOnCustomersDeliveryDays)
                {
                    DbParameter[] parameters =
                    {
                        new DbIntParameter(TemporaryOrderParameter.orderInternalId.ToString(), orderInternalId),
                    };

                    DatabaseContext.Current.Database.ExecuteNonQuery(InitOrderItemDeliveryScheduleStatement, true, parameters);
                }

                // TemporaryOrderProductInventory
                {
                    DbParameter[] parameters =
                    {
                        new DbIntParameter(TemporaryOrderParameter.orderInternalId.ToString(), orderInternalId)
                    };
                    // The product inventory table is reseeded for every edited order, after the
                    // delete in the first block cleared it.
                    DatabaseContext.Current.Database.ExecuteNonQuery(InitOrderProductInventoryStatement, true, parameters);
                }
            }
            else
            {
                // Outside edit mode the items are copied with the Standard item type and the
                // Rejected and Ordered quantity statuses passed as integers.
                DbParameter[] parameters =
                {
                    new DbIntParameter(TemporaryOrderParameter.orderInternalId.ToString(), orderInternalId),
                    new DbIntParameter(TemporaryOrderParameter.normalItemIntType.ToString(), (int)OrderItemTypeType.Standard),
                    new DbIntParameter(TemporaryOrderParameter.RejectedQty.ToString(),(int)OrderItemQtyStatus.Rejected),
                    new DbIntParameter(TemporaryOrderParameter.OrderedQty.ToString(),(int)OrderItemQtyStatus.Ordered)
                };
                DatabaseContext.Current.Database.ExecuteNonQuery(InitOrderItemStatement, true, parameters);

                parameters = new DbParameter[]
                {
                    new DbIntParameter(TemporaryOrderParameter.orderInternalId.ToString(), orderInternalId)
                };
                // Combo member items are initialised after the standard items, each with a fresh
                // array holding only the order id.
                DatabaseContext.Current.Database.ExecuteNonQuery(InitComboMemberOrderItemStatement, true, parameters);

                // Leveransdatum
                parameters = new DbParameter[]
                {
                    new DbIntParameter(TemporaryOrderParameter.orderInternalId.ToString(), orderInternalId)  
                };
                   
                // Here the delivery schedule statement runs unconditionally, with no check on the
                // delivery schedule permit.
                DatabaseContext.Current.Database.ExecuteNonQuery(InitOrderItemDeliveryScheduleStatement, true, parameters);
            }

            // Passing false includes header discounts as well as item discounts.
            this.InitDiscounts(order, false);
        }

        /// <summary>
        /// Turns the statement template into final SQL by text substitution, runs it with the
        /// draft's parameters, then adds combo members and base prices for the loaded items.
        /// </summary>
        internal void InitEditDraftOrderItems(OrderDraft orderDraft, string originalOrderInternalId)
        {
            // OrderItemType(1) = Standard
            OrderScreenMode orderScreenMode = Configuration.OrderScreenMode;
            // The campaign macro becomes an extra exists clause on CodelistAssignment when
            // specific campaign types are configured, and an empty string otherwise. The
            // standard-item macro is filled only in QuickEntry mode. Because this is text
            // replacement, the clause's @orderTypeClId, @orderTypeClKey and @campaignTypeClId must
            // be among the parameters bound below.
            string statement = InitEditDraftOrderItemStatement.Replace(
                "%MACRO_SPECIFICCAMPTYPE%",
                orderDraft.OrderConfigurationRepository.Value.GetIsSpecificAvailableCampaignTypes()
                    ? "\r\n         and (exists (select 1 \r\n                        from CodelistAssignment\r\n                       where CodelistAssignment.CA_MasterCL_ID = @orderTypeClId\r\n                         and CodelistAssignment.CA_MasterCL_Key = @orderTypeClKey\r\n                         and CodelistAssignment.CA_SlaveCL_ID = @campaignTypeClId\r\n                         and CodelistAssignment.CA_SlaveCL_Key = MarkAct.MA_Type))"
                    : string.Empty).Replace(OnlyStandardItemMacro, orderScreenMode == OrderScreenMode.QuickEntry ? OnlyStandardItemConditionStatement : string.Empty);

            // The allowed item types filter is applied to the already substituted text, with
            // Product.PRD_ID as the column it is built on.
            statement = this.GetSqlStatemntAllowedItemTypes(orderDraft, statement, "Product.PRD_ID");

            // ExecuteCustomSqlStatement is called with both middle arguments null. The current
            // time is bound twice, as currentDateTime and dateForOnlyOrderCampaign, and
            // orderTypeClKey is null when the draft has no type.
            orderDraft.OrderConfigurationRepository.Value.ExecuteCustomSqlStatement(statement, null, null, new DbParameter[]
            {
                new DbDateParameter("currentDateTime", CurrentDateTime.Instance.Get()),
                new DbIntParameter("orderTypeClId", (int)CodelistItemId.OrderType),
                new DbIntParameter("orderTypeClKey", orderDraft.Type == null ? null : (int?)orderDraft.Type.CodelistItemInternalId),
                new DbIntParameter("campaignTypeClId", (int)CodelistItemId.CampaignType),
                new DbIntParameter("codelistOrderItemType", (int)CodelistItemId.OrderRowType),
                new DbIntParameter("normalItemIntType", (int)OrderItemTypeType.Standard),
                new DbDateParameter("dateForOnlyOrderCampaign", CurrentDateTime.Instance.Get()),
                new DbStringParameter("originalOrderInternalId", originalOrderInternalId),
                new DbStringParameter("orderIntType", "Order"),
                new DbIntParameter("RejectedQty", (int)OrderItemQtyStatus.Rejected),
                new DbIntParameter("OrderedQty", (int)OrderItemQtyStatus.Ordered)
            });

            // The collection is built only after the custom statement has run. The filter builder
            // is set to combo products before LoadItems, and each loaded item then gets its combo
            // members inserted.
            EditableOrderItemCollection orderItems = new EditableOrderItemCollection(orderDraft);
            OrderItemCollectionFilterBuilder builder = new OrderItemCollectionFilterBuilder();

            builder.FilterComboProducts();
            orderItems.LoadItems(builder);
            
            foreach (EditableOrderItem orderItem in orderItems)
            {
                this.InsertTemporaryComboMembers(orderItem, orderDraft);
            }

            // Base prices are set last, after all item and combo member rows have been written.
            this.SetBasePriceOrder(orderDraft);
        }

        /// <summary>
        /// Reads one record per discount description for the order, loads the applied discounts for
        /// it, and inserts one row per manual discount that CheckIfExistsAndValid accepts.
        /// </summary>
        internal void InitDiscounts(Order order, bool onlyOrderItems = false)
        {
            // The query is keyed by the string TemporaryOrderInternalId, not by the integer
            // OrderInternalId used in InitTemporaryTable.
            using (DbDataReader reader = DatabaseContext.Current.Database.ExecuteQuery(
                GetDisDescsForOrder,
                false,
                new DbStringParameter("orderInternalId", order.TemporaryOrderInternalId)))
            {
                foreach (DbDataReaderData record in reader)
                {
                    // A null ProductInternalId or OrderItemInternalId becomes 0 in the
                    // constructor. The insert below still binds the raw nullable item id.
                    AppliedDiscountCollection appliedDiscounts = new AppliedDiscountCollection(
                        record.GetStringValue("DiscountDesc"),
                        order,
                        record.GetIntValue("ProductInternalId").GetValueOrDefault(),
                        record.GetIntValue("OrderItemInternalId").GetValueOrDefault(),
                        false);
                    appliedDiscounts.LoadItems();
                    // With onlyOrderItems true, header discounts (IsHeader true) are skipped.
                    // Otherwise every valid manual discount is written. A false IsManual always
                    // excludes a discount.
                    foreach (AppliedDiscount appliedDiscount in onlyOrderItems ? (from x in appliedDiscounts
                                                                                  where x.CheckIfExistsAndValid() && x.IsManual == true && x.IsHeader == false
                                                                                  select x) : (from x in appliedDiscounts
                                                                                               where x.CheckIfExistsAndValid() && x.IsManual == true
                                                                                               select x))
                    {
                        decimal value;
                        // The sign rule is that percentage and value discounts are stored negated
                        // and a special price keeps its sign. For example, 10 percent is stored as
                        // -10, a value discount of 5 as -5, and a special price of 99.50 as 99.50.
                        if (appliedDiscount.Type == DiscountType.PercentageDiscount)
                        {
                            value = ((AppliedPercentageDiscount)appliedDiscount).PercentageDiscount;
                            value = -value;
                        }
                        else if (appliedDiscount.Type == DiscountType.SpecialPrice)
                        {
                            value = ((AppliedSpecialPrice)appliedDiscount).SpecialPrice;
                        }
                        else
                        {
                            // Any type that is neither percentage nor special price is cast to
                            // AppliedValueDiscount, which throws InvalidCastException if the
                            // object is not one.
                            value = ((AppliedValueDiscount)appliedDiscount).ValueDiscount;
                            value = -value;
                        }

                        DatabaseContext.Current.Database.ExecuteNonQuery(
                            InsertNewDiscount,
                            true,
                            new DbStringParameter("orderInternalId", order.TemporaryOrderInternalId),
                            new DbIntParameter("orderItemInternalId", record.GetIntValue("OrderItemInternalId")),
                            new DbIntParameter("discountInternalId", appliedDiscount.AppliedDiscountInternalId),
                            new DbDecimalParameter("value", value));
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing unless customer, sales team, product, order type and item type are all set
        /// and the item type is Standard.
        /// </summary>
        internal void InitDiscountFromLastDiscountToDatabase(OrderDraft orderDraft, EditableOrderItem orderItem)
        {
            if (orderDraft.Customer != null
                && orderDraft.SalesTeam != null
                && orderItem.Product != null
                && orderDraft.Type != null
                && orderItem.Type != null)
            {
                if (orderItem.Type.Type.Equals(OrderItemTypeType.Standard))
                {
                    OrderStandardItemType orderStandardItemType = (OrderStandardItemType)orderItem.Type;
                    // The two @check tokens are replaced in the text with column names before
                    // execution, so they behave as column references rather than bound parameters.
                    // The row type key is null when the standard item type has no Value.
                    DatabaseContext.Current.Database.ExecuteNonQuery(
                        InsertDiscountFromLastDiscountStatementValue
                        .Replace("@checkProdDiscountId", "ProdDiscountLastRowValue.PRDD_ID")
                        .Replace("@checkProdDiscountValue", "ProdDiscountLastRowValue.PDLRV_Value"), 
                        true,
                        new DbStringParameter("orderInternalId", orderDraft.TemporaryOrderInternalId),
                        new DbIntParameter("orderItemInternalId", orderItem.OrderItemInternalId),
                        new DbIntParameter("customerId", orderDraft.Customer.CustomerInternalId),
                        new DbIntParameter("salesTeamId", orderDraft.SalesTeam.SalesTeamInternalId),
                        new DbIntParameter("productId", orderItem.Product.ProductInternalId),
                        new DbIntParameter("OrderTypeClId", (int)CodelistItemId.OrderType),
                        new DbIntParameter("OrderTypeClKey", orderDraft.Type.CodelistItemInternalId),
                        new DbIntParameter("OrderRowTypeClId", (int)CodelistItemId.OrderRowType),
                        new DbIntParameter("OrderRowTypeClKey", orderStandardItemType.Value == null ? null : (int?)orderStandardItemType.Value.CodelistItemInternalId));
                }
            }
        }
        
        /// <summary>
        /// A null draft is ignored. For non-null drafts, ids that cannot be resolved stay null and
        /// are written as null.
        /// </summary>
        internal void UpdateInitializationFields(OrderDraft orderDraft, OrderDraftInitializationDataType? initializationDataType = null)
        {
            if (orderDraft != null)
            {
                int? customerInternalId = null;
                int? wholesalerInternalId = null;
                int? orderTypeCldId = null;
                int? billToId = null;
                int? shipToId = null;
                int? payerId = null;
                DateTime? deliveryDate = null;

                if (orderDraft.Customer != null)
                {
                    customerInternalId = orderDraft.Customer.CustomerInternalId;
                }
                // A null initializationDataType matches neither Rows option, so the default call
                // includes the wholesaler. With RowsOnlyWithDiscounts or RowsOnlyWithoutDiscounts,
                // wholesalerId is written as null.
                if (initializationDataType != OrderDraftInitializationDataType.RowsOnlyWithDiscounts
                     && initializationDataType != OrderDraftInitializationDataType.RowsOnlyWithoutDiscounts)
                {
                    if (orderDraft.Wholesaler != null)
                    {
                        wholesalerInternalId = orderDraft.Wholesaler.CustomerInternalId;
                    }
                }
                // Delivery date - this is needed to check campaign discounts.
                if (initializationDataType != OrderDraftInitializationDataType.RowsOnlyWithDiscounts
                    && initializationDataType != OrderDraftInitializationDataType.RowsOnlyWithoutDiscounts)
                {
                    deliveryDate = orderDraft.DeliveryDate;
                }

                if (orderDraft.Type != null)
                {
                    orderTypeCldId = orderDraft.Type.CodelistItemInternalId;
                }
                if (orderDraft.BillTo != null)
                {
                    // Only parties whose Type is Customer yield an id, via a cast to Customer. A
                    // one-time customer or other party type leaves billToId null. ShipTo and Payer
                    // below follow the same rule.
                    if (orderDraft.BillTo.Type == CustomerInfoType.Customer)
                    {
                        Customer customer = (Customer)orderDraft.BillTo;
                        billToId = customer.CustomerInternalId;
                    }
                }
                if (orderDraft.ShipTo != null)
                {
                    if (orderDraft.ShipTo.Type == CustomerInfoType.Customer)
                    {
                        Customer customer = (Customer)orderDraft.ShipTo;
                        shipToId = customer.CustomerInternalId;
                    }
                }
                if (orderDraft.Payer != null)
                {
                    if (orderDraft.Payer.Type == CustomerInfoType.Customer)
                    {
                        Customer customer = (Customer)orderDraft.Payer;
                        payerId = customer.CustomerInternalId;
                    }
                }

                DbParameter[] parameters =
                {
                    new DbIntParameter(TemporaryOrderParameter.orderType.ToString(), orderTypeCldId),
                    new DbIntParameter(TemporaryOrderParameter.customerId.ToString(), customerInternalId),
                    new DbDateParameter(TemporaryOrderParameter.deliveryDate.ToString(), deliveryDate),
                    new DbIntParameter(TemporaryOrderParameter.billToId.ToString(), billToId),
                    new DbIntParameter(TemporaryOrderParameter.shipToId.ToString(), shipToId),
                    new DbIntParameter(TemporaryOrderParameter.payerId.ToString(), payerId),
                    new DbIntParameter(TemporaryOrderParameter.wholesalerId.ToString(), wholesalerInternalId),
                    new DbStringParameter(TemporaryOrderParameter.orderInternalId.ToString(), orderDraft.TemporaryOrderInternalId)
                };

                // All eight fields are written on every call, so any value left null here is
                // written as null. The row is matched by the draft's TemporaryOrderInternalId.
                DatabaseContext.Current.Database.ExecuteNonQuery(UpdateOrderStatement, false, parameters);
            }
        }
    }
}
