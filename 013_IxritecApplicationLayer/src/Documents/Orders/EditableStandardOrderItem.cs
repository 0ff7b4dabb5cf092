/*
 * Presents a standard business-layer order item and lets callers change its quantity and unit,
 * view its delivery schedules and look up previous orders of the same standard type. In quick
 * order mode with allowed delivery schedules and at least one schedule, a quantity is written to
 * the first schedule instead of to the item. After each write, the quantity or unit change
 * handlers run, followed by the change-status check. Historical data is filtered by standard type,
 * and the historical quantity is the first match's Quantity times EachedPerUoM.
 */
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core.Attributes;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Documents.Orders.Configurations;
using Ixritec.ApplicationLayer.Products;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using BusinessLayerDocumentsOrders = Ixritec.BusinessLayer.Documents.Orders;
using BusinessLayerProducts = Ixritec.BusinessLayer.Products;
using Campaigns = Ixritec.ApplicationLayer.Campaigns;
using Ixritec.BusinessLayer.Documents.Orders;

namespace Ixritec.ApplicationLayer.Documents.Orders
{
    public class EditableStandardOrderItem : EditableOrderItem
    {
        private readonly EditableOrderDraft _editableOrderDraft;

        /// <summary>
        /// Captured from the draft at construction. When it is null, the history methods see an
        /// empty list.
        /// </summary>
        private readonly EditableOrderDraftConfiguration _editableOrderDraftConfiguration;

        internal EditableStandardOrderItem(BusinessLayerDocumentsOrders.EditableOrderItem editableOrderItem,
                                    EditableOrderDraft editableOrderDraft,
                                    OrderConfiguration orderConfiguration) :
            base(editableOrderItem, editableOrderDraft, orderConfiguration)
        {
            _editableOrderDraft = editableOrderDraft;
            _editableOrderDraftConfiguration = editableOrderDraft.Configuration;
        }

        public override OrderItemTypeValue ItemType =>
            new OrderItemTypeValue(BlEditableOrderItem.Type, _editableOrderDraft, false);

        public CodelistItem Type => ItemType.StandardType;

        public async Task SetQuantityAsync(decimal quantity)
        {
            // The limit is read by reflection from MaxAllowedPropertyValueAttribute on
            // EditableOrderItem.Quantity, so that attribute must be present on the property.
            var maxAllowedQuantity = typeof(EditableOrderItem).GetRuntimeProperty("Quantity")
                .GetCustomAttribute<MaxAllowedPropertyValueAttribute>(false).MaxAllowedValue;

            // A value equal to the maximum is accepted. A larger value throws
            // ArgumentOutOfRangeException and nothing is written. No lower bound is checked here.
            if (quantity <= maxAllowedQuantity)
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    // LoadItems is called before Any, so the schedules are loaded as part of this
                    // check.
                    if (IsQuickOrderModeEnabled && _editableOrderDraft.IsAllowedDeliverySchedule &&
                        BlEditableOrderItem.DeliverySchedules.LoadItems().Any())
                    {
                        var deliverySchedule = BlEditableOrderItem.DeliverySchedules.First();
                        // The schedule, or the item in the else branch, is written only when the
                        // value differs, so setting an unchanged quantity leaves the business
                        // object untouched.
                        if (quantity.Equals(deliverySchedule.Quantity) == false)
                        {
                            deliverySchedule.Quantity = quantity;
                        }
                    }
                    else
                    {
                        if (quantity.Equals(BlEditableOrderItem.Quantity) == false)
                        {
                            BlEditableOrderItem.Quantity = quantity;
                        }
                    }
                });

                // Runs after the scheduled block completes, even when no value was written.
                ExecuteAfterQuantityChanged();
                await CheckIfChangeStatusChangedAsync();
            }
            else
            {
                throw new ArgumentOutOfRangeException("Quantity");
            }
        }

        public async Task SetUnitAsync(ProductPackage unit)
        {
            // Clearing an existing unit counts as a change. When both the new and the current unit
            // are null, nothing runs.
            var currentOrderItemUnit = await GetUnitAsync();
            if (((unit == null) && (currentOrderItemUnit != null)) ||
                ((unit != null) && (unit.Equals(currentOrderItemUnit) == false)))
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    BlEditableOrderItem.Unit = (unit != null) ? unit.BlProductPackage : null;
                });

                ExecuteAfterUnitChange();
                await CheckIfChangeStatusChangedAsync();
            }
        }

        /// <summary>
        /// Returns null when the draft does not allow delivery schedules. Otherwise it loads the
        /// schedules, wraps each one, and passes the loader and RaiseQuantityChanged as callbacks
        /// to the new presenter.
        /// </summary>
        public async Task<EditableDeliveryScheduleListPresenter> GetDeliveryScheduleListPresenterAsync()
        {
            EditableDeliveryScheduleListPresenter deliveryScheduleListPresenter = null;

            if (_editableOrderDraft.IsAllowedDeliverySchedule)
            {
                var editableDeliverySchedules = new List<EditableDeliverySchedule>();

                await CustomTaskScheduler.Schedule(() =>
                {
                    BlEditableOrderItem.DeliverySchedules.LoadItems();
                    foreach (var deliverySchedule in BlEditableOrderItem.DeliverySchedules)
                    {
                        editableDeliverySchedules.Add(new EditableDeliverySchedule(_editableOrderDraft, deliverySchedule));
                    }
                });

                deliveryScheduleListPresenter = new EditableDeliveryScheduleListPresenter(_editableOrderDraft,
                    editableDeliverySchedules, GetEditableDeliveryScheduleCollectionLoaded, RaiseQuantityChanged, BlEditableOrderItem);
            }

            return deliveryScheduleListPresenter;
        }

        public override async Task<CollectionPresenter<HistoricalProductOrderData>> GetHistoricalOrderDataAsync()
        {
            var historicalData = new List<HistoricalProductOrderData>();

            // A null configuration gives an empty collection, and so an empty result.
            var previousHistoricalOrderData = (_editableOrderDraftConfiguration != null) ? await _editableOrderDraftConfiguration.GetPreviousOrderedQuantitiesAsync(await base.GetProductAsync()) :
                                                                                    new CollectionPresenter<HistoricalProductOrderData>(new List<HistoricalProductOrderData>());

            foreach (var historicalProductOrderData in previousHistoricalOrderData)
            {
                var productTypeStandardItem = await historicalProductOrderData.GetItemTypeAsync();
                // When Type is null, entries without an item type match. Otherwise entries with an
                // equal type match.
                if (((Type == null) && (productTypeStandardItem == null)) ||
                    ((productTypeStandardItem != null) && productTypeStandardItem.Equals(Type)))
                {
                    historicalData.Add(historicalProductOrderData);
                }
            }

            return new CollectionPresenter<HistoricalProductOrderData>(historicalData);
        }

        /// <summary>
        /// Null Type returns null without a scan. For example, a first match with Quantity 2 and
        /// EachedPerUoM 6 returns 12.
        /// </summary>
        internal override async Task<decimal?> GetHistoricalQuantityAsync()
        {
            decimal? historicalQuantity = null;

            if (Type != null)
            {
                foreach (var historicalProductOrderData in await GetHistoricalOrderDataAsync())
                {
                    var historicalQuantityItemTypeStandard = await historicalProductOrderData.GetItemTypeAsync();

                    if (Type.Equals(historicalQuantityItemTypeStandard))
                    {
                        historicalQuantity = historicalProductOrderData.Quantity * historicalProductOrderData.EachedPerUoM;
                        break;
                    }
                }
            }

            return historicalQuantity;
        }

        /// <summary>
        /// Loads the schedules only if they are not yet loaded, then returns the business
        /// collection. The schedule presenter calls this method back.
        /// </summary>
        private async Task<EditableDeliveryScheduleCollection> GetEditableDeliveryScheduleCollectionLoaded()
        {
            await CustomTaskScheduler.Schedule(() =>
            {
                if (BlEditableOrderItem.DeliverySchedules.IsLoaded == false)
                {
                    BlEditableOrderItem.DeliverySchedules.LoadItems();
                }
            });

            return BlEditableOrderItem.DeliverySchedules;
        }

        /// <summary>
        /// The status check runs first, then the quantity is updated, and only then is
        /// QuantityChanged raised.
        /// </summary>
        private async Task RaiseQuantityChanged()
        {
            await CheckIfChangeStatusChangedAsync();
            UpdateQuantity();
            OnQuantityChanged();
        }
    }
}
