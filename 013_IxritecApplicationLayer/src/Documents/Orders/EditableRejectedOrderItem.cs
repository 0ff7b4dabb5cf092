/*
 * Presents a business-layer order item together with its RejectedQuantity and a reason taken from
 * ChangeReason, and filters the product's previously ordered quantities down to the entries that
 * match it. ItemType is built from the business item's type with the third argument set to true.
 * GetHistoricalOrderDataAsync matches pallet and cased-goods items by campaign and item type, and
 * standard items by standard type. GetHistoricalQuantityAsync scans that filtered list and turns
 * the first match into a quantity.
 */
using Ixritec.ApplicationLayer.Campaigns;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Documents.Orders.Configurations;
using System.Collections.Generic;
using System.Threading.Tasks;
using BusinessLayerDocumentsOrders = Ixritec.BusinessLayer.Documents.Orders;

namespace Ixritec.ApplicationLayer.Documents.Orders
{
    public class EditableRejectedOrderItem : EditableOrderItem
    {
        private readonly EditableOrderDraft _editableOrderDraft;

        /// <summary>
        /// Taken from the draft once, at construction. When it is null, the history methods work on
        /// an empty list.
        /// </summary>
        private readonly EditableOrderDraftConfiguration _editableOrderDraftConfiguration;

        internal EditableRejectedOrderItem(BusinessLayerDocumentsOrders.EditableOrderItem editableOrderItem,
                                    EditableOrderDraft editableOrderDraft,
                                    OrderConfiguration orderConfiguration) :
            base(editableOrderItem, editableOrderDraft, orderConfiguration)
        {
            _editableOrderDraft = editableOrderDraft;
            _editableOrderDraftConfiguration = editableOrderDraft.Configuration;
        }

        /// <summary>
        /// A new value is built on every access, so each ItemType use below creates a fresh
        /// instance.
        /// </summary>
        public override OrderItemTypeValue ItemType =>
            new OrderItemTypeValue(BlEditableOrderItem.Type, _editableOrderDraft, true);

        public CodelistItem Type => ItemType.StandardType;

        /// <summary>
        /// Null when the business item carries no rejected quantity.
        /// </summary>
        public decimal? RejectedQuantity => BlEditableOrderItem.RejectedQuantity;

        /// <summary>
        /// Returns null when the business item has no ChangeReason. The read runs on
        /// CustomTaskScheduler.
        /// </summary>
        public async Task<CodelistItem> GetRejectedReasonAsync()
        {
            CodelistItem rejectedReason = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                if (BlEditableOrderItem.ChangeReason != null)
                {
                    rejectedReason = new CodelistItem(BlEditableOrderItem.ChangeReason);
                }
            });

            return rejectedReason;
        }

        public override async Task<CollectionPresenter<HistoricalProductOrderData>> GetHistoricalOrderDataAsync()
        {
            var historicalData = new List<HistoricalProductOrderData>();

            // A null configuration yields an empty collection, so the loops below add nothing and
            // the result is empty.
            var previousHistoricalOrderData = (_editableOrderDraftConfiguration != null) ? await _editableOrderDraftConfiguration.GetPreviousOrderedQuantitiesAsync(await base.GetProductAsync()) :
                                                                                    new CollectionPresenter<HistoricalProductOrderData>(new List<HistoricalProductOrderData>());

            // Pallet and cased-goods entries are kept only when they have a campaign equal to this
            // item's and the same item type. Entries without a campaign are skipped.
            if ((BlEditableOrderItem.Type.Type == BusinessLayerDocumentsOrders.OrderItemTypeType.Pallet) ||
                (BlEditableOrderItem.Type.Type == BusinessLayerDocumentsOrders.OrderItemTypeType.CasedGoods))
            {
                var campaign = await ItemType.GetCampaignAsync();
                foreach (var historicalProductOrderData in previousHistoricalOrderData)
                {
                    var productCampaign = await historicalProductOrderData.GetCampaignAsync();
                    if ((productCampaign != null) && productCampaign.Equals(campaign))
                    {
                        if (historicalProductOrderData.ItemType.Equals(ItemType.Type))
                        {
                            historicalData.Add(historicalProductOrderData);
                        }
                    }
                }
            }
            else
            {
                // Standard entries match on standard type, and null matches null. Any other item
                // type produces an empty result.
                if (BlEditableOrderItem.Type.Type == BusinessLayerDocumentsOrders.OrderItemTypeType.Standard)
                {
                    foreach (var historicalProductOrderData in previousHistoricalOrderData)
                    {
                        var productTypeStandardItem = await historicalProductOrderData.GetItemTypeAsync();
                        if (((ItemType.StandardType == null) && (productTypeStandardItem == null)) ||
                            ((productTypeStandardItem != null) && productTypeStandardItem.Equals(ItemType.StandardType)))
                        {
                            historicalData.Add(historicalProductOrderData);
                        }
                    }
                }
            }

            return new CollectionPresenter<HistoricalProductOrderData>(historicalData);
        }

        /// <summary>
        /// Returns null when nothing matches. Otherwise it returns the first matching entry's
        /// Quantity times EachedPerUoM.
        /// </summary>
        internal override async Task<decimal?> GetHistoricalQuantityAsync()
        {
            decimal? historicalQuantity = null;

            if ((BlEditableOrderItem.Type.Type == BusinessLayerDocumentsOrders.OrderItemTypeType.Pallet) ||
                (BlEditableOrderItem.Type.Type == BusinessLayerDocumentsOrders.OrderItemTypeType.CasedGoods))
            {
                Campaign campaign = await ItemType.GetCampaignAsync();
                // An item without a campaign gets null without any scan.
                if (campaign != null)
                {
                    foreach (var historicalProductOrderData in await GetHistoricalOrderDataAsync())
                    {
                        Campaign productCampaign = await historicalProductOrderData.GetCampaignAsync();
                        if (campaign.Equals(productCampaign))
                        {
                            if (historicalProductOrderData.ItemType.Equals(ItemType.Type))
                            {
                                // The list was already filtered to this campaign and type, so
                                // these checks repeat that filter. For example, Quantity 3 with
                                // EachedPerUoM 12 gives 36.
                                historicalQuantity = historicalProductOrderData.Quantity * historicalProductOrderData.EachedPerUoM;
                                break;
                            }
                        }
                    }
                }
            }
            else
            {
                // A null standard type returns null here, although the list method does match null
                // with null.
                if ((BlEditableOrderItem.Type.Type == BusinessLayerDocumentsOrders.OrderItemTypeType.Standard) && (ItemType.StandardType != null))
                {
                    foreach (var historicalProductOrderData in await GetHistoricalOrderDataAsync())
                    {
                        var historicalQuantityItemTypeStandard = await historicalProductOrderData.GetItemTypeAsync();

                        if (ItemType.StandardType.Equals(historicalQuantityItemTypeStandard))
                        {
                            historicalQuantity = historicalProductOrderData.Quantity * historicalProductOrderData.EachedPerUoM;
                            break;
                        }
                    }
                }
            }

            return historicalQuantity;
        }
    }
}
