/*
 * Read-only view of one campaign product group applied to an order, holding the order items the
 * caller already matched to this group. ReadOnlyCampaignOrder builds it through Create while
 * running on the custom scheduler. GetCampaignProductsAsync loads the group's campaign products on
 * the scheduler. It pairs each product with the first loaded item that has the same product
 * internal id and positive quantity, and returns a ReadOnlyCampaignProduct for each pair.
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
    public class ReadOnlyCampaignProductGroup : CampaignProductGroup
    {
        private readonly EditableOrderDraft _editableOrderDraft;
        private readonly BusinessLayer.Campaigns.CampaignProductGroup _campaignProductGroup;
        /// <summary>
        /// Items the caller prefiltered to this group with positive quantity; the quantity check is
        /// repeated during matching.
        /// </summary>
        private readonly List<EditableOrderItem> _editableOrderItemsLoaded;
        
        protected ReadOnlyCampaignProductGroup(BusinessLayer.Campaigns.Campaign campaign,
            EditableOrderDraft editableOrderDraft,
            BusinessLayer.Campaigns.CampaignProductGroup campaignProductGroup,
            List<EditableOrderItem> editableOrderItemsLoaded) : base(campaign, editableOrderDraft,
            campaignProductGroup)
        {
            _editableOrderDraft = editableOrderDraft;
            _campaignProductGroup = campaignProductGroup;
            _editableOrderItemsLoaded = editableOrderItemsLoaded;
        }
        
        internal BusinessLayer.Campaigns.CampaignProductGroup BlCampaignProductGroup => _campaignProductGroup;
        
        /// <summary>
        /// ReadOnlyCampaignOrder calls this from within CustomTaskScheduler.Schedule, as the
        /// attribute requires.
        /// </summary>
        [SchedulerInvocationRequired]
        internal static ReadOnlyCampaignProductGroup Create(BusinessLayer.Campaigns.Campaign campaign,
            EditableOrderDraft editableOrderDraft,
            BusinessLayer.Campaigns.CampaignProductGroup campaignProductGroup,
            List<EditableOrderItem> editableOrderItemsLoaded)
        {
            return new ReadOnlyCampaignProductGroup(campaign, editableOrderDraft, campaignProductGroup,
                editableOrderItemsLoaded);
        }
        
        /// <summary>
        /// Returns a list of campaign products contained in the campaign group. If the order does not contain such
        /// campaign products, the method returns an empty list.
        /// </summary>
        /// <returns></returns>
        public async Task<CollectionPresenter<ReadOnlyCampaignProduct>> GetCampaignProductsAsync()
        {
            // Stays null until the scheduled work assigns it; the await ensures the assignment
            // happens before return unless loading throws.
            CollectionPresenter<ReadOnlyCampaignProduct> result = null;
            
            await CustomTaskScheduler.Schedule(() =>
            {
                var blCampaignProducts = _campaignProductGroup.CampaignProducts;
                blCampaignProducts.LoadItems();
                
                var campaignProducts = new List<ReadOnlyCampaignProduct>();

                foreach (var campaignProduct in blCampaignProducts)
                {
                    // Campaign products without a positive-quantity item are omitted, giving an
                    // empty presenter when none match. For example, a group with products A and B
                    // where only A has an item of quantity 3 returns one entry, for A.
                    var editableOrderItem = _editableOrderItemsLoaded.FirstOrDefault(x =>
                        x.Quantity > 0 && x.Product.ProductInternalId.Equals(campaignProduct.ProductInternalId));

                    if (editableOrderItem != null)
                    {
                        // Each product view shares this group's business-layer group and draft.
                        campaignProducts.Add(new ReadOnlyCampaignProduct(editableOrderItem, _editableOrderDraft,
                            _campaignProductGroup, campaignProduct));
                    }
                }
                
                result = new CollectionPresenter<ReadOnlyCampaignProduct>(campaignProducts);
            });
            
            return result;
        }
    }
}
