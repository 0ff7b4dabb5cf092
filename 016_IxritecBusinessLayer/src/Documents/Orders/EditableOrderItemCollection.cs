/*
 * Holds the editable rows of an order draft, each keyed by row id and product id, read from the
 * temporary order item table and limited to the draft's temporary id. Adding rows requires an
 * editable, loaded draft and checks that every product is in the draft's available product set. It
 * then inserts the rows through the temporary repository, sets their discounts, reprices them and
 * registers them in the collection. Removing a row zeroes its quantity, deletes the stored row,
 * clears its general info answers, drops it from the collection and resets its validation. A
 * separate query reports whether any normal row of the source order would no longer be accepted by
 * the draft.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Discounts;
using Ixritec.BusinessLayer.Documents.Orders.Repository;
using Ixritec.BusinessLayer.GeneralInfo;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Infrastructure.Database.PrimaryKeys;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.Documents.Orders
{
    // Nakupovalna košarica
    public class EditableOrderItemCollection :
        BusinessObjectCollection<EditableOrderItemPrimaryKey, EditableOrderItem>
    {
        /// <summary>
        /// Static and lazy, so all instances share one codelist of row types, read on the first
        /// access to AvailableOrderItemTypes.
        /// </summary>
        private static readonly Lazy<CodelistItemCollection> _availableOrderItemTypes = new Lazy<CodelistItemCollection>(() => 
            new CodelistItemCollection(CodelistItemId.OrderRowType));

        private const string DataSourceStatement = @"
         TemporaryOrderItem
            left outer join Product 
              on Product.PRD_ID = TemporaryOrderItem.ProductInternalId
            left outer join ProductST
              on ProductST.PRD_ID = TemporaryOrderItem.ProductInternalId
             and ProductST.ST_ID = @stId
            left outer join Order_tab as TemplateOrder 
              on TemplateOrder.ORD_TID = @templateId";

        /// <summary>
        /// Limits the rows to those of this draft, matched on the orderInternalId string parameter
        /// built from TemporaryOrderInternalId.
        /// </summary>
        private const string OnlyOrderRowStatement = @" AND
         TemporaryOrderItem.OrderInternalId = @orderInternalId";

        private const string UnavailableProductsFromDraftOrderStatement = @"
         select OrderRow.PRD_ID 
           from OrderRow
               left outer join TemporaryOrderAvailableProducts
                 on TemporaryOrderAvailableProducts.OrderInternalId = @OrderInternalId
                and TemporaryOrderAvailableProducts.ProductInternalId = OrderRow.PRD_ID
               left outer join Codelist
                 on Codelist.CL_ID = @codelistOrderItemType
                and Codelist.CL_KEY = OrderRow.ORDR_Type
                and Codelist.CL_KEY in (%CUSTOM_ITEMTYPE_SQL_STATEMENT%)
               
         left outer join MarkAct
           on MarkAct.MA_ID = OrderRow.MA_ID 
         and (MarkAct.MA_WholesalerBuyingPeriodStart is not null and date(MarkAct.MA_WholesalerBuyingPeriodStart) <= date(@dateForOnlyOrderCampaign)) 
         and (MarkAct.MA_WholesalerBuyingPeriodEnd is not null and date(MarkAct.MA_WholesalerBuyingPeriodEnd) >= date(@dateForOnlyOrderCampaign))
           %MACRO_SPECIFICCAMPTYPE%
         left outer join MarkActRow
           on OrderRow.ORDR_CampaignProduct = 1
          and MarkActRow.MA_ID = MarkAct.MA_ID
          and MarkActRow.PRD_ID = OrderRow.PRD_ID
         left outer join MarkActConditionGroupProduct
           on OrderRow.ORDR_CampaignProduct = 0
          and MarkActConditionGroupProduct.MA_ID = MarkAct.MA_ID
          and MarkActConditionGroupProduct.PRD_ID = OrderRow.PRD_ID
          where OrderRow.ORD_TID = @ordTid
            and OrderRow.ORDR_IntType = @normalItemIntType
            and (   TemporaryOrderAvailableProducts.ProductInternalId is null
                 or ((OrderRow.ORDR_Type is not null) and (Codelist.CL_KEY is null))
                
         or (    OrderRow.MA_ID is not null
             and MarkActRow.PRD_ID is null
             and MarkActConditionGroupProduct.PRD_ID is null)
                )";

        private readonly OrderDraft _order;
        /// <summary>
        /// Not readonly because ResetAvailableProducts swaps in a fresh Lazy, so the next
        /// availability check rebuilds the product set.
        /// </summary>
        private Lazy<OrderProductCollection> _availableProducts;
        /// <summary>
        /// Own repository instance used for inserting and deleting rows; discounts and allowed-type
        /// SQL go through the draft's OrderTemporaryRepository instead.
        /// </summary>
        private readonly OrderTemporaryRepository _orderTemporaryStorage = new OrderTemporaryRepository();

        /// <summary>
        /// The selected columns are aliased OrderRowId and ProductId because CreatePrimaryKey reads
        /// them by those names.
        /// </summary>
        internal EditableOrderItemCollection(OrderDraft order) :
            base("TemporaryOrderItem.OrderItemInternalId as OrderRowId, Product.PRD_ID as ProductId", DataSourceStatement, OnlyOrderRowStatement, new DbIntParameter("stId", order.SalesTeam.SalesTeamInternalId), new DbIntParameter("templateId", order.TemplateInternalId), new DbStringParameter("orderInternalId", order.TemporaryOrderInternalId, true))
        {
            _order = order;
            // Deferred so the available product set is only built when IsAvailableProduct first
            // needs it.
            _availableProducts = new Lazy<OrderProductCollection>(() => new OrderProductCollection(_order));
        }

        /// <summary>
        /// True when the draft has a stored or source order and at least one of its normal rows
        /// fails the query above; a draft with neither id returns false without querying.
        /// </summary>
        public bool SomeProductsRemovedBasedOnInitialSet
        {
            get
            {
                var result = false;

                if (_order.OrderInternalId != null || _order.InitializationSourceOrderInternalId != null)
                {
                    const string columnSelectedFromOrderRow = "OrderRow.PRD_ID";
                    string orderTypeStatement;

                    // Without campaign type restriction the placeholder is blanked, so a campaign
                    // of any type can join.
                    if (!_order.OrderConfigurationRepository.Value.GetIsSpecificAvailableCampaignTypes())
                    {
                        orderTypeStatement = string.Empty;
                    }
                    else
                    {
                        // Keeps a campaign only if its type is assigned to the draft's order type.
                        // With no draft type, orderTypeClKey is null and never matches, so no
                        // campaign joins. Every campaign row then counts as unavailable.
                        orderTypeStatement = @"
         and (exists (select 1 
                        from CodelistAssignment
                       where CodelistAssignment.CA_MasterCL_ID = @orderTypeClId
                         and CodelistAssignment.CA_MasterCL_Key = @orderTypeClKey
                         and CodelistAssignment.CA_SlaveCL_ID = @campaignTypeClId
                         and CodelistAssignment.CA_SlaveCL_Key = MarkAct.MA_Type))";
                    }

                    var getUnavailableProductsStatement = UnavailableProductsFromDraftOrderStatement
                        .Replace("%MACRO_SPECIFICCAMPTYPE%", orderTypeStatement);

                    getUnavailableProductsStatement = _order.OrderTemporaryRepository.Value.GetSqlStatemntAllowedItemTypes(_order, getUnavailableProductsStatement, columnSelectedFromOrderRow);

                    // The source order id takes precedence over the draft's own id, and the
                    // campaign date is the current time from CurrentDateTime.
                    using (DbDataReader dbDataReader = _order.OrderConfigurationRepository.Value.GetResultCustomSqlStatementAsDbDataReader(getUnavailableProductsStatement, null, null, new DbIntParameter(@"codelistOrderItemType", (int)CodelistItemId.OrderRowType), new DbIntParameter(@"orderTypeClId", (int)CodelistItemId.OrderType), new DbIntParameter(@"orderTypeClKey", _order.Type == null ? null : (int?)_order.Type.CodelistItemInternalId), new DbIntParameter(@"campaignTypeClId", (int)CodelistItemId.CampaignType), new DbIntParameter(@"ordTid", _order.InitializationSourceOrderInternalId ?? _order.OrderInternalId), new DbDateParameter(@"dateForOnlyOrderCampaign", CurrentDateTime.Instance.Get()), new DbIntParameter(@"normalItemIntType", (int)OrderItemIntType.Normal)))
                    {
                        // Only whether a row came back matters; the returned ids are not used.
                        result = dbDataReader.Any();
                    }
                }
                
                return result;
            }
        }

        public static CodelistItemCollection AvailableOrderItemTypes => _availableOrderItemTypes.Value;

        /// <summary>
        /// Unlike the static AvailableOrderItemTypes, the result depends on the product and comes
        /// from the draft's initialization repository.
        /// </summary>
        public CodelistItemCollection GetAvailableOrderItemTypesForProduct(Product product)
        {
            return _order.OrderInitializationRepository.GetAllowedOrderRowTypes(product);
        }

        public EditableOrderItem GetOrderItem(int orderRowInternalId)
        {
            // Matches on row id only and searches the loaded keys one by one; the product id part
            // of the key is ignored.
            var primaryKey = PrimaryKeys.FirstOrDefault(x => x.OrderItemInternalId == orderRowInternalId);

            return GetObjectByInternalId(primaryKey);
        }

        public EditableOrderItem GetOrderItemAtIndex(int index)
        {
            return GetObjectAtIndex(index);
        }

        public IEnumerable<EditableOrderItem> AddNewOrderRows(IEnumerable<EditableOrderItemCreatingData> editableOrderItemDatas)
        {
            _order.CheckIfIsEditable();

            if (!IsLoaded)
            {
                // The new items are inserted into this collection below, so it must already be
                // loaded.
                throw new InvalidOperationException();
            }

            // Materialized once so the availability check and the insert see the same rows.
            var editableOrderItemList = editableOrderItemDatas.ToList();

            // All or nothing: one unavailable product rejects the whole batch before anything is
            // written.
            if (!IsAvailableProduct(editableOrderItemList))
            {
                throw new InvalidOperationException();
            }

            var loadedOrderRows = _orderTemporaryStorage.InsertNewOrderRows(editableOrderItemList, _order);

            foreach (var orderItem in loadedOrderRows)
            {
                // Runs for every inserted row before RecalculateOrderItems, so the pricing pass
                // works on rows whose discounts are already set.
                _order.OrderTemporaryRepository.Value.InitDiscountFromLastDiscountToDatabase(_order, orderItem);
            }
            
            _order.CommonPricingRepository.RecalculateOrderItems(loadedOrderRows, true);

            foreach (var item in loadedOrderRows)
            {
                InsertItem(item);
            }

            return loadedOrderRows;
        }

        /// <summary>
        /// Each null argument leaves that field unchanged, and all changes run in one transaction.
        /// A delivery date replaces the row's schedules with one schedule for the row's quantity.
        /// For example, quantity 5 with a date gives each item a single schedule of 5 on that date.
        /// </summary>
        public void BulkUpdateRows(List<EditableOrderItem> items, decimal? quantity, decimal? decimalReserved, int? integerReserved, DateTime? deliveryDate)
        {
            DatabaseContext.Current.Database.ExecuteWithinTransaction(() =>
            {
                foreach (var item in items)
                {
                    if (quantity.HasValue)
                    {
                        item.Quantity = quantity.Value;
                    }

                    if (decimalReserved.HasValue)
                    {
                        item.DecimalField = decimalReserved;
                    }

                    if (integerReserved.HasValue)
                    {
                        item.IntegerField = integerReserved;
                    }

                    if (deliveryDate.HasValue)
                    {
                        // Read after the quantity update above, so the new schedule uses the new
                        // quantity when both are given.
                        var quentity = item.Quantity;

                        // Loaded first so the removal loop sees all existing schedules.
                        item.DeliverySchedules.LoadItems();
                        //Brisanje obstoječih
                        foreach (var deliverySchedule in item.DeliverySchedules)
                        {
                            item.DeliverySchedules.RemoveDeliverySchedule(new[] { deliverySchedule });
                        }

                        item.DeliverySchedules.AddNewDeliverySchedule(new List<EditableDeliveryScheduleCreatingData>
                        {
                            new EditableDeliveryScheduleCreatingData(deliveryDate.Value, quentity),
                        });
                    }
                }
            });
        }

        public void RemoveOrderRow(EditableOrderItem item)
        {
            _order.CheckIfIsEditable();

            if (!IsLoaded)
            {
                throw new InvalidOperationException();
            }

            // The quantity is zeroed on the item itself before its stored row is deleted.
            item.Quantity = 0;
            _orderTemporaryStorage.DeleteOrderRow(_order.TemporaryOrderInternalId, item.OrderItemInternalId);

            // Answers are loaded before clearing so none of the row's general info keeps an
            // answer.
            item.GenInfoCollection.LoadItems();
            foreach (var generalInfo in item.GenInfoCollection)
            {
                generalInfo.ClearAnswer();
            }

            DeleteItem(item);
            // Validation state is keyed by row id and is reset only after the item has left the
            // collection.
            _order.ValidationManager.ResetOrderItemValidation(item.OrderItemInternalId);
        }

        public IEnumerable<EditableOrderItemPrimaryKey> LoadItems(OrderItemCollectionFilterBuilder filterBuilder)
        {
            // The filter builder gets the draft's customer, wholesaler and sales team before its
            // WITH statement is read, since the statement may depend on them.
            filterBuilder.SetParametersForFilters(_order.Customer, _order.Wholesaler, _order.SalesTeam);

            SetWithStatement(filterBuilder.GetWithStatement());

            return base.LoadItems(filterBuilder);
        }

        public IEnumerable<EditableOrderItemPrimaryKey> LoadItems(OrderItemCollectionFilterBuilder filterBuilder, OrderProductSortingBuilder sortingBuilder)
        {
            filterBuilder.SetParametersForFilters(_order.Customer, _order.Wholesaler, _order.SalesTeam);

            SetWithStatement(filterBuilder.GetWithStatement());
            // Clears sorting parameters from any earlier call so they do not accumulate.
            ClearSortingParameter();
            foreach (var param in sortingBuilder.GetDbParameters())
            {
                AddSortingParameter(param);
            }

            SetJoinConditionStatement(sortingBuilder.GetJoinConditionStatement());
            SetItemsOrder(sortingBuilder.GetSortings());

            return base.LoadItems(filterBuilder);
        }

        /// <summary>
        /// Returns true only if every requested product id is in the draft's available set. An
        /// empty request returns true. The set is loaded here if needed; otherwise its known keys
        /// are used.
        /// </summary>
        internal bool IsAvailableProduct(IEnumerable<EditableOrderItemCreatingData> editableOrderItemDatas)
        {
            List<int> availableProductIds;

            if (!_availableProducts.Value.IsLoaded)
            {
                availableProductIds = new List<int>(_availableProducts.Value.LoadItems());
            }
            else
            {
                availableProductIds = new List<int>(_availableProducts.Value.GetPrimaryKeys());
            }

            return editableOrderItemDatas.All(availableProduct => availableProductIds.Any(x => x == availableProduct.Product.ProductInternalId));
        }

        internal override EditableOrderItemPrimaryKey CreatePrimaryKey(DbDataReaderData dataReaderData)
        {
            // A missing column value becomes 0 in the key.
            return new EditableOrderItemPrimaryKey(dataReaderData.GetIntValue(@"OrderRowId") ?? 0, dataReaderData.GetIntValue(@"ProductId") ?? 0);
        }

        internal IEnumerable<EditableOrderItem> GetAllCreatedEditableOrderItem()
        {
            // Copied into a list, so later changes to the collection do not alter the returned
            // sequence.
            return GetLoadedItems().ToList();
        }

        internal void ResetAvailableProducts()
        {
            _availableProducts = new Lazy<OrderProductCollection>(() => new OrderProductCollection(_order));
        }

        /// <summary>
        /// Builds the item from the draft and row id only; the key's product id is not passed.
        /// </summary>
        protected override EditableOrderItem Load(EditableOrderItemPrimaryKey primaryKey)
        {
            return new EditableOrderItem(_order, primaryKey.OrderItemInternalId);
        }
    }
}
