using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.BusinessLayer.Documents.Orders;
using Ixritec.BusinessLayer.Products;
using EditableOrderItem = Ixritec.BusinessLayer.Documents.Orders.EditableOrderItem;

namespace Ixritec.ApplicationLayer.Campaigns
{
    /// <summary>
    /// Presents the condition groups of a campaign being ordered. The order lines of the condition
    /// products are remembered as they were when the groups were first loaded, so the changes can
    /// be reverted.
    /// </summary>
    public class EditableCampaignConditionPresenter : IDisposable
    {
        private readonly EditableCampaignOrder _editableCampaignOrder;
        private List<EditableCampaignConditionGroup> _campaignConditionGroups;
        /// <summary>
        /// The condition lines with their quantity and unit at the first load; null before it.
        /// </summary>
        private List<Tuple<EditableOrderItem, decimal, BusinessLayer.Products.ProductPackage>> _originalOrderItems;

        internal EditableCampaignConditionPresenter(EditableCampaignOrder editableCampaignOrder)
        {
            _editableCampaignOrder = editableCampaignOrder;
        }

        public event EventHandler AllMaxQuantityCampaignProductsChanged;

        public event EventHandler TotalQuantityChanged;

        public async Task<CollectionPresenter<EditableCampaignConditionGroup>> GetCampaignConditionGroupsAsync()
        {
            DisposeGroups();

            var campaign = _editableCampaignOrder.Campaign;
            var editableOrderDraft = _editableCampaignOrder.EditableOrderDraft;

            await CustomTaskScheduler.Schedule(() =>
            {
                var orderItems = LoadCampaignConditionOrderItems();
                if (_originalOrderItems == null)
                {
                    _originalOrderItems = orderItems.Select(x => Tuple.Create(x, x.Quantity, x.Unit)).ToList();
                }

                var blCampaignConditionGroups = campaign.BlCampaign.CampaignConditionGroups;
                blCampaignConditionGroups.LoadItems();

                _campaignConditionGroups = new List<EditableCampaignConditionGroup>();
                foreach (var blCampaignConditionGroup in blCampaignConditionGroups)
                {
                    // Each group gets the lines of its own condition products; lines created later
                    // are added to that list by the products.
                    var groupOrderItems = orderItems.Where(x =>
                        ((OrderCampaignConditionItemType)x.Type).CampaignConditionGroup != null &&
                        ((OrderCampaignConditionItemType)x.Type).CampaignConditionGroup.CampaignConditionGroupInternalId == blCampaignConditionGroup.CampaignConditionGroupInternalId).ToList();

                    _campaignConditionGroups.Add(EditableCampaignConditionGroup.Create(this, campaign, editableOrderDraft, blCampaignConditionGroup, groupOrderItems, GroupTotalQuantityChangedAsync));
                }
            });

            return new CollectionPresenter<EditableCampaignConditionGroup>(_campaignConditionGroups);
        }

        public void Dispose()
        {
            DisposeGroups();
        }

        internal async Task<bool> LeastOneGroupReachedScaleAsync()
        {
            if (_campaignConditionGroups == null)
            {
                await GetCampaignConditionGroupsAsync();
            }

            foreach (var group in _campaignConditionGroups)
            {
                if (await group.GetActualScaleAsync() != null)
                {
                    return true;
                }
            }

            return false;
        }

        internal Task<bool> IsCustomerLimitReachedAsync()
        {
            return _editableCampaignOrder.IsCustomerLimitReachedAsync();
        }

        /// <summary>
        /// Lines of the product that are not campaign condition lines.
        /// </summary>
        internal async Task<List<EditableOrderItem>> GetOutsideCampaignItemsAsync(Product product)
        {
            var result = new List<EditableOrderItem>();

            await CustomTaskScheduler.Schedule(() =>
            {
                var filter = new OrderItemCollectionFilterBuilder();
                filter.FilterOrderItemsWhereProductIs(product);
                var orderItems = _editableCampaignOrder.EditableOrderDraft.BlOrderDraft.OrderItems;
                orderItems.LoadItems(filter);
                result.AddRange(orderItems.Where(x => x.Type == null || x.Type.Type != OrderItemTypeType.CampaignConditionProduct));
            });

            return result;
        }

        /// <summary>
        /// Lines added since the first load are removed, the others get back their quantity and unit.
        /// </summary>
        internal Task RevertChangesAsync()
        {
            return _editableCampaignOrder.RevertOrderItemsAsync(_originalOrderItems, LoadCampaignConditionOrderItems);
        }

        internal Task ClearItemsWithZeroQuantityAsync()
        {
            return _editableCampaignOrder.RemoveOrderItemsWithZeroQuantityAsync(LoadCampaignConditionOrderItems);
        }

        /// <summary>
        /// The maximum of the campaign changed through the given group, so the other groups are
        /// told to refresh their maximums too.
        /// </summary>
        internal void RaiseAllMaxQuantityCampaignProductsChangedEvent(EditableCampaignConditionGroup group, EditableCampaignConditionProduct product)
        {
            if (_campaignConditionGroups != null)
            {
                foreach (var otherGroup in _campaignConditionGroups.Where(x => x != group))
                {
                    otherGroup.RaiseMaxQuantityCampaignProductsChangedEvent();
                }
            }

            var handler = AllMaxQuantityCampaignProductsChanged;
            if (handler != null)
            {
                ApplicationSessionContext.Instance.PostInUiContext(() => handler(this, EventArgs.Empty));
            }
        }

        private Task GroupTotalQuantityChangedAsync(EditableCampaignConditionGroup group, EditableCampaignConditionProduct product)
        {
            var handler = TotalQuantityChanged;
            if (handler != null)
            {
                ApplicationSessionContext.Instance.PostInUiContext(() => handler(this, EventArgs.Empty));
            }

            return Task.FromResult(0);
        }

        private List<EditableOrderItem> LoadCampaignConditionOrderItems()
        {
            var filter = new OrderItemCollectionFilterBuilder();
            filter.FilerOrderItemsWhereCampaignConditionProductsIsInCampaign(_editableCampaignOrder.Campaign.BlCampaign);
            var orderItems = _editableCampaignOrder.EditableOrderDraft.BlOrderDraft.OrderItems;
            orderItems.LoadItems(filter, new BusinessLayer.Products.OrderProductSortingBuilder());

            return orderItems.Where(x => x.Type != null && x.Type.Type == OrderItemTypeType.CampaignConditionProduct).ToList();
        }

        private void DisposeGroups()
        {
            if (_campaignConditionGroups != null)
            {
                foreach (var group in _campaignConditionGroups)
                {
                    group.Dispose();
                }
            }
        }
    }
}
