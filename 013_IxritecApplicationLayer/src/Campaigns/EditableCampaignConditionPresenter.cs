using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Campaigns.Data.Filters;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Documents.Orders;
using Ixritec.ApplicationLayer.Documents.Orders.Filters;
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
        private BusinessLayer.Campaigns.CampaignConditionProductCollectionFilterBuilder _filterBuilder;
        private BusinessLayer.Campaigns.CampaignProductSortingBuilder _sortingBuilder;
        private bool _wasFilterSet;
        private CollectionPresenter<OrderProductFilterBase> _currentGetFilters;

        internal EditableCampaignConditionPresenter(EditableCampaignOrder editableCampaignOrder)
        {
            _editableCampaignOrder = editableCampaignOrder;
            // The groups start sorted by product name until a sorting is chosen.
            _sortingBuilder = new BusinessLayer.Campaigns.CampaignProductSortingBuilder();
            _sortingBuilder.AddSortingByProductName(BusinessLayer.Infrastructure.SortingDirection.Ascending);
        }

        public event EventHandler AllMaxQuantityCampaignProductsChanged;

        public event EventHandler TotalQuantityChanged;

        public bool IsAnyFilterActive { get; set; }

        public async Task<CollectionPresenter<EditableCampaignConditionGroup>> GetCampaignConditionGroupsAsync()
        {
            DisposeGroups();
            // Filters must be in place before the groups are created, each group takes the
            // builders once below.
            await InitProductFiltersIfNecessaryAsync();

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

                    var group = EditableCampaignConditionGroup.Create(this, campaign, editableOrderDraft, blCampaignConditionGroup, groupOrderItems, GroupTotalQuantityChangedAsync);
                    group.SetFiltersAndSortings(_filterBuilder, _sortingBuilder, false);
                    _campaignConditionGroups.Add(group);
                }
            });

            return new CollectionPresenter<EditableCampaignConditionGroup>(_campaignConditionGroups);
        }

        public async Task<CollectionPresenter<OrderProductFilterBase>> GetAvailableProductFiltersAsync()
        {
            var filters = new List<OrderProductFilterBase>();
            await CustomTaskScheduler.Schedule(() =>
            {
                var settings = CampaignProductFilterSettings.Instance.GetFilters(CampaignProductFilterScreenType.CampaignWizardConditionProducts);
                filters.Add(new OrderableFromCampaignFilter(_editableCampaignOrder.EditableOrderDraft) { Value = settings.OrderableValue });
            });

            // Filters with nothing to choose are dropped; the first group load reuses this list.
            _currentGetFilters = new CollectionPresenter<OrderProductFilterBase>(filters.Where(x => x.HasAvailableItems).ToList());
            return _currentGetFilters;
        }

        public async Task SetProductFiltersAsync(IEnumerable<OrderProductFilterBase> filters)
        {
            // The orderable filter may be absent from the input, for example when it had no
            // available items. The choice is saved for this screen.
            var settingsValue = new CampaignProductFilterSettingsValue();
            var orderableFilter = (OrderableFromCampaignFilter)filters.FirstOrDefault(x => x.Type == OrderProductFilterType.OrderableFromCampaign);
            if (orderableFilter != null)
            {
                settingsValue.OrderableValue = orderableFilter.Value;
                CampaignProductFilterSettings.Instance.SetFilters(CampaignProductFilterScreenType.CampaignWizardConditionProducts, settingsValue);
            }
            await SetProductFilterInternalAsync(filters);
            SetGroupsFiltersAndSortings();
        }

        public Task<IEnumerable<IOrderProductSorting>> GetAvailableSortingsAsync()
        {
            return _editableCampaignOrder.GetAvailableSortingsAsync();
        }

        public void SetProductSorting(IOrderProductSorting orderProductSorting)
        {
            _sortingBuilder = _editableCampaignOrder.GetOrderSortingBuilder(orderProductSorting);
            SetGroupsFiltersAndSortings();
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

        /// <summary>
        /// Groups already loaded take the builders and tell their listeners to reload the products.
        /// </summary>
        private void SetGroupsFiltersAndSortings()
        {
            if (_campaignConditionGroups != null)
            {
                foreach (var group in _campaignConditionGroups)
                {
                    group.SetFiltersAndSortings(_filterBuilder, _sortingBuilder, true);
                }
            }
        }

        private async Task SetProductFilterInternalAsync(IEnumerable<OrderProductFilterBase> filters)
        {
            bool isAnyFilterActive = false;
            // A fresh builder each time, so filters from an earlier call never carry over.
            var filterBuilder = new BusinessLayer.Campaigns.CampaignConditionProductCollectionFilterBuilder();
            foreach (var filter in filters)
            {
                if (await filter.SetFilter(filterBuilder, _editableCampaignOrder.EditableOrderDraft.BlOrderDraft))
                {
                    isAnyFilterActive = true;
                }
            }

            IsAnyFilterActive = isAnyFilterActive;
            _filterBuilder = filterBuilder;
        }

        private async Task InitProductFiltersIfNecessaryAsync()
        {
            if (!_wasFilterSet)
            {
                await SetProductFilterInternalAsync(_currentGetFilters ?? await GetAvailableProductFiltersAsync());
                _wasFilterSet = true;
            }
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
