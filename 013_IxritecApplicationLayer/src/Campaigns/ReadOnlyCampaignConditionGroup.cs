/*
 * Presents one campaign condition group as already applied to an order, pairing the group's
 * condition products with order items the caller loaded. ReadOnlyCampaignOrder builds it through
 * the static Create factory and passes items already filtered to this group.
 * GetCampaignConditionProductsAsync loads the group's condition products on the custom scheduler.
 * It then wraps one ReadOnlyCampaignConditionProduct for each condition product that has a
 * matching item with positive quantity.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Attributes;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Documents.Orders;
using Ixritec.BusinessLayer.Campaigns;
using Ixritec.BusinessLayer.Documents.Orders;
using EditableOrderItem = Ixritec.BusinessLayer.Documents.Orders.EditableOrderItem;

namespace Ixritec.ApplicationLayer.Campaigns
{
    public class ReadOnlyCampaignConditionGroup : CampaignConditionGroup
    {
        private readonly Campaign _campaign;
        private readonly EditableOrderDraft _editableOrderDraft;
        private readonly BusinessLayer.Campaigns.CampaignConditionGroup _campaignConditionGroup;
        /// <summary>
        /// Order items belonging to this group; condition products are matched against this list by
        /// product internal id, not reloaded from the draft.
        /// </summary>
        private readonly List<EditableOrderItem> _editableOrderItemsLoaded;
        
        protected ReadOnlyCampaignConditionGroup(Campaign campaign, EditableOrderDraft editableOrderDraft,
            BusinessLayer.Campaigns.CampaignConditionGroup campaignConditionGroup,
            List<EditableOrderItem> editableOrderItemsLoaded) : base(campaign.BlCampaign, editableOrderDraft,
            campaignConditionGroup)
        {
            _campaign = campaign;
            _editableOrderDraft = editableOrderDraft;
            _campaignConditionGroup = campaignConditionGroup;
            _editableOrderItemsLoaded = editableOrderItemsLoaded;
        }
        
        /// <summary>
        /// Must run under the custom scheduler; ReadOnlyCampaignOrder calls it from inside
        /// CustomTaskScheduler.Schedule.
        /// </summary>
        [SchedulerInvocationRequired]
        internal static ReadOnlyCampaignConditionGroup Create(Campaign campaign, EditableOrderDraft editableOrderDraft,
            BusinessLayer.Campaigns.CampaignConditionGroup campaignConditionGroup,
            List<EditableOrderItem> editableOrderItemsLoaded)
        {
            return new ReadOnlyCampaignConditionGroup(campaign, editableOrderDraft, campaignConditionGroup,
                editableOrderItemsLoaded);
        }

        /// <summary>
        /// Returns a list of campaign condition group condition products contained in the order.
        /// </summary>
        /// <returns></returns>
        public async Task<CollectionPresenter<ReadOnlyCampaignConditionProduct>> GetCampaignConditionProductsAsync()
        {
            // Assigned inside the scheduled lambda and read only after the await completes.
            CollectionPresenter<ReadOnlyCampaignConditionProduct> result = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                var blCampaignConditionProducts = _campaignConditionGroup.CampaignConditionProducts;
                blCampaignConditionProducts.LoadItems();

                var campaignConditionProducts = new List<ReadOnlyCampaignConditionProduct>();

                foreach (var campaignConditionProduct in blCampaignConditionProducts)
                {
                    // The first match wins, so if two loaded items share a product id, only the
                    // first with positive quantity is paired. A condition product with no item, or
                    // only an item of quantity 0, is left out of the result.
                    var editableOrderItem = _editableOrderItemsLoaded.FirstOrDefault(x =>
                        x.Quantity > 0 && x.Product.ProductInternalId.Equals(campaignConditionProduct.ProductInternalId));

                    if (editableOrderItem != null)
                    {
                        // UnitName is inherited from the base group, and the campaign type travels
                        // with each product view.
                        campaignConditionProducts.Add(new ReadOnlyCampaignConditionProduct(editableOrderItem,
                            _editableOrderDraft,
                            campaignConditionProduct, UnitName,
                            _campaign.Type));
                    }
                }

                // An empty list still yields a presenter rather than null once the scheduled work
                // has run.
                result = new CollectionPresenter<ReadOnlyCampaignConditionProduct>(campaignConditionProducts);
            });

            return result;
        }
    }
}
