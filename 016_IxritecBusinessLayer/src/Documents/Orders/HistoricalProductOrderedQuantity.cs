/*
 * Reads one row of a historical order, identified by order ID and row ID, and exposes its
 * quantity, unit, value and row type. The constructor runs the query at once and throws
 * RecordNotFoundException when no row matches. FillFieldsFromDataReader copies the scalar columns
 * and wraps the item type, campaign, unit package and per-row quantity collection in Lazy values,
 * so those lookups run only on first access and are then cached. The product passed in resolves
 * the unit package and is handed on to the quantity collection.
 */
using System;
using Ixritec.BusinessLayer.Campaigns;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.Documents.Orders
{
    public class HistoricalProductOrderedQuantity
    {
        private const string HistoricalProductStatement = @"
         select OrderRow.ORDR_Qty as Quantity,
                OrderRow.ORDR_Unit as UoMId,
                OrderRow.ORDR_UnitQTY as EachedPerUoM,
                OrderRow.ORDR_Total as ValueWithoutVAT,
                OrderRow.ORDR_Type as ItemTypeId,
                OrderRow.MA_ID as CampaignInternalId,
                OrderRow.ORDR_CampaignProduct as IsCampaignProduct
           from OrderRow
          where OrderRow.ORD_TID = @ordTid
            and OrderRow.ORDR_ID = @ordrId";

        private readonly int _orderInternalId;
        private readonly int _orderItemInternalId;
        private readonly Product _product;

        private Lazy<CodelistItem> _itemType;
        private Lazy<Campaign> _campaign;
        private Lazy<ProductPackage> _uoM;
        /// <summary>
        /// All four are set only in FillFieldsFromDataReader, which the constructor reaches
        /// whenever it does not throw.
        /// </summary>
        private Lazy<OrderRowQuantityCollection> _orderRowQuantityCollection;

        internal HistoricalProductOrderedQuantity(int orderInternalId, int orderItemInternalId, Product product)
        {
            _orderInternalId = orderInternalId;
            _orderItemInternalId = orderItemInternalId;
            _product = product;

            using (var reader = DatabaseContext.Current.Database.ExecuteQueryTopOne(HistoricalProductStatement, true,
                new DbIntParameter("ordTid", orderInternalId),
                new DbIntParameter("ordrId", orderItemInternalId)))
            {
                if (reader == null)
                {
                    throw new RecordNotFoundException();
                }

                FillFieldsFromDataReader(reader);
            }
        }

        public OrderItemTypeType Type { get; private set; }

        public string UoMInternalId { get; internal set; }

        public decimal Quantity { get; internal set; }

        public ProductPackage UoM => _uoM.Value;

        public decimal EachedPerUoM { get; internal set; }

        public decimal ValueWithoutVAT { get; internal set; }

        public CodelistItem ItemType => _itemType.Value;

        public Campaign Campaign => _campaign.Value;

        /// <summary>
        /// Converts the ordered quantity into base units: with a package Qty of 12 and a Quantity
        /// of 3 the result is 36. Returns null when no package was resolved for UoMInternalId.
        /// </summary>
        public decimal? GetAtomicQuantity()
        {
            decimal? atomicQuantity = null;
            if (UoM != null)
            {
                atomicQuantity = (decimal)UoM.Qty * Quantity;
            }

            return atomicQuantity;
        }

        public OrderRowQuantityCollection GetOrderRowQuantityCollection()
        {
            return _orderRowQuantityCollection.Value;
        }

        private void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow)
        {
            // Missing numeric columns read as 0, so a row with a NULL total reports a value of 0
            // rather than null.
            ValueWithoutVAT = dataReaderRow.GetDecimalValue("ValueWithoutVAT") ?? 0;
            Quantity = dataReaderRow.GetDecimalValue("Quantity") ?? 0;
            EachedPerUoM = dataReaderRow.GetDecimalValue("EachedPerUoM") ?? 0;

            var itemTypeId = dataReaderRow.GetIntValue("ItemTypeId");
            _itemType = new Lazy<CodelistItem>(
                () =>
                {
                    if (!itemTypeId.HasValue)
                    {
                        return null;
                    }

                    return CodelistItemCollection.GetCodelistItem(CodelistItemId.OrderRowType, itemTypeId.Value);
                });

            UoMInternalId = dataReaderRow.GetStringValue("UoMId", true);
            // The lambda reads UoMInternalId when UoM is first accessed, not now. A change through
            // the internal setter before that access picks a different package; after it, the
            // first package stays cached.
            _uoM = new Lazy<ProductPackage>(() => { return _product.GetPackage(UoMInternalId); });

            var campaignInternalId = dataReaderRow.GetIntValue("CampaignInternalId");
            var isCampaignProduct = dataReaderRow.GetBoolValue("IsCampaignProduct") ?? false;
            _campaign = new Lazy<Campaign>(() =>
                                            {
                                                // Returns null both when the row has no campaign and
                                                // when CheckIfExists reports the campaign missing.
                                                if (!campaignInternalId.HasValue || !Campaign.CheckIfExists(campaignInternalId.Value))
                                                {
                                                    return null;
                                                }

                                                return new Campaign(campaignInternalId.Value);
                                            });

            // Type depends only on whether a campaign ID is stored, not on whether the campaign
            // still exists, so Type can be CampaignProduct or CampaignConditionProduct while
            // Campaign returns null. The IsCampaignProduct flag counts only when a campaign ID is
            // present; without one the row is Standard even if the flag is set.
            if (campaignInternalId.HasValue)
            {
                if (isCampaignProduct)
                {
                    Type = OrderItemTypeType.CampaignProduct;
                }
                else
                {
                    Type = OrderItemTypeType.CampaignConditionProduct;
                }
            }
            else
            {
                Type = OrderItemTypeType.Standard;
            }

            _orderRowQuantityCollection = new Lazy<OrderRowQuantityCollection>(
                () =>
                {
                    return new OrderRowQuantityCollection(_orderInternalId, _orderItemInternalId, _product);
                });
        }
    }
}
