using System;
using System.Collections.Generic;
using Ixritec.BusinessLayer.Infrastructure.Pricing.Calculators;
using Ixritec.BusinessLayer.Infrastructure.Pricing.Documents;
using Ixritec.BusinessLayer.Infrastructure.Pricing.Products;
using Ixritec.BusinessLayer.Infrastructure.Pricing.Settings;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Infrastructure.Pricing.Database.Repository
{
    /// <summary>
    /// Provides functions for repository access to <seealso cref="DocumentItem"/>s 
    /// </summary>
    internal class DocumentItemRepository : IDocumentItemRepository
    {
        #region Constants (their order matches the order of the database constants within the methods below)

        /// <summary>
        /// SQL Statement with order items for the current temporary document
        /// </summary>
        internal const string TemporaryOrderItemsStatement =
            @"
         select TemporaryOrderItem.OrderItemInternalId as OrderItemInternalId
           from TemporaryOrderItem
          where TemporaryOrderItem.OrderInternalId = @orderInternalId";

        /// <summary>
        /// SQL Statement with order item data for the current temporary document
        /// </summary>
        internal const string TemporaryOrderItemStatement =
            @"
         select TemporaryOrderItem.ProductInternalId as ProductInternalId,
                TemporaryOrderItem.OrderItemType as DocumentItemType,
                TemporaryOrderItem.CampaignInternalId as CampaignInternalId,
                TemporaryOrderItem.CampaignItemType as CampaignItemType,
                (select TemporaryOrderItemDeliverySchedule.DeliveryDate
                   from TemporaryOrderItemDeliverySchedule
                  where TemporaryOrderItemDeliverySchedule.OrderInternalId = TemporaryOrderItem.OrderInternalId
                    and TemporaryOrderItemDeliverySchedule.OrderItemInternalId = TemporaryOrderItem.OrderItemInternalId
                 order by TemporaryOrderItemDeliverySchedule.DeliveryDate
                 limit 1) as DeliveryDate,
                TemporaryOrderItem.Quantity as Quantity,
                TemporaryOrderItem.EachesPerUoM as EachesPerUoM, 
                TemporaryOrderItem.PriceOfEach as PriceOfEach,
                TemporaryOrderItem.VATRate as VATRate, 
                TemporaryOrderItem.VAT2Rate as VAT2Rate, 
                TemporaryOrderItem.VAT3Rate as VAT3Rate,
                Product.PRD_ComboProduct as ComboProduct
           from TemporaryOrderItem
            join Product
              on Product.PRD_ID = TemporaryOrderItem.ProductInternalId
          where TemporaryOrderItem.OrderInternalId = @orderInternalId
            and TemporaryOrderItem.OrderItemInternalId = @orderItemInternalId";

        /// <summary>
        /// SQL Statement with manual discount for the current temporary document
        /// </summary>
        internal const string TemporaryOrderManualDiscountsStatement =
            @"
         select TemporaryOrderManualDiscount.DiscountInternalId as DiscountInternalId,
                TemporaryOrderManualDiscount.Value as Value
           from TemporaryOrderManualDiscount
          where TemporaryOrderManualDiscount.OrderInternalId = @orderInternalId
            and (   (TemporaryOrderManualDiscount.OrderItemInternalId is null)
                 or (TemporaryOrderManualDiscount.OrderItemInternalId = @orderItemInternalId))
            and TemporaryOrderManualDiscount.Value is not null
          union
         select TemporaryOrderRemovedManualDiscount.DiscountInternalId as DiscountInternalId,
                TemporaryOrderRemovedManualDiscount.Value as Value
           from TemporaryOrderRemovedManualDiscount
                left outer join TemporaryOrderManualDiscount
                     on TemporaryOrderManualDiscount.OrderInternalId = TemporaryOrderRemovedManualDiscount.OrderInternalId
                    and TemporaryOrderManualDiscount.OrderItemInternalId is TemporaryOrderRemovedManualDiscount.OrderItemInternalId
                    and TemporaryOrderManualDiscount.DiscountInternalId = TemporaryOrderRemovedManualDiscount.DiscountInternalId
          where TemporaryOrderRemovedManualDiscount.OrderInternalId = @orderInternalId
            and (   (TemporaryOrderRemovedManualDiscount.OrderItemInternalId is null)
                 or (TemporaryOrderRemovedManualDiscount.OrderItemInternalId = @orderItemInternalId))
            and TemporaryOrderRemovedManualDiscount.Value is not null
            and TemporaryOrderManualDiscount.DiscountInternalId is null";

        /// <summary>
        /// SQL Statement with combomember items for the current temporary document
        /// </summary>
        internal const string TemporaryComboMemberItemsStatement =
            @"
         select TemporaryOrderItemComboMember.ProductInternalId as ProductInternalId,
                TemporaryOrderItemComboMember.OrderItemComboMemberInternalId as ComboMemberId,
                TemporaryOrderItem.OrderItemType as DocumentItemType,
                TemporaryOrderItem.CampaignInternalId as CampaignInternalId,
                TemporaryOrderItem.CampaignItemType as CampaignItemType,
                (select TemporaryOrderItemDeliverySchedule.DeliveryDate
                   from TemporaryOrderItemDeliverySchedule
                  where TemporaryOrderItemDeliverySchedule.OrderInternalId = TemporaryOrderItem.OrderInternalId
                    and TemporaryOrderItemDeliverySchedule.OrderItemInternalId = TemporaryOrderItem.OrderItemInternalId
                 order by TemporaryOrderItemDeliverySchedule.DeliveryDate
                 limit 1) as DeliveryDate,
                TemporaryOrderItemComboMember.Quantity as Quantity,
                TemporaryOrderItemComboMember.UnitsInCombo as UnitsInCombo,
                TemporaryOrderItemComboMember.EachesPerUoM as EachesPerUoM, 
                TemporaryOrderItemComboMember.PriceOfEach as PriceOfEach,
                TemporaryOrderItemComboMember.VATRate as VATRate, 
                TemporaryOrderItemComboMember.VAT2Rate as VAT2Rate, 
                TemporaryOrderItemComboMember.VAT3Rate as VAT3Rate
           from TemporaryOrderItemComboMember
                join TemporaryOrderItem 
                  on TemporaryOrderItem.OrderInternalId = TemporaryOrderItemComboMember.OrderInternalId
                 and TemporaryOrderItem.OrderItemInternalId = TemporaryOrderItemComboMember.OrderItemInternalId
          where TemporaryOrderItemComboMember.OrderInternalId = @orderInternalId
            and TemporaryOrderItemComboMember.OrderItemInternalId = @orderItemInternalId";
        #endregion

        #region Statics
        /// <summary>
        /// Locker object used when reading grouped temporary manual discount discounts
        /// </summary>
        private static readonly object _readDiscountsLock = new object();
        /// <summary>
        /// Locker object used when reading document item ids
        /// </summary>
        private static readonly object _readDocumentItemIdsLock = new object();
        /// <summary>
        /// Locker object used when reading document items
        /// </summary>
        private static readonly object _readDocumentItemLock = new object();
        #endregion

        #region Interface Functions
        /// <summary>
        /// Returns grouped temporary manual discount discounts of order item specified by parameters (discount id and discount value list)
        /// </summary>
        /// <param name="documentInternalId">temporary document id of manual discount item</param>
        /// <param name="documentItemInternalId">order item id of manual discount item</param>
        /// <returns>grouped temporary manual discount discounts of order item specified by parameters (discount id and discount value list)</returns>
        public Dictionary<int, decimal> GetManualDiscountsValues(string documentInternalId, int documentItemInternalId)
        {
            // Every call shares one static lock, so reads of manual discounts run one at a time
            // across all instances.
            lock (_readDiscountsLock)
            {
                // Keys are discount ids and values are the manual values; the map is empty when
                // the order or line has no manual discounts.
                var result = new Dictionary<int, decimal>();

                // read 
                using (var rd = DatabaseContext.Current.Database.ExecuteQuery(TemporaryOrderManualDiscountsStatement, true,
                    new DbStringParameter("@orderInternalId", documentInternalId, true),
                    new DbIntParameter("@orderItemInternalId", documentItemInternalId)))
                {
                    // Rows come from the active manual discounts plus removed ones that have no
                    // active row for the same order, line and discount; rows with a null Value are
                    // never returned.
                    foreach (var dr in rd)
                    {
                        // Header rows (null line id) and line rows are both returned, so the same
                        // discount id can appear twice; the row read later overwrites the earlier
                        // one. A null id is stored as 0 and a null value as 0.
                        result[dr.GetIntValue("DiscountInternalId").GetValueOrDefault()] =
                            dr.GetDecimalValue("Value").GetValueOrDefault();
                    }
                }

                // Returned while still holding the lock; the dictionary is new for each call, so
                // callers own it.
                return result;
            }
        }

        /// <summary>
        /// Returns document item ids of all document items of order specified by parameters (order id)
        /// </summary>
        /// <param name="documentInternalId">id of order to get document item ids for</param>
        /// <returns>document item ids of all document items of order specified by parameters (order id)</returns>
        public IEnumerable<int> GetDocumentItemIds(string documentInternalId)
        {
            // The list is built outside the lock; only the database read is serialised.
            var documentItemIds = new List<int>();
            lock (_readDocumentItemIdsLock)
            {
                // No ordering is requested, so the ids come back in whatever order the database
                // returns them.
                using (var rd = DatabaseContext.Current.Database.ExecuteQuery(TemporaryOrderItemsStatement, false,
                new DbStringParameter("@orderInternalId", documentInternalId, true)))
                {
                    foreach (var dr in rd)
                    {
                        // A null id would be added as 0.
                        var documentItemInternalId = dr.GetIntValue("OrderItemInternalId").GetValueOrDefault();
                        documentItemIds.Add(documentItemInternalId);
                    }
                }
            }
            // Returns an empty list when the order has no lines.
            return documentItemIds;
        }

        /// <summary>
        /// Returns order item specified by parameters (order id, order item id, sales team id, internal time zone),
        /// uses the product storage for getting initial product related data from related products
        /// </summary>
        /// <param name="documentInternalId">document id of document item to load</param>
        /// <param name="documentItemInternalId">document item id of document item to load</param>
        /// <param name="salesTeamInternalId">sales team id to load the product data for</param>
        /// <param name="productStorage">product storage to be used by the returned dcoument item loading all its product related data</param>
        /// <param name="pricingSettings">pricing settings to get combo table usage from</param>
        /// <returns>order item specified by parameters (order id, order item id, sales team id, internal time zone)</returns>
        public DocumentItem GetDocumentItem(string documentInternalId, int documentItemInternalId,
            int salesTeamInternalId, ProductStorage productStorage, PricingSettings pricingSettings)
        {
            // One static lock serialises the line read and its combo member read for all
            // instances.
            lock (_readDocumentItemLock)
            {
                DocumentItem item;

                // Reads at most one row for the order and line; the join to Product means a line
                // whose product is missing gives no row.
                using (var row = DatabaseContext.Current.Database.ExecuteQueryTopOne(TemporaryOrderItemStatement, true,
                    new DbStringParameter("@orderInternalId", documentInternalId, true),
                    new DbIntParameter("@orderItemInternalId", documentItemInternalId)))
                {
                    // read and create cal items
                    if (row != null)
                    {
                        // determine, whether it is combo product or not
                        var comboProduct = row.GetBoolValue("ComboProduct").Value;

                        // create new item
                        item = new DocumentItem(documentInternalId, documentItemInternalId, salesTeamInternalId,
                            comboProduct, productStorage, pricingSettings);

                        // check existance of campaign internal id as campaign flag
                        if (row.GetIntValue("CampaignInternalId") != null)
                        {
                            // set document item int type to condition product for campaign condition products, otherwise action product
                            item.DocumentItemIntType = "ConditionProduct".Equals(row.GetStringValue("CampaignItemType", true))
                                ? DocumentItemIntType.OrderCondition
                                : DocumentItemIntType.OrderCampaign;

                            // set campaign internal id 
                            item.CampaignInternalId = row.GetIntValue("CampaignInternalId");
                        }
                        else
                        {
                            // set document item int type to standard
                            item.DocumentItemIntType = DocumentItemIntType.OrderStandard;
                        }

                        // set document item type
                        item.DocumentItemType = row.GetIntValue("DocumentItemType");

                        // get quantity
                        item.Quantity = row.GetDecimalValue("Quantity").GetValueOrDefault();

                        // get eaches per U/M
                        item.EachesPerUoM = row.GetDecimalValue("EachesPerUoM").GetValueOrDefault();

                        // get price of each
                        item.PriceOfEach = row.GetDecimalValue("PriceOfEach").GetValueOrDefault();

                        // get vat rate
                        item.VatRate = row.GetDecimalValue("VATRate");

                        // get vat2 rate
                        item.Vat2Rate = row.GetDecimalValue("VAT2Rate");

                        // get vat3 rate
                        item.Vat3Rate = row.GetDecimalValue("VAT3Rate");

                        // overwrite product data after load
                        item.ProductInternalId = row.GetIntValue("ProductInternalId").GetValueOrDefault();

                        // set the delivery date
                        item.DeliveryDate = row.GetDateTimeValue("DeliveryDate");

                        // if combo product, read combo member items
                        if (comboProduct)
                        {
                            // Runs after the parent fields are set, because each member is built
                            // from the parent item.
                            LoadComboMemberDocumentItems(item);
                        }
                    }
                    else
                    {
                        // With no row the item is built as a non-combo item, so no combo members
                        // are ever loaded.
                        item = new DocumentItem(documentInternalId, documentItemInternalId, salesTeamInternalId,
                            false, productStorage, pricingSettings);

                        // close document item when nothing is found, so no errors are thrown
                        item.Quantity = 0;
                    }
                }

                // Always returns an item, never null; a missing line shows up as quantity 0.
                return item;
            }
        }

        /// <summary>
        /// Reads all combo member items for the document item specified by the passed parameter
        /// </summary>
        /// <param name="documentItem">order item to read combomember items for</param>
        private void LoadComboMemberDocumentItems(DocumentItem documentItem)
        {
            // Called only for combo lines, inside the caller's lock; members share the parent's
            // campaign, line type and delivery date through the join.
            using (var rd = DatabaseContext.Current.Database.ExecuteQuery(TemporaryComboMemberItemsStatement, true,
                new DbStringParameter("@orderInternalId", documentItem.DocumentInternalId, true),
                new DbIntParameter("@orderItemInternalId", documentItem.DocumentItemInternalId)))
            {
                // No rows leaves ComboMembers unchanged.
                foreach (var dr in rd)
                {
                    // Each member is tied to the parent item and identified by its combo member
                    // id; a null id becomes 0.
                    var member = new DocumentItem(dr.GetIntValue("ComboMemberId").GetValueOrDefault(), documentItem);

                    // check existance of campaign internal id as campaign flag
                    if (dr.GetIntValue("CampaignInternalId") != null)
                    {
                        // set document item int type to condition product for campaign condition products, otherwise action product
                        member.DocumentItemIntType = "ConditionProduct".Equals(dr.GetStringValue("CampaignItemType", true))
                            ? DocumentItemIntType.OrderCondition
                            : DocumentItemIntType.OrderCampaign;

                        // set campaign internal id 
                        member.CampaignInternalId = dr.GetIntValue("CampaignInternalId");
                    }
                    else
                    {
                        // set document item int type to standard
                        member.DocumentItemIntType = DocumentItemIntType.OrderStandard;
                    }

                    // set document item type
                    member.DocumentItemType = dr.GetIntValue("DocumentItemType");

                    // get quantity
                    member.Quantity = dr.GetDecimalValue("Quantity").GetValueOrDefault();

                    // get eaches per U/M
                    member.EachesPerUoM = dr.GetDecimalValue("EachesPerUoM").GetValueOrDefault();

                    // get units in combo
                    member.UnitsInCombo = dr.GetDecimalValue("UnitsInCombo").GetValueOrDefault();

                    // get price of each
                    member.PriceOfEach = dr.GetDecimalValue("PriceOfEach").GetValueOrDefault();

                    // get vat rate
                    member.VatRate = dr.GetDecimalValue("VATRate");

                    // get vat2 rate
                    member.Vat2Rate = dr.GetDecimalValue("VAT2Rate");

                    // get vat3 rate
                    member.Vat3Rate = dr.GetDecimalValue("VAT3Rate");

                    // overwrite product data after load
                    member.ProductInternalId = dr.GetIntValue("ProductInternalId").GetValueOrDefault();

                    // set the delivery date
                    member.DeliveryDate = dr.GetDateTimeValue("DeliveryDate");

                    // add item to member items
                    documentItem.ComboMembers.Add(member);
                }
            }
        }
        #endregion
    }
}
