/*
 * Builds the product groups of a campaign order from the draft's campaign product lines and keeps
 * the budget, filter and sorting state that the groups share. GetCampaignProductGroupsAsync
 * disposes the earlier groups and applies the filters on the first load only. It then, in
 * scheduled work, loads the lines, records them once for reverting, reloads the budgets and
 * creates one group per campaign product group with its own lines. Groups call back when their
 * quantity or prices change, and the presenter then refreshes group statuses and raises
 * TotalQuantityChanged on the UI context, or recalculates the affected budgets. Filter and sorting
 * changes replace the builders and push them to groups that are already loaded.
 */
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
using EditableOrderItem = Ixritec.BusinessLayer.Documents.Orders.EditableOrderItem;
using BLBudgets = Ixritec.BusinessLayer.Budgets;

namespace Ixritec.ApplicationLayer.Campaigns
{
    /// <summary>
    /// Presents the product groups of a campaign being ordered, with the budgets the campaign
    /// draws on. The order lines of the campaign products are remembered as they were when the
    /// groups were first loaded, so the changes can be reverted.
    /// </summary>
    public class EditableCampaignProductListPresenter : IDisposable
    {
        /// <summary>
        /// Source of the campaign, the order draft and the sorting, revert and cleanup operations
        /// this presenter delegates to.
        /// </summary>
        private readonly EditableCampaignOrder _editableCampaignOrder;
        /// <summary>
        /// Groups of the last load; null before the first load.
        /// </summary>
        private List<EditableCampaignProductGroup> _campaignProductGroups;
        /// <summary>
        /// The campaign product lines with their quantity and unit at the first load; null before it.
        /// </summary>
        private List<Tuple<EditableOrderItem, decimal, BusinessLayer.Products.ProductPackage>> _originalOrderItems;
        /// <summary>
        /// Null until the filters are first applied; handed to each group as it is.
        /// </summary>
        private BusinessLayer.Campaigns.CampaignProductCollectionFilterBuilder _filterBuilder;
        private BusinessLayer.Campaigns.CampaignProductSortingBuilder _sortingBuilder;
        /// <summary>
        /// Set once the first load has applied the filters, so later loads keep the current filter
        /// builder.
        /// </summary>
        private bool _wasFilterSet;
        /// <summary>
        /// The list last returned by GetAvailableProductFiltersAsync, reused so the first load
        /// applies the same filter objects the UI was given.
        /// </summary>
        private CollectionPresenter<OrderProductFilterBase> _currentGetFilters;

        internal EditableCampaignProductListPresenter(EditableCampaignOrder editableCampaignOrder)
        {
            _editableCampaignOrder = editableCampaignOrder;
            // This one list instance lives as long as the presenter; LoadCampaignBudgets clears
            // and refills it, so groups holding it see the new budgets.
            ActualCampaignBudgets = new List<CampaignBudget>();
            // The groups start sorted by product name until a sorting is chosen.
            _sortingBuilder = new BusinessLayer.Campaigns.CampaignProductSortingBuilder();
            _sortingBuilder.AddSortingByProductName(BusinessLayer.Infrastructure.SortingDirection.Ascending);
        }

        /// <summary>
        /// Raised on the UI context after any group's total quantity changes.
        /// </summary>
        public event EventHandler TotalQuantityChanged;

        /// <summary>
        /// The budgets of the campaign for the order; shared with the products, which read the
        /// amounts from it.
        /// </summary>
        internal List<CampaignBudget> ActualCampaignBudgets { get; }

        /// <summary>
        /// Set by SetProductFilterInternalAsync: true when at least one of the last applied filters
        /// added a condition.
        /// </summary>
        public bool IsAnyFilterActive { get; set; }

        public async Task<CollectionPresenter<EditableCampaignProductGroup>> GetCampaignProductGroupsAsync()
        {
            // The earlier groups are disposed before the new ones replace them.
            DisposeGroups();
            // Filters must be in place before the groups are created, each group takes the
            // builders once below.
            await InitProductFiltersIfNecessaryAsync();

            var campaign = _editableCampaignOrder.Campaign;
            var editableOrderDraft = _editableCampaignOrder.EditableOrderDraft;

            await CustomTaskScheduler.Schedule(() =>
            {
                var orderItems = LoadCampaignProductOrderItems();
                // The snapshot is taken only once, so reloads do not move the revert point;
                // quantity and unit are copied into the tuple because the line's own values change
                // afterwards.
                if (_originalOrderItems == null)
                {
                    _originalOrderItems = orderItems.Select(x => Tuple.Create(x, x.Quantity, x.Unit)).ToList();
                }

                // Budgets are filled before the groups are created, so each group gets the already
                // filled shared list.
                LoadCampaignBudgets();

                var blCampaignProductGroups = campaign.BlCampaign.CampaignProductGroups;
                blCampaignProductGroups.LoadItems();

                _campaignProductGroups = new List<EditableCampaignProductGroup>();
                foreach (var blCampaignProductGroup in blCampaignProductGroups)
                {
                    // A line belongs to a group when its campaign type names a group with the same
                    // internal id; lines whose type has no group go into none.
                    var groupOrderItems = orderItems.Where(x =>
                        ((OrderCampaignItemType)x.Type).CampaignProductGroup != null &&
                        ((OrderCampaignItemType)x.Type).CampaignProductGroup.CampaignProductGroupInternalId == blCampaignProductGroup.CampaignProductGroupInternalId).ToList();

                    var group = EditableCampaignProductGroup.Create(this, campaign, editableOrderDraft, blCampaignProductGroup,
                        groupOrderItems, ActualCampaignBudgets, GroupTotalQuantityChangedAsync, PriceChangedAsync);
                    // False here because the groups are new; SetGroupsFiltersAndSortings passes
                    // true to make existing groups reload.
                    group.SetFiltersAndSortings(_filterBuilder, _sortingBuilder, false);
                    _campaignProductGroups.Add(group);
                }
            });

            return new CollectionPresenter<EditableCampaignProductGroup>(_campaignProductGroups);
        }

        public async Task<CollectionPresenter<OrderProductFilterBase>> GetAvailableProductFiltersAsync()
        {
            var filters = new List<OrderProductFilterBase>();
            await CustomTaskScheduler.Schedule(() =>
            {
                // The value saved for this screen presets the orderable filter.
                var settings = CampaignProductFilterSettings.Instance.GetFilters(CampaignProductFilterScreenType.CampaignWizardProducts);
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
                // Saved only when the orderable filter is present; otherwise the earlier saved
                // value stays.
                CampaignProductFilterSettings.Instance.SetFilters(CampaignProductFilterScreenType.CampaignWizardProducts, settingsValue);
            }
            // The new builder must be in place before it is pushed to the groups.
            await SetProductFilterInternalAsync(filters);
            // With no groups loaded yet nothing is pushed; the next load takes the new builder.
            SetGroupsFiltersAndSortings();
        }

        public Task<IEnumerable<IOrderProductSorting>> GetAvailableSortingsAsync()
        {
            return _editableCampaignOrder.GetAvailableSortingsAsync();
        }

        public void SetProductSorting(IOrderProductSorting orderProductSorting)
        {
            // Groups not yet loaded pick up this sorting at the next load.
            _sortingBuilder = _editableCampaignOrder.GetOrderSortingBuilder(orderProductSorting);
            SetGroupsFiltersAndSortings();
        }

        public void Dispose()
        {
            DisposeGroups();
        }

        internal Task<int?> GetMaximalNumberOfUsesAsync()
        {
            return _editableCampaignOrder.GetMaximalNumberOfUsesAsync();
        }

        internal async Task<int> GetUsedMultiplicationsAsync()
        {
            int result = 0;
            // The lambda writes the captured result, which is read only after the scheduled work
            // has finished.
            await CustomTaskScheduler.Schedule(() => result = _editableCampaignOrder.EditableOrderDraft.BlOrderDraft.GetNumberOfUsesPerCampaign(_editableCampaignOrder.Campaign.BlCampaign));
            return result;
        }

        internal async Task<bool> IsAnyCampaignProductAsync()
        {
            bool result = false;
            // Lines with zero quantity do not count, so true means at least one line has a
            // quantity above zero.
            await CustomTaskScheduler.Schedule(() => result = LoadCampaignProductOrderItems().Any(x => x.Quantity > decimal.Zero));
            return result;
        }

        /// <summary>
        /// Lines added since the first load are removed, the others get back their quantity and unit.
        /// </summary>
        internal Task RevertChangesAsync()
        {
            // The loader is passed so the current lines are read at revert time; the snapshot is
            // null if the groups were never loaded.
            return _editableCampaignOrder.RevertOrderItemsAsync(_originalOrderItems, LoadCampaignProductOrderItems);
        }

        internal Task ClearItemsWithZeroQuantityAsync()
        {
            // The loader supplies the current campaign product lines when the cleanup runs.
            return _editableCampaignOrder.RemoveOrderItemsWithZeroQuantityAsync(LoadCampaignProductOrderItems);
        }

        private async Task GroupTotalQuantityChangedAsync(EditableCampaignProductGroup group)
        {
            // A change in one group can change the remaining quantity, and so the status, of all.
            if (_campaignProductGroups != null)
            {
                foreach (var campaignProductGroup in _campaignProductGroups)
                {
                    campaignProductGroup.RaiseStatusChangedEvent();
                }
            }

            // The handler is copied so a listener removed after the check cannot leave a null to
            // call.
            var handler = TotalQuantityChanged;
            if (handler != null)
            {
                // Posted rather than invoked, so the listeners run on the UI context.
                ApplicationSessionContext.Instance.PostInUiContext(() => handler(this, EventArgs.Empty));
            }

            // Awaiting a completed task keeps the method async though it does no asynchronous
            // work.
            await Task.FromResult(0);
        }

        /// <summary>
        /// New prices change the spendings, so the amounts of the given budgets are recalculated.
        /// </summary>
        private async Task PriceChangedAsync(List<BLBudgets.Budget> budgets)
        {
            await CustomTaskScheduler.Schedule(() =>
            {
                var blOrderDraft = _editableCampaignOrder.EditableOrderDraft.BlOrderDraft;
                // Spendings are read once and shared by all the budgets recalculated below.
                var budgetSpendings = blOrderDraft.GetBudgetSpendings(false);
                budgetSpendings.LoadItems();
                var spendings = budgetSpendings.ToList();

                // Only budgets whose business-layer primary key matches one of the given budgets
                // are recalculated; for example, given budget A with A and B in the list, B keeps
                // its amounts.
                foreach (var campaignBudget in ActualCampaignBudgets.Where(x => budgets.Any(y => y.PrimaryKey.Equals(x.Budget.BlBudget.PrimaryKey))))
                {
                    // The existing object is updated in place, so groups holding the shared list
                    // see the new amounts.
                    CampaignBudget.InitCampaignBudget(campaignBudget, _editableCampaignOrder.Campaign, blOrderDraft, campaignBudget.Budget.BlBudget, blOrderDraft.Commitment, spendings);
                    campaignBudget.RaiseAmountsChangedEvent();
                }
            });
        }

        private void LoadCampaignBudgets()
        {
            var blOrderDraft = _editableCampaignOrder.EditableOrderDraft.BlOrderDraft;
            var budgetSpendings = blOrderDraft.GetBudgetSpendings(false);
            budgetSpendings.LoadItems();
            var spendings = budgetSpendings.ToList();

            // Cleared and refilled rather than replaced, since the property has no setter and
            // groups hold this list.
            ActualCampaignBudgets.Clear();
            foreach (var budget in _editableCampaignOrder.Campaign.BlCampaign.GetBudgetsForOrder(blOrderDraft))
            {
                ActualCampaignBudgets.Add(CampaignBudget.Create(_editableCampaignOrder.Campaign, budget, blOrderDraft, blOrderDraft.Commitment, spendings));
            }
        }

        private List<EditableOrderItem> LoadCampaignProductOrderItems()
        {
            // The filter limits the loaded lines to campaign products of this campaign.
            var filter = new OrderItemCollectionFilterBuilder();
            filter.FilerOrderItemsWhereCampaignProductsIsInCampaign(_editableCampaignOrder.Campaign.BlCampaign);
            var orderItems = _editableCampaignOrder.EditableOrderDraft.BlOrderDraft.OrderItems;
            orderItems.LoadItems(filter, new BusinessLayer.Products.OrderProductSortingBuilder());

            // Lines without a type, and lines of any other type, are dropped.
            return orderItems.Where(x => x.Type != null && x.Type.Type == OrderItemTypeType.CampaignProduct).ToList();
        }

        /// <summary>
        /// Groups already loaded take the builders and tell their listeners to reload the products.
        /// </summary>
        private void SetGroupsFiltersAndSortings()
        {
            if (_campaignProductGroups != null)
            {
                foreach (var group in _campaignProductGroups)
                {
                    // True makes each group tell its listeners to reload the products.
                    group.SetFiltersAndSortings(_filterBuilder, _sortingBuilder, true);
                }
            }
        }

        private async Task SetProductFilterInternalAsync(IEnumerable<OrderProductFilterBase> filters)
        {
            // Starts false, so an empty filter list reports no active filter.
            bool isAnyFilterActive = false;
            // A fresh builder each time, so filters from an earlier call never carry over.
            var filterBuilder = new BusinessLayer.Campaigns.CampaignProductCollectionFilterBuilder();
            foreach (var filter in filters)
            {
                // SetFilter answers true when it added a condition; every filter is applied, even
                // after one is already active.
                if (await filter.SetFilter(filterBuilder, _editableCampaignOrder.EditableOrderDraft.BlOrderDraft))
                {
                    isAnyFilterActive = true;
                }
            }

            IsAnyFilterActive = isAnyFilterActive;
            // The builder is published only after all filters have been applied to it.
            _filterBuilder = filterBuilder;
        }

        private async Task InitProductFiltersIfNecessaryAsync()
        {
            if (!_wasFilterSet)
            {
                // Uses the list last given to the UI, else fetches the available filters, which
                // also stores them.
                await SetProductFilterInternalAsync(_currentGetFilters ?? await GetAvailableProductFiltersAsync());
                // Set only after the filters were applied, so a load that throws while applying
                // them retries on the next load.
                _wasFilterSet = true;
            }
        }

        private void DisposeGroups()
        {
            if (_campaignProductGroups != null)
            {
                foreach (var group in _campaignProductGroups)
                {
                    // The groups are disposed, but the list keeps referring to them until the next
                    // load replaces it.
                    group.Dispose();
                }
            }
        }
    }
}
