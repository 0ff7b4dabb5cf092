/*
 * Wraps a campaign applied to an order draft and exposes its parts as read-only views.
 * GetCampaignConditionGroupsAsync and GetCampaignProductGroupsAsync each load the draft's order
 * items through a campaign-based filter on the custom scheduler. Each then loads the campaign's
 * groups, keeps only the groups that own at least one matching item with positive quantity, and
 * hands those items to the group views. DeleteAsync removes the applied campaign from the
 * business-layer draft, refreshes validation, clears the draft's cached product items and raises
 * change events.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Documents.Orders;
using Ixritec.BusinessLayer.Documents.Orders;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.ApplicationLayer.Campaigns
{
    public class ReadOnlyCampaignOrder
    {
        internal ReadOnlyCampaignOrder(Campaign campaign, EditableOrderDraft editableOrderDraft)
        {
            Campaign = campaign;
            EditableOrderDraft = editableOrderDraft;
        }
        
        /// <summary>
        /// Application-layer campaign; its BlCampaign drives the item filters and the group
        /// lookups.
        /// </summary>
        internal Campaign Campaign { get; }
        internal EditableOrderDraft EditableOrderDraft { get; }
        
        /// <summary>
        /// Returns the list of campaign condition groups that are applied in the order.
        /// </summary>
        /// <returns></returns>
        public async Task<CollectionPresenter<ReadOnlyCampaignConditionGroup>> GetCampaignConditionGroupsAsync()
        {
            CollectionPresenter<ReadOnlyCampaignConditionGroup> result = null;
            
            await CustomTaskScheduler.Schedule(() =>
            {
                // The draft's shared item collection is loaded through a filter built from this
                // campaign, using a default product sorting.
                var blOrderItems = EditableOrderDraft.BlOrderDraft.OrderItems;
                var blSorting = new OrderProductSortingBuilder();
                var blFilter = new OrderItemCollectionFilterBuilder();
                blFilter.FilerOrderItemsWhereCampaignConditionProductsIsInCampaign(Campaign.BlCampaign);
                blOrderItems.LoadItems(blFilter, blSorting);
                
                var blCampaignConditionGroups = Campaign.BlCampaign.CampaignConditionGroups;
                blCampaignConditionGroups.LoadItems();
                
                var campaignConditionGroups = new List<ReadOnlyCampaignConditionGroup>();
                
                foreach (var campaignConditionGroup in blCampaignConditionGroups)
                {
                    // The Where clauses run in order for each item. Items without a type are
                    // dropped before Type.Type is read, and only campaign-product items reach the
                    // cast. Survivors must then have positive quantity, a condition group, and
                    // that group's internal id equal to the current group's.
                    var editableOrderItemsLoaded = blOrderItems
                        .Where(x => x.Type != null)
                        .Where(x => x.Type.Type.Equals(OrderItemTypeType.CampaignProduct))
                        .Where(x => x.Quantity > 0)
                        .Where(x => ((OrderCampaignConditionItemType)x.Type).CampaignConditionGroup != null)
                        .Where(x =>
                            ((OrderCampaignConditionItemType)x.Type).CampaignConditionGroup
                            .CampaignConditionGroupInternalId ==
                            campaignConditionGroup.CampaignConditionGroupInternalId).ToList();
                    
                    // Groups with no qualifying item are skipped, so a campaign with no such items
                    // in the order yields an empty presenter.
                    if (editableOrderItemsLoaded.Any())
                    {
                        // Create is called inside the scheduled lambda, as its scheduler attribute
                        // requires.
                        campaignConditionGroups.Add(ReadOnlyCampaignConditionGroup.Create(Campaign,
                            EditableOrderDraft,
                            campaignConditionGroup,
                            editableOrderItemsLoaded));
                    }
                }
                
                // Set inside the lambda and returned after the await, so the caller sees it only
                // once loading has finished.
                result = new CollectionPresenter<ReadOnlyCampaignConditionGroup>(campaignConditionGroups);
            });
            
            return result;
        }
        
        /// <summary>
        /// Returns a list of campaign product groups contained in the campaign. If the order does not contain campaign
        /// products, the method returns an empty list.
        /// </summary>
        /// <returns></returns>
        public async Task<CollectionPresenter<ReadOnlyCampaignProductGroup>> GetCampaignProductGroupsAsync()
        {
            CollectionPresenter<ReadOnlyCampaignProductGroup> result = null;
            
            await CustomTaskScheduler.Schedule(() =>
            {
                var blOrderItems = EditableOrderDraft.BlOrderDraft.OrderItems;
                var blSorting = new OrderProductSortingBuilder();
                var blFilter = new OrderItemCollectionFilterBuilder();
                blFilter.FilerOrderItemsWhereCampaignProductsIsInCampaign(Campaign.BlCampaign);
                blOrderItems.LoadItems(blFilter, blSorting);
                
                var campaignProductGroups = new List<ReadOnlyCampaignProductGroup>();
                
                var blCampaignProductGroups = Campaign.BlCampaign.CampaignProductGroups;
                blCampaignProductGroups.LoadItems();
                
                foreach (var campaignProductGroup in blCampaignProductGroups)
                {
                    // Same filtering as for condition groups, but the cast is to
                    // OrderCampaignItemType and the match is on the campaign product group id.
                    var editableOrderItemsLoaded = blOrderItems
                        .Where(x => x.Type != null)
                        .Where(x => x.Type.Type.Equals(OrderItemTypeType.CampaignProduct))
                        .Where(x => x.Quantity > 0)
                        .Where(x => ((OrderCampaignItemType)x.Type).CampaignProductGroup != null)
                        .Where(x =>
                            ((OrderCampaignItemType)x.Type).CampaignProductGroup.CampaignProductGroupInternalId ==
                            campaignProductGroup.CampaignProductGroupInternalId).ToList();
                    
                    if (editableOrderItemsLoaded.Any())
                    {
                        // The product group receives the business-layer campaign, whereas the
                        // condition group is given the application-layer one.
                        campaignProductGroups.Add(ReadOnlyCampaignProductGroup.Create(Campaign.BlCampaign,
                            EditableOrderDraft,
                            campaignProductGroup,
                            editableOrderItemsLoaded));
                    }
                }
                
                result = new CollectionPresenter<ReadOnlyCampaignProductGroup>(campaignProductGroups);
            });
            
            return result;
        }
        
        /// <summary>
        /// Deletes all campaign products from the order regardless of the specified campaign group.
        /// </summary>
        /// <returns></returns>
        public async Task DeleteAsync()
        {
            await CustomTaskScheduler.Schedule(() =>
            {
                // Business-layer removal and validation refresh run inside the scheduled work; the
                // steps after the await run outside it.
                EditableOrderDraft.BlOrderDraft.DeleteAppliedCampaign(Campaign.BlCampaign);
                EditableOrderDraft.RefreshValidation();
            });
            
            // The cached product items are cleared first, followed by the product events, then the
            // applied-campaign event, and finally the campaign's total quantity event.
            EditableOrderDraft.ClearProductItems();
            EditableOrderDraft.RaiseProductsChangedEvents();
            EditableOrderDraft.RaiseAppliedCampaignChangedEvent(Campaign);
            Campaign.RaiseTotalQuantityChangedEvent();
        }
    }
}
