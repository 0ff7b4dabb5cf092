/*
 * Order item for a campaign line. Its type value, campaign name and campaign come from the
 * business-layer item's Type. The internal id of the campaign product is built from the group id
 * and the product id. Historical order data is fetched through the draft configuration and then
 * narrowed to entries with the same campaign and item type. The historical quantity takes the
 * first such entry and multiplies its quantity by its units per UoM.
 */
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Campaigns;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using EditableOrderDraftConfiguration = Ixritec.ApplicationLayer.Documents.Orders.Configurations.EditableOrderDraftConfiguration;
using OrderConfiguration = Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderConfiguration;
using BlEditableOrderItem = Ixritec.BusinessLayer.Documents.Orders.EditableOrderItem;
using BlOrderCampaignItemType = Ixritec.BusinessLayer.Documents.Orders.OrderCampaignItemType;

namespace Ixritec.ApplicationLayer.Documents.Orders
{
    public class EditableCampaignOrderItem : EditableOrderItem
    {
        private readonly EditableOrderDraft _editableOrderDraft;
        private readonly EditableOrderDraftConfiguration _editableOrderDraftConfiguration;

        internal EditableCampaignOrderItem(BlEditableOrderItem editableOrderItem, EditableOrderDraft editableOrderDraft, OrderConfiguration orderConfiguration) : base(editableOrderItem, editableOrderDraft, orderConfiguration)
        {
            _editableOrderDraft = editableOrderDraft;
            // Captured once at construction and may be null; the history lookup then falls back to
            // an empty list.
            _editableOrderDraftConfiguration = editableOrderDraft.Configuration;
        }

        public override OrderItemTypeValue ItemType
        {
            // A new value object is built on each read, so CampaignName and GetCampaignAsync each
            // create their own.
            get { return new OrderItemTypeValue(BlEditableOrderItem.Type, _editableOrderDraft, false); }
        }

        public string CampaignName
        {
            get { return ItemType.Value; }
        }

        /// <summary>
        /// Runs on the custom scheduler. A campaign product uses its product group id, and a
        /// campaign condition product uses its condition group id; a missing group passes null. Any
        /// other type returns null.
        /// </summary>
        public async Task<string> GetCampaignItemInternalIdAsync()
        {
            string result = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                if (BlEditableOrderItem.Type.Type == BusinessLayer.Documents.Orders.OrderItemTypeType.CampaignProduct)
                {
                    var type = (BlOrderCampaignItemType)BlEditableOrderItem.Type;
                    result = CampaignProduct.GetInternalId(type.CampaignProductGroup?.CampaignProductGroupInternalId, BlEditableOrderItem.Product.ProductInternalId);
                }
                else if (BlEditableOrderItem.Type.Type == BusinessLayer.Documents.Orders.OrderItemTypeType.CampaignConditionProduct)
                {
                    var type = (BusinessLayer.Documents.Orders.OrderCampaignConditionItemType)BlEditableOrderItem.Type;
                    result = CampaignProduct.GetInternalId(type.CampaignConditionGroup?.CampaignConditionGroupInternalId, BlEditableOrderItem.Product.ProductInternalId);
                }
            });
            return result;
        }

        public async Task<Campaign> GetCampaignAsync()
        {
            return await ItemType.GetCampaignAsync();
        }

        /// <summary>
        /// Entries are kept only when their campaign equals this item's campaign and their item
        /// type equals this item's type, so other campaigns' orders of the same product are
        /// dropped.
        /// </summary>
        public override async Task<CollectionPresenter<HistoricalProductOrderData>> GetHistoricalOrderDataAsync()
        {
            var historicalData = new System.Collections.Generic.List<HistoricalProductOrderData>();
            CollectionPresenter<HistoricalProductOrderData> historicalProductOrderDataCollection;
            if (_editableOrderDraftConfiguration != null) 
                historicalProductOrderDataCollection = await _editableOrderDraftConfiguration.GetPreviousOrderedQuantitiesAsync(await GetProductAsync());
            else
                historicalProductOrderDataCollection = new CollectionPresenter<HistoricalProductOrderData>(new System.Collections.Generic.List<HistoricalProductOrderData>());
            var campaign = await GetCampaignAsync();

            foreach (var historicalProductOrderData in historicalProductOrderDataCollection)
            {
                // An entry without a campaign yields null, which is not true, so it is excluded.
                if ((await historicalProductOrderData.GetCampaignAsync())?.Equals(campaign) == true)
                {
                    if (historicalProductOrderData.ItemType.Equals(ItemType.Type))
                    {
                        historicalData.Add(historicalProductOrderData);
                    }
                }
            }

            return new CollectionPresenter<HistoricalProductOrderData>(historicalData);
        }

        /// <summary>
        /// Returns null when the item has no campaign or no entry matches. Otherwise it uses the
        /// first match, e.g. Quantity 3 × EachedPerUoM 12 gives 36.
        /// </summary>
        internal override async Task<decimal?> GetHistoricalQuantityAsync()
        {
            decimal? historicalQuantity = null;

            var campaign = await GetCampaignAsync();

            if (campaign != null)
            {
                // The list is already filtered by campaign and type, so the checks below accept
                // its first entry.
                foreach (var historicalProductOrderData in await GetHistoricalOrderDataAsync())
                {
                    if (campaign.Equals(await historicalProductOrderData.GetCampaignAsync()))
                    {
                        if (historicalProductOrderData.ItemType.Equals(ItemType.Type))
                        {
                            historicalQuantity = historicalProductOrderData.Quantity * historicalProductOrderData.EachedPerUoM;
                            // Only the first match counts; quantities of later matches are not
                            // added.
                            break;
                        }
                    }
                }
            }

            return historicalQuantity;
        }
    }
}
