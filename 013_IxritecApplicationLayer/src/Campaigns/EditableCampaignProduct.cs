/*
 * An editable campaign product row that backs one order item in an order draft. The order item is
 * created only once a non-zero quantity and a unit are known. Quantity and unit changes are then
 * written into it on the custom task scheduler, and each change is reported through the
 * constructor's callbacks. The row subscribes to the draft's per-item price-changed event when it
 * is built, and Dispose removes that subscription. Budgets charged by the item are cached in
 * _actualBudgets and reloaded on price changes. Comparing the old and new budget sets decides
 * whether budget-validation listeners are notified, and the public events are posted to the UI
 * context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.Attributes;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Documents.Orders;
using Ixritec.ApplicationLayer.Infrastructure;
using Ixritec.ApplicationLayer.Products;
using Ixritec.BusinessLayer.Budgets;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Documents.Orders;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Campaigns;
using EditableOrderItem = Ixritec.BusinessLayer.Documents.Orders.EditableOrderItem;
using ValidationResultType = Ixritec.ApplicationLayer.Infrastructure.ValidationResultType;

namespace Ixritec.ApplicationLayer.Campaigns
{
    public class EditableCampaignProduct : ReadOnlyCampaignProduct
    {
        #region Private Fields

        private readonly EditableOrderDraft _editableOrderDraft;
        /// <summary>
        /// List owned by the caller; items created here are appended to it so the caller sees the
        /// new row.
        /// </summary>
        private readonly List<EditableOrderItem> _editableOrderItems;
        private readonly BusinessLayer.Campaigns.CampaignProduct _campaignProduct;
        /// <summary>
        /// Awaited after every quantity or unit change and after an order item is created.
        /// </summary>
        private readonly Func<Task> _totalQuantityChanged;
        /// <summary>
        /// Receives the union of the budgets charged before and after a price change.
        /// </summary>
        private readonly Func<List<Budget>, Task> _priceChanged;

        private EditableDeliveryScheduleListPresenter _editableDeliveryScheduleListPresenter;
        /// <summary>
        /// Distinct budgets, by PrimaryKey, taken from the item's budget spendings; null until
        /// first loaded.
        /// </summary>
        private List<Budget> _actualBudgets;
        /// <summary>
        /// Campaign budgets carrying availability statuses, matched by key in
        /// GetBudgetValidationAsync.
        /// </summary>
        private List<CampaignBudget> _actualAllCampaignBudgets;

        #endregion

        #region Construction

        internal EditableCampaignProduct(
            List<EditableOrderItem> editableOrderItems,
            EditableOrderItem editableOrderItem,
            EditableOrderDraft editableOrderDraft,
            BusinessLayer.Campaigns.CampaignProductGroup campaignProductGroup,
            BusinessLayer.Campaigns.CampaignProduct campaignProduct,
            List<CampaignBudget> actualCampaignBudgets,
            Func<Task> totalQuantityChanged,
            Func<List<Budget>, Task> priceChanged)
            : base(
                editableOrderItem,
                editableOrderDraft,
                campaignProductGroup,
                campaignProduct)

        {
            _editableOrderDraft = editableOrderDraft;
            _editableOrderItems = editableOrderItems;
            // This subscription must be balanced by Dispose, or the draft keeps this row alive and
            // keeps calling the handler.
            _editableOrderDraft.BlOrderDraft.PricesChangedOrderItem += HandleEditableOrderItemPricesChanged;
            _campaignProduct = campaignProduct;
            _totalQuantityChanged = totalQuantityChanged;
            _priceChanged = priceChanged;
            _actualAllCampaignBudgets = actualCampaignBudgets;
        }

        #endregion

        #region Public Events

        public event EventHandler ValueWithoutVATChanged;

        public event EventHandler UpdateQuantity;

        public event EventHandler BudgetValidationChanged;

        #endregion

        #region Public Properties

        public override bool IsReadOnly
        {
            get { return false; }
        }

        #endregion

        #region Public Methods

        public async Task SetQuantityAsync(decimal quantity)
        {
            // The limit is read from the MaxAllowedPropertyValueAttribute on the base Quantity
            // property; a value equal to the limit is accepted and anything above it throws.
            if (quantity <= typeof(ReadOnlyCampaignProduct).GetRuntimeProperty("Quantity").GetCustomAttribute<MaxAllowedPropertyValueAttribute>(false).MaxAllowedValue)
            {
                if (EditableOrderItem != null)
                {
                    // An unchanged quantity skips both the write and the total-quantity callback.
                    if (!quantity.Equals(EditableOrderItem.Quantity))
                    {
                        await CustomTaskScheduler.Schedule(() =>
                        {
                            EditableOrderItem.Quantity = quantity;
                        });

                        await RaiseQuantityChangedEventAsync();
                    }
                }
                else
                {
                    // Without an order item, one is created only if the quantity is non-zero and a
                    // unit is known; quantity 0 or a null unit creates nothing.
                    var prodQuantity = new decimal?(quantity);
                    var unit = await GetUnitAsync();
                    await CreateOrderItemIfNeededAsync(prodQuantity, unit);
                }

                // Stored on every in-range path, so a quantity entered before the unit is
                // remembered and later used by SetUnitAsync.
                Quantity = quantity;
            }

            else
            {
                throw new ArgumentOutOfRangeException("Quantity");
            }
        }

        public async Task<EditableDeliveryScheduleListPresenter> GetDeliveryScheduleListPresenterAsync()
        {
            // Reset on each call, so null is returned whenever the draft does not allow delivery
            // schedules.
            _editableDeliveryScheduleListPresenter = null;

            if (_editableOrderDraft.IsAllowedDeliverySchedule)
            {
                var editableDeliverySchedules = new List
                    <Ixritec.ApplicationLayer.Documents.Orders.EditableDeliverySchedule>();

                await CustomTaskScheduler.Schedule(() =>
                {
                    if (EditableOrderItem != null)
                    {
                        // Items are loaded before enumeration so the wrappers reflect the stored
                        // schedules.
                        EditableOrderItem.DeliverySchedules.LoadItems();

                        foreach (var editableDeliverySchedule in EditableOrderItem.DeliverySchedules)
                        {
                            editableDeliverySchedules.Add(new Ixritec.ApplicationLayer.Documents.Orders.EditableDeliverySchedule(_editableOrderDraft,
                                editableDeliverySchedule));
                        }
                    }
                });

                // The loader callback lets the presenter force creation of the order item, and
                // RaiseUpdateQuantity syncs Quantity after schedule edits; EditableOrderItem may
                // still be null here.
                _editableDeliveryScheduleListPresenter = new EditableDeliveryScheduleListPresenter(
                    _editableOrderDraft, editableDeliverySchedules, GetEditableDeliveryScheduleCollectionLoaded,
                    RaiseUpdateQuantity, EditableOrderItem);
            }

            return _editableDeliveryScheduleListPresenter;
        }

        public async Task SetUnitAsync(ProductPackage unit)
        {
            if (EditableOrderItem != null)
            {
                var currentUnit = await GetUnitAsync();

                // Both-null counts as no change; a null unit replacing a set one, or any unequal
                // unit, counts as a change.
                if ((unit == null && currentUnit != null) || (unit != null && !unit.Equals(currentUnit)))
                {
                    await CustomTaskScheduler.Schedule(() => { EditableOrderItem.Unit = unit?.BlProductPackage; });

                    await RaiseQuantityChangedEventAsync();
                }
            }
            else
            {
                // Uses the stored Quantity, so the item appears only if a non-zero quantity was
                // set earlier.
                await CreateOrderItemIfNeededAsync(Quantity, unit);
            }

            // The package is recorded even when no order item exists yet.
            SetProductPackage(unit);
        }

        /// <summary>
        /// Returns null if no matched budget is overspent, Warning if one only warns, and Error as
        /// soon as one errors; for statuses [Warning, Error] or [Error, Warning] the result is
        /// Error.
        /// </summary>
        public async Task<ValidationResultType?> GetBudgetValidationAsync()
        {
            ValidationResultType? isExceeded = null;
            // Uses the cached budgets and loads them only if none are cached yet.
            await SetActualBudgetsAsync(false);

            foreach (var actualBudget in _actualBudgets)
            {
                // Budgets of the item that are not in the campaign budget list are ignored.
                var actual = _actualAllCampaignBudgets.FirstOrDefault(x =>
                    x.Budget.BlBudget.PrimaryKey.Equals(actualBudget.PrimaryKey));

                if (actual != null)
                {
                    if (actual.AvailableStatus.Equals(Ixritec.ApplicationLayer.Budgets.BudgetAvailabilityStatus.OverspentWarning))
                    {
                        isExceeded = ValidationResultType.Warning;
                    }
                    else if (actual.AvailableStatus.Equals(Ixritec.ApplicationLayer.Budgets.BudgetAvailabilityStatus.OverspentError))
                    {
                        isExceeded = ValidationResultType.Error;
                        break;
                    }
                }
            }

            return isExceeded;
        }

        #endregion

        internal void Dispose()
        {
            // Must be called when the row is discarded, to detach from the draft's price event.
            _editableOrderDraft.BlOrderDraft.PricesChangedOrderItem -= HandleEditableOrderItemPricesChanged;
        }

        #region Private Methods

        private async Task CreateOrderItemIfNeededAsync(decimal? quantity, ProductPackage productPackage)
        {
            // All three conditions are required; an existing item is never replaced.
            if (EditableOrderItem == null && quantity.HasValue && quantity != decimal.Zero && productPackage != null)
            {
                await CreateEditableOrderItemAsync(quantity.Value, productPackage);
                await RaiseQuantityChangedEventAsync();
            }
        }

        private async Task CreateEditableOrderItemAsync(decimal quantity, ProductPackage productPackage)
        {
            await CustomTaskScheduler.Schedule(() =>
            {
                // The row is created from the campaign product with no codelist item.
                var objectData = new EditableOrderItemCreatingData(_campaignProduct, (CodelistItem) null,
                    productPackage?.BlProductPackage, quantity);

                var objectDataItems = new List
                    <EditableOrderItemCreatingData> {objectData};

                var createdItems = _editableOrderDraft.BlOrderDraft.OrderItems.AddNewOrderRows(objectDataItems);

                // A single creating-data entry is passed, so the first created row is this
                // product's item.
                EditableOrderItem = createdItems.First();
                _editableOrderItems.Add(EditableOrderItem);

                // Retargets an existing presenter so schedules edited before the item existed
                // attach to the new item.
                if (_editableDeliveryScheduleListPresenter != null)
                {
                    _editableDeliveryScheduleListPresenter.ChangeBlEditableOrderItem(EditableOrderItem);
                }
            });
        }

        private void RaiseValueWithoutVATChangedEvent()
        {
            // The handler is captured first so a later unsubscribe cannot null it before the UI
            // post runs.
            var handler = ValueWithoutVATChanged;

            if (handler != null)
            {
                ApplicationSessionContext.Instance.PostInUiContext(
                    () => handler(this, EventArgs.Empty));
            }
        }

        internal async Task RaiseUpdateQuantity()
        {
            // Pulls the quantity from the item, which delivery schedule edits may have changed.
            Quantity = EditableOrderItem != null ? EditableOrderItem.Quantity : Quantity;

            await RaiseQuantityChangedEventAsync();

            var handler = UpdateQuantity;

            if (handler != null)
            {
                ApplicationSessionContext.Instance.PostInUiContext(
                    () => handler(this, EventArgs.Empty));
            }
        }

        internal async Task RaiseIsBudgetExceededChanged(Budget changedBudget)
        {
            await SetActualBudgetsAsync(false);

            // A null budget notifies unconditionally; otherwise only when that budget is among
            // this item's budgets.
            if (changedBudget == null ||
                _actualBudgets.Exists(x => x.PrimaryKey.Equals(changedBudget.PrimaryKey)))
            {
                var handler = BudgetValidationChanged;

                if (handler != null)
                {
                    ApplicationSessionContext.Instance.PostInUiContext(
                        () => handler(this, EventArgs.Empty));
                }
            }
        }

        private async Task RaiseQuantityChangedEventAsync()
        {
            await _totalQuantityChanged();
        }

        private async void HandleEditableOrderItemPricesChanged(object sender, int i)
        {
            // The int is the internal id of the order item whose prices changed; other items are
            // ignored.
            if (EditableOrderItem != null && EditableOrderItem.OrderItemInternalId == i)
            {
                if (_editableOrderDraft != null && _editableOrderDraft.AutomaticValidation)
                {
                    // Waiting for pricing to finish makes the value and budget spendings read
                    // afterwards final.
                    await _editableOrderDraft.WaitForInternalPricingFinishedAsync();
                }

                RaiseValueWithoutVATChangedEvent();

                // Snapshot copy taken before the reload replaces _actualBudgets.
                var oldActualBudget =  _actualBudgets != null ? _actualBudgets.ToList() : new List<Budget>();

                await SetActualBudgetsAsync(true);

                // Notifies once if a budget was added or removed; for old {A,B} and new {B,C}, C
                // is new, so the first branch fires.
                if (_actualBudgets.Any(x => oldActualBudget.FirstOrDefault(y => y.PrimaryKey.Equals(x.PrimaryKey)) == null))
                {
                    await RaiseIsBudgetExceededChanged(null);
                }

               else if (oldActualBudget.Any(x => _actualBudgets.FirstOrDefault(y => y.PrimaryKey.Equals(x.PrimaryKey)) == null))
                {
                    await RaiseIsBudgetExceededChanged(null);
                }

                // Old budgets plus newly charged ones: {A,B} and {B,C} give {A,B,C}, so the
                // callback sees budgets both released and gained.
                var list = oldActualBudget.ToList();

                list.AddRange(_actualBudgets.Where(x =>
                    oldActualBudget.FirstOrDefault(y => y.PrimaryKey.Equals(x.PrimaryKey)) == null));

                await _priceChanged(list);
            }
        }

        private async Task SetActualBudgetsAsync(bool reload)
        {
            // The non-short-circuit | evaluates both operands, which gives the same result here;
            // reload forces a refresh.
            if (_actualBudgets == null | reload)
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    // Replaced inside the scheduled action, and left empty when no order item
                    // exists.
                    _actualBudgets = new List<Budget>();

                    if (EditableOrderItem != null)
                    {
                        var budgetSpendings = EditableOrderItem.GetBudgetSpendings();
                        budgetSpendings.LoadItems();

                        foreach (var budgetSpending in budgetSpendings)
                        {
                            // Several spendings may hit one budget; only the first per PrimaryKey
                            // is kept.
                            if (_actualBudgets.FirstOrDefault(x => x.PrimaryKey.Equals(budgetSpending.Budget.PrimaryKey)) == null)
                            {
                                _actualBudgets.Add(budgetSpending.Budget);
                            }
                        }
                    }
                });
            }
        }

        private async Task<EditableDeliveryScheduleCollection> GetEditableDeliveryScheduleCollectionLoaded()
        {
            // Creates the item with zero quantity, bypassing the non-zero rule so schedules can be
            // attached; the total-quantity callback is not raised here.
            if (EditableOrderItem == null)
            {
                var unit = await GetUnitAsync();
                await CreateEditableOrderItemAsync(decimal.Zero, unit);
            }

            await CustomTaskScheduler.Schedule(() =>
            {
                // Loads only once; later calls reuse the loaded collection.
                if (!EditableOrderItem.DeliverySchedules.IsLoaded)
                {
                    EditableOrderItem.DeliverySchedules.LoadItems();
                }
            });

            return EditableOrderItem.DeliverySchedules;
        }

        #endregion
    }
}
