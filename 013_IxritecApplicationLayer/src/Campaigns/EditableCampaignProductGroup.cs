/*
 * Wraps a business-layer campaign product group inside an order being edited. It works out how
 * much of the group is ordered, how much remains under the campaign limits, and a status taken
 * from those two figures. The ordered amount is summed from the shared list of editable order
 * items that belong to this group, counted in the group's minimal package unit. Remaining amounts
 * and status branch on IsMultiplicatedCampaign: multiplicated campaigns scale the group maximum by
 * the uses the list presenter allows, while others use the draft's maximal scale quantity. Product
 * rows are rebuilt on every GetCampaignProductsAsync call from the stored filters and sorting, and
 * editable rows call back here so quantity and price changes reach the presenter callbacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Documents.Orders;
using Ixritec.BusinessLayer.Campaigns;
using Ixritec.BusinessLayer.Documents.Orders;
using Ixritec.ApplicationLayer.Core.Attributes;
using Ixritec.BusinessLayer.Budgets;
using EditableOrderItem = Ixritec.BusinessLayer.Documents.Orders.EditableOrderItem;

namespace Ixritec.ApplicationLayer.Campaigns
{
    public class EditableCampaignProductGroup : ReadOnlyCampaignProductGroup
    {
        private readonly Campaign _campaign;
        /// <summary>
        /// The same draft is passed to the base class and to every product row built here, so all
        /// of them read one order.
        /// </summary>
        private readonly EditableOrderDraft _editableOrderDraft;
        private readonly BusinessLayer.Campaigns.CampaignProductGroup _blCampaignProductGroup;
        /// <summary>
        /// This list reference is shared with the base class and with every
        /// EditableCampaignProduct, so all of them work on one collection of order items.
        /// </summary>
        private readonly List<EditableOrderItem> _editableOrderItems;
        private readonly EditableCampaignProductListPresenter _editableCampaignProductListPresenter;
        /// <summary>
        /// Awaited first in RaiseTotalQuantityChangedEvent, before the TotalQuantityChanged event
        /// is posted; when it is null, that step is skipped.
        /// </summary>
        private readonly Func<EditableCampaignProductGroup, Task> _totalQuantityChanged;
        private readonly Func<List<Ixritec.BusinessLayer.Budgets.Budget>, Task> _priceChanged;

        /// <summary>
        /// Stays null until the first GetCampaignProductsAsync call and is replaced on each later
        /// call.
        /// </summary>
        private List<CampaignOrderProduct> _campaignProducts;
        private CampaignProductSortingBuilder _sortingBuilder;
        /// <summary>
        /// Handed unchanged to each EditableCampaignProduct when the rows are rebuilt.
        /// </summary>
        private List<CampaignBudget> _actualCampaignBudgets;

        /// <summary>
        /// Private, so instances come from the internal Create factory.
        /// </summary>
        private EditableCampaignProductGroup(EditableCampaignProductListPresenter editableCampaignProductListPresenter,
                                             Campaign campaign,
                                             EditableOrderDraft editableOrderDraft,
                                             BusinessLayer.Campaigns.CampaignProductGroup campaignProductGroup, 
                                             List<EditableOrderItem> editableOrderItems,
                                             List<CampaignBudget> actualCampaignBudgets,
                                             Func<EditableCampaignProductGroup, Task> totalQuantityChanged,
                                             Func<List<Ixritec.BusinessLayer.Budgets.Budget>, Task> priceChanged)
            : base(campaign.BlCampaign, editableOrderDraft, campaignProductGroup, editableOrderItems)
        {
            _campaign = campaign;
            _editableOrderDraft = editableOrderDraft;
            _blCampaignProductGroup = campaignProductGroup;
            _editableOrderItems = editableOrderItems;
            _editableCampaignProductListPresenter = editableCampaignProductListPresenter;
            _totalQuantityChanged = totalQuantityChanged;
            _priceChanged = priceChanged;
            _actualCampaignBudgets = actualCampaignBudgets;
        }

        public event EventHandler TotalQuantityChanged;
        public event EventHandler StatusChanged;

        /// <summary>
        /// Returns the list built by the last GetCampaignProductsAsync call, or null if it has not
        /// run yet.
        /// </summary>
        internal List<CampaignOrderProduct> ActualCampaignProducts { get => _campaignProducts; }

        /// <summary>
        /// /unit je čislo je minimálna jednotka danej campaign / v jej balení
        /// </summary>
        public async Task<decimal?> GetTotalQuantityAsync()
        {
            decimal? result = null;

            // With no unit name the result stays null, meaning no total; otherwise it starts at 0,
            // even when no item matches.
            string packageMinName = UnitName;
            if (packageMinName is not null)
                await CustomTaskScheduler.Schedule(() =>
                {
                    result = 0;
                    // Counts only items typed as campaign products whose group internal id equals
                    // this group's; untyped items and items of other groups are skipped.
                    foreach (var editableOrderItem in _editableOrderItems.Where(x => x.Type != null && x.Type.Type.Equals(OrderItemTypeType.CampaignProduct) && ((OrderCampaignItemType)x.Type).CampaignProductGroup != null && ((OrderCampaignItemType)x.Type).CampaignProductGroup.CampaignProductGroupInternalId == _blCampaignProductGroup.CampaignProductGroupInternalId).ToList())
                    {
                        var packageCollection = editableOrderItem.Product.GetAllPackages();
                        // Packages are loaded on demand, inside the scheduled work, before the
                        // lookup by name.
                        if (!packageCollection.IsLoaded)
                            packageCollection.LoadItems();

                        var minProductPackage = packageCollection.FirstOrDefault(x => x.Name == packageMinName);

                        // Quantity times unit Qty, divided by the minimal package Qty; e.g. 3
                        // units of Qty 12 against a package of Qty 4 adds 9. Items with no unit,
                        // or no package named UnitName, add 0.
                        result += editableOrderItem.Unit != null && minProductPackage != null ? (editableOrderItem.Quantity * editableOrderItem.Unit.Qty) / minProductPackage.Qty : 0;
                    }
                });

            if (result != null)
                result = Math.Floor((decimal)result * 1000) / 1000;

            return result;
        }

        public async Task<decimal?> GetRemainingAsync()
        {
            decimal? remaining = null;

            // In the multiplicated branch a null group MaximalQuantity leaves the result null.
            if (IsMultiplicatedCampaign())
            {
                var maximalQuantity = _blCampaignProductGroup.MaximalQuantity;
                if (maximalQuantity.HasValue)
                {
                    switch (_campaign.BlCampaign.FulfillmentUsageType)
                    {
                        case CampaignFulfillmentUsageType.OneGroup:
                            // OneGroup ceiling: maximal number of uses (null counts as 0) times
                            // MaximalQuantity.
                            var maximalNumberOfUses = await _editableCampaignProductListPresenter.GetMaximalNumberOfUsesAsync();
                            remaining = (maximalNumberOfUses ?? 0) * MaximalQuantity;
                            break;
                        case CampaignFulfillmentUsageType.AllGroups:
                            var usedMultiplications = await _editableCampaignProductListPresenter.GetUsedMultiplicationsAsync();
                            var maximalNumberOfUsesMultigroup = await _editableCampaignProductListPresenter.GetMaximalNumberOfUsesAsync();
                            int maximalQuantityMultigroup = maximalNumberOfUsesMultigroup ?? 0;

                            int usedGroup = 0;
                            await CustomTaskScheduler.Schedule(() => usedGroup = _editableOrderDraft.BlOrderDraft.GetNumberOfUsesPerGroup(_campaign.BlCampaign, _blCampaignProductGroup));

                            // Uses already made in this group are taken out of the used
                            // multiplications, floored at 0; e.g. 5 used overall with 2 in this
                            // group leaves 3.
                            usedMultiplications = usedMultiplications >= usedGroup ? usedMultiplications - usedGroup : 0;

                            // Continuing the example, 4 allowed uses give (4 − 3) ×
                            // MaximalQuantity.
                            remaining = (maximalQuantityMultigroup - usedMultiplications) * MaximalQuantity;
                            break;
                    }

                    // Any other FulfillmentUsageType leaves remaining null, and the lifted
                    // subtraction below then stays null.
                    var maxRemaining = remaining;
                    var totalCount = await GetTotalQuantityAsync();

                    // Goes negative when the ordered total exceeds the ceiling, which
                    // GetStatusAsync reports as GroupLimitExceeded; a null total makes it null.
                    remaining = maxRemaining - totalCount;
                    remaining = remaining != null ? Math.Floor((decimal)remaining * 1000) / 1000 : null;
                }
            }
            else
            {
                // Not rounded here; the ceiling is the scale quantity or 0, so only a null total
                // yields null.
                var maxRemaining = await GetMaximalRemainingAsync();
                var totalRemaining = await GetTotalQuantityAsync();

                remaining = maxRemaining - totalRemaining;
            }

            return remaining;
        }

        public async Task<decimal?> GetMaximalRemainingAsync()
        {
            decimal? result = null;

            if (IsMultiplicatedCampaign())
            {
                var maximalQuantity = _blCampaignProductGroup.MaximalQuantity;
                if (maximalQuantity.HasValue)
                {
                    // Ignores FulfillmentUsageType and uses already made: maximal uses (null as 0)
                    // times MaximalQuantity.
                    var usedMultiplications = await _editableCampaignProductListPresenter.GetMaximalNumberOfUsesAsync();
                    int maximalNumberOfUses = usedMultiplications ?? 0;
                    result = maximalNumberOfUses * MaximalQuantity;
                }
            }
            else
            {
                // A missing scale quantity becomes 0, so this branch never returns null.
                var maxActualCampaignQuantity = await GetMaxScaleQuantityAsync();
                result = maxActualCampaignQuantity ?? 0;
            }

            return result;
        }

        public async Task<EditableCampaignProductGroupStatus> GetStatusAsync()
        {
            // Stays Available unless a case below lowers it; a null remaining also leaves it
            // Available.
            var result = EditableCampaignProductGroupStatus.Available;

            if (IsMultiplicatedCampaign())
            {
                switch (_campaign.BlCampaign.FulfillmentUsageType)
                {
                    case CampaignFulfillmentUsageType.OneGroup:
                        var remaining = await GetRemainingAsync();
                        if (remaining != null)
                        {
                            // A negative remaining means this group is over its limit; exactly 0
                            // means nothing more can be ordered.
                            if (remaining < 0)
                                result = EditableCampaignProductGroupStatus.GroupLimitExceeded;
                            else if (remaining == 0)
                                result = EditableCampaignProductGroupStatus.Unavailable;
                        }

                        break;
                    case CampaignFulfillmentUsageType.AllGroups:
                        var usedMultiplications = await _editableCampaignProductListPresenter.GetUsedMultiplicationsAsync();
                        var maximalNumberOfUses = await _editableCampaignProductListPresenter.GetMaximalNumberOfUsesAsync();
                        int maximalQuantity = maximalNumberOfUses ?? 0;

                        // Used multiplications are compared with the allowed maximum, with null
                        // treated as 0. If used is greater, the status is TotalLimitExceeded for
                        // every group. If used is lower, the status stays Available.
                        if (usedMultiplications > maximalQuantity)
                            result = EditableCampaignProductGroupStatus.TotalLimitExceeded;
                        else if (usedMultiplications == maximalQuantity)
                        {
                            var remainingCount = await GetRemainingAsync();

                            decimal? remainingMultiplications = remainingCount;
                            int usedGroup = 0;
                            await CustomTaskScheduler.Schedule(() => usedGroup = _editableOrderDraft.BlOrderDraft.GetNumberOfUsesPerGroup(_campaign.BlCampaign, _blCampaignProductGroup));

                            // When all uses are taken, the group becomes Unavailable if it has
                            // nothing left or has no uses in the draft; e.g. 2 allowed, 2 used, 0
                            // here gives Unavailable.
                            if (remainingMultiplications == 0 || usedGroup == 0)
                                result = EditableCampaignProductGroupStatus.Unavailable;
                        }
                        break;
                }
            }
            else
            {
                var remaining = await GetRemainingAsync();
                if (remaining != null)
                {
                    if (remaining < 0)
                        result = EditableCampaignProductGroupStatus.GroupLimitExceeded;
                    else if (remaining == 0)
                        result = EditableCampaignProductGroupStatus.Unavailable;
                }
            }

            return result;
        }

        public async Task<CollectionPresenter<CampaignOrderProduct>> GetCampaignProductsAsync()
        {
            CollectionPresenter<CampaignOrderProduct> result = null;

            // Editable rows from the previous load are disposed before rebuilding; the cast
            // expects every non-read-only row to be an EditableCampaignProduct.
            if (_campaignProducts != null)
            {
                foreach (var campaignProduct in _campaignProducts.Where(x => !x.IsReadOnly).Select(x => (EditableCampaignProduct)x))
                {
                    campaignProduct.Dispose();
                }
            }

            // Falls back to a new filter builder when none was set; the sorting builder is passed
            // even if null.
            var filterBuilder = _filterBuilder ?? new CampaignProductCollectionFilterBuilder();
            await CustomTaskScheduler.Schedule(() =>
            {
                _campaignProducts = new List<CampaignOrderProduct>();
                var blCampaignProducts = _blCampaignProductGroup.CampaignProducts;
                // The row order follows the items loaded here under the filter and sorting
                // builders.
                blCampaignProducts.LoadItems(filterBuilder, _sortingBuilder);

                foreach (var campaignProduct in blCampaignProducts)
                {
                    // Takes the first order item for the same product internal id, which is null
                    // when the product is not in the order.
                    var orderItem = _editableOrderItems.FirstOrDefault(x => x.Product.ProductInternalId.Equals(campaignProduct.ProductInternalId));
                    // Orderable products get editable rows wired to this group's quantity and
                    // price handlers; the rest get read-only rows.
                    if (campaignProduct.IsOrderable)
                        _campaignProducts.Add(new EditableCampaignProduct(_editableOrderItems, orderItem, _editableOrderDraft, _blCampaignProductGroup,
                                                                          campaignProduct, _actualCampaignBudgets,
                                                                          () => RaiseTotalQuantityChangedEvent(),
                                                                          (budgetsChanged) => RaisePriceChangedEvent(budgetsChanged)));
                    else
                        _campaignProducts.Add(new ReadOnlyCampaignProduct(orderItem, _editableOrderDraft, _blCampaignProductGroup, campaignProduct));
                }

                // Set inside the scheduled work; the method returns it only after that work has
                // finished.
                result = new CollectionPresenter<CampaignOrderProduct>(_campaignProducts);
            });

            return result;
        }

        internal void SetFiltersAndSortings(CampaignProductCollectionFilterBuilder filterBuilder, CampaignProductSortingBuilder sortingBuilder, bool withChangedEvents)
        {
            // Stored for the next GetCampaignProductsAsync call; nothing is reloaded here.
            _filterBuilder = filterBuilder;
            _sortingBuilder = sortingBuilder;

            if (withChangedEvents)
                RaiseProductsChangedEvents();
        }

        internal void Dispose()
        {
            // Disposes editable rows but keeps the list, so ActualCampaignProducts still returns
            // it.
            if (_campaignProducts != null)
            {
                foreach (var campaignProduct in _campaignProducts.Where(x => !x.IsReadOnly).Select(x => (EditableCampaignProduct)x))
                {
                    campaignProduct.Dispose();
                }
            }
        }

        internal void RaiseStatusChangedEvent()
        {
            // The handler is copied to a local before the null check, and its call is posted to
            // the UI context.
            var statusChangedEvent = StatusChanged;
            if (statusChangedEvent != null)
                ApplicationSessionContext.Instance.PostInUiContext(() => statusChangedEvent(this, EventArgs.Empty));
        }

        [SchedulerInvocationRequired]
        internal static EditableCampaignProductGroup Create(EditableCampaignProductListPresenter editableCampaignProductListPresenter,
                                                            Campaign campaign,
                                                            EditableOrderDraft editableOrderDraft,
                                                            BusinessLayer.Campaigns.CampaignProductGroup campaignProductGroup, 
                                                            List<EditableOrderItem> editableOrderItems,
                                                            List<CampaignBudget> actualCampaignBudgets,
                                                            Func<EditableCampaignProductGroup, Task> totalQuantityChanged,
                                                            Func<List<Ixritec.BusinessLayer.Budgets.Budget>, Task> priceChanged)
        {
            // Only forwards its arguments to the private constructor.
            return new EditableCampaignProductGroup(editableCampaignProductListPresenter, campaign, editableOrderDraft, campaignProductGroup, editableOrderItems, actualCampaignBudgets, totalQuantityChanged, priceChanged);
        }

        private async Task RaiseTotalQuantityChangedEvent()
        {
            // The presenter callback is awaited first; the event is then posted to the UI context
            // without waiting for its handlers.
            if (_totalQuantityChanged != null)
                await _totalQuantityChanged(this);

            var totalQuantityChangedEvent = TotalQuantityChanged;
            if (totalQuantityChangedEvent != null)
                ApplicationSessionContext.Instance.PostInUiContext(() => totalQuantityChangedEvent(this, EventArgs.Empty));
        }

        private async Task RaisePriceChangedEvent(List<Ixritec.BusinessLayer.Budgets.Budget> budgetsChanged)
        {
            // Only forwards the changed budgets to the callback; no event is raised here.
            if (_priceChanged != null)
                await _priceChanged(budgetsChanged);
        }

        private async Task<int?> GetMaxScaleQuantityAsync()
        {
            int? result = null;
            // Asks the draft for the maximal actual scale quantity of this campaign and of the
            // group's scale group; null when the draft returns null.
            await CustomTaskScheduler.Schedule(() => result = _editableOrderDraft.BlOrderDraft.GetMaxActualScaleQuantity(_campaign.BlCampaign, _blCampaignProductGroup.ScaleCampaignGroup));
            return result;
        }
    }
}
