/*
 * Handles the part of a campaign order item that lies outside the campaign when that order item is
 * split over delivery schedules. GetDeliverySchedulesAsync loads the business order item's
 * delivery schedules once, on the custom task scheduler. It wraps each schedule in an
 * OrderItemOutsideCampaignDeliveryScheduleItem whose quantity is expressed in this object's Unit,
 * and all of these items share one repository. ApplyAsync walks that cached list, converts each
 * entered quantity back into the order item's unit, and subtracts it from the matching delivery
 * schedule or from the order item itself. GetDeliverySchedulesAsync must therefore run before
 * ApplyAsync.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Documents.Orders;
using Ixritec.ApplicationLayer.Products;
using Ixritec.BusinessLayer.Documents.Orders;
using EditableOrderItem = Ixritec.BusinessLayer.Documents.Orders.EditableOrderItem;

namespace Ixritec.ApplicationLayer.Campaigns
{
    public class OrderItemOutsideCampaignDeliverySchedule : OrderItemOutsideCampaign
    {
        readonly EditableOrderDraft _editableOrderDraft;
        readonly EditableCampaignConditionProduct _editableCampaignConditionProduct;
        readonly EditableOrderItem _editableOrderItem;

        readonly OrderItemOutsideCampaignRepository _orderItemOutsideCampaignRepository;

        /// <summary>
        /// Null until GetDeliverySchedulesAsync first runs. After that it is the single list shared
        /// by the presenters, GetActualDeliverySchedulesItems and ApplyAsync.
        /// </summary>
        List<OrderItemOutsideCampaignDeliveryScheduleItem> _editableDeliverySchedules;

        internal OrderItemOutsideCampaignDeliverySchedule(EditableOrderDraft editableOrderDraft,
            EditableCampaignConditionProduct editableCampaignConditionProduct,
            EditableOrderItem editableOrderItem, ProductPackage unit, bool defaultIsActive)
            : base(editableCampaignConditionProduct, editableOrderItem, unit, defaultIsActive)
        {
            _editableOrderDraft = editableOrderDraft;
            _editableCampaignConditionProduct = editableCampaignConditionProduct;
            _editableOrderItem = editableOrderItem;

            // One repository per instance, handed to every schedule item this object creates.
            _orderItemOutsideCampaignRepository = new OrderItemOutsideCampaignRepository();
        }

        public override bool IsDeliveryScheduleMode
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Builds the list only on the first call. Later calls wrap the same cached list in a new
        /// CollectionPresenter, so edits made through the items are kept.
        /// </summary>
        public async Task<CollectionPresenter<OrderItemOutsideCampaignDeliveryScheduleItem>> GetDeliverySchedulesAsync()
        {
            if (_editableDeliverySchedules == null)
            {
                // The list is assigned before the scheduled load starts, so the null check above
                // does not rebuild it on later calls.
                _editableDeliverySchedules = new List<OrderItemOutsideCampaignDeliveryScheduleItem>();
                await CustomTaskScheduler.Schedule(() =>
                {
                    // Loads the business schedules only if they are not already loaded, so
                    // repeated use does not reload them.
                    if (!_editableOrderItem.DeliverySchedules.IsLoaded)
                    {
                        _editableOrderItem.DeliverySchedules.LoadItems();
                    }

                    if (_editableOrderItem.DeliverySchedules.Any())
                    {
                        foreach (var deliverySchedule in _editableOrderItem.DeliverySchedules)
                        {
                            // Each schedule quantity is converted from the order item's unit into
                            // Unit's package. When the order item has no unit, the stored quantity
                            // is used as is.
                            _editableDeliverySchedules.Add(new OrderItemOutsideCampaignDeliveryScheduleItem(this,
                                _editableOrderDraft, _editableCampaignConditionProduct, _editableOrderItem,
                                deliverySchedule, Unit, _orderItemOutsideCampaignRepository,
                                _editableOrderItem.Unit != null ?
                                    OrderItemListOutsideCampaignPresenter.GetRecalculateFromUnitToUnit(deliverySchedule.Quantity, _editableOrderItem.Unit, Unit.BlProductPackage) :
                                    deliverySchedule.Quantity));
                        }
                    }
                    else
                    {
                        // With no schedules, a single item with a null business schedule stands
                        // for the whole order item quantity. ApplyAsync later subtracts that
                        // item's quantity from the order item itself.
                        _editableDeliverySchedules.Add(new OrderItemOutsideCampaignDeliveryScheduleItem(this,
                            _editableOrderDraft, _editableCampaignConditionProduct, _editableOrderItem,
                            null, Unit, _orderItemOutsideCampaignRepository,
                            _editableOrderItem.Unit != null ?
                                OrderItemListOutsideCampaignPresenter.GetRecalculateFromUnitToUnit(_editableOrderItem.Quantity, _editableOrderItem.Unit, Unit.BlProductPackage) :
                                _editableOrderItem.Quantity));
                    }
                });
            }

            return _editableDeliverySchedules == null ? null : new CollectionPresenter<OrderItemOutsideCampaignDeliveryScheduleItem>(_editableDeliverySchedules);
        }

        /// <summary>
        /// Returns the cached list itself when it is already built; otherwise it loads the list
        /// first.
        /// </summary>
        internal async Task<List<OrderItemOutsideCampaignDeliveryScheduleItem>> GetActualDeliverySchedulesItems()
        {
            return _editableDeliverySchedules ?? (await GetDeliverySchedulesAsync()).ToList();
        }

        internal override async Task ApplyAsync()
        {
            await CustomTaskScheduler.Schedule(() =>
            {
                // Iterates the list built by GetDeliverySchedulesAsync. Items whose Quantity is
                // null are left untouched.
                foreach (var ds in _editableDeliverySchedules)
                {
                    if (ds.Quantity != null)
                    {
                        // Converts from Unit's package back to the order item's unit, the reverse
                        // of the conversion used when the items were built.
                        var quantity = OrderItemListOutsideCampaignPresenter.GetRecalculateFromUnitToUnit(ds.Quantity.Value, Unit.BlProductPackage, _editableOrderItem.Unit);

                        // Non-fractional products drop the remainder; for example 3.7 becomes 3.
                        if (!IsFractionalQuantity)
                            quantity = Math.Floor(quantity);

                        if (ds.BlDeliverySchedule != null)
                        {
                            // A schedule that keeps a positive quantity is reduced; for example, a
                            // schedule of 10 minus 3 leaves 7. Subtracting 10 or more removes the
                            // schedule instead.
                            if (ds.BlDeliverySchedule.Quantity - quantity > 0)
                            {
                                ds.BlDeliverySchedule.Quantity -= quantity;
                            }
                            else
                            {
                                // RemoveDeliverySchedule works on the loaded collection, so the
                                // items are loaded first if needed.
                                if (!_editableOrderItem.DeliverySchedules.IsLoaded)
                                {
                                    _editableOrderItem.DeliverySchedules.LoadItems();
                                }

                                _editableOrderItem.DeliverySchedules.RemoveDeliverySchedule(new List<Ixritec.BusinessLayer.Documents.Orders.EditableDeliverySchedule>() { ds.BlDeliverySchedule });
                            }
                        }
                        else
                        {
                            // The fallback item, which has no business schedule, reduces the order
                            // item quantity, clamped at zero.
                            if (_editableOrderItem.Quantity - quantity > 0)
                            {
                                _editableOrderItem.Quantity -= quantity;
                            }
                            else
                            {
                                _editableOrderItem.Quantity = 0;
                            }
                        }
                    }
                }
            });
        }
    }
}
