/*
 * Shows the order lines of one campaign condition product that fall outside the campaign, and lets
 * the user fold the selected ones back into that product. Lines come from the condition presenter
 * and are wrapped either as delivery-schedule items or as standard items, depending on a cached
 * mode. Quantities are totalled in the current unit and the selection is validated. On apply,
 * scheduled quantities are merged by date into the product's delivery schedule list, or standard
 * quantities are added to the product's quantity. GetItemsAsync must run before ValidateAsync or
 * ApplyAsync, since both read the list it builds.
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
using Ixritec.BusinessLayer.Infrastructure;

namespace Ixritec.ApplicationLayer.Campaigns
{
    public class OrderItemListOutsideCampaignPresenter
    {
        public event EventHandler TotalQuantityChanged;

        private readonly EditableOrderDraft _editableOrderDraft;
        private readonly EditableCampaignConditionPresenter _editableCampaignConditionPresenter;
        private readonly EditableCampaignConditionProduct _editableCampaignConditionProduct;
        /// <summary>
        /// Target unit that outside-campaign quantities are converted into; UnitChanged replaces it
        /// and passes it on to every wrapper.
        /// </summary>
        private ProductPackage _unit;

        private List<OrderItemOutsideCampaign> _orderedItemsOutsideCampaign;
        /// <summary>
        /// Cached result of IsDeliveryScheduleAsync; null means it is not computed yet, and
        /// ResetDeliveryScheduleMode sets it back to null.
        /// </summary>
        private bool? _isDeliverySchedule;
        /// <summary>
        /// Set only by GetDeliveryScheduleForActualQuantityAsync; when it is non-null,
        /// ValidateAsync checks it and ApplyAsync books the product's own quantity at its date.
        /// </summary>
        private OrderItemOutsideCampaignDeliveryScheduleDate _deliveryScheduleForActualQuantity;

        internal OrderItemListOutsideCampaignPresenter(EditableOrderDraft editableOrderDraft,
          EditableCampaignConditionProduct editableCampaignConditionProduct,
          EditableCampaignConditionPresenter editableCampaignConditionPresenter,
          ProductPackage unit)
        {
            _editableOrderDraft = editableOrderDraft;
            _editableCampaignConditionProduct = editableCampaignConditionProduct;
            _editableCampaignConditionPresenter = editableCampaignConditionPresenter;
            _unit = unit;
        }

        public async Task<OrderItemOutsideCampaignDeliveryScheduleDate> GetDeliveryScheduleForActualQuantityAsync()
        {
            // Uses the delivery schedule list presenter that is already open, so unsaved edits in
            // it are seen, and loads one only when none is open.
            var editableDeliveryScheduleListPresenter = _editableCampaignConditionProduct.ActualEditableDeliveryScheduleListPresenter ?? await _editableCampaignConditionProduct.GetDeliveryScheduleListPresenterAsync();

            // A separate date for the product's own quantity is needed only in schedule mode, when
            // the product has a positive quantity but no schedule entries yet; otherwise the field
            // is cleared so ApplyAsync books nothing for it.
            if (await IsDeliveryScheduleAsync() && _editableCampaignConditionProduct.Quantity > 0 &&
                !editableDeliveryScheduleListPresenter.DeliverySchedules.Any())
            {
                _deliveryScheduleForActualQuantity = new OrderItemOutsideCampaignDeliveryScheduleDate(_editableOrderDraft, _editableCampaignConditionProduct);
            }
            else
            {
                _deliveryScheduleForActualQuantity = null;
            }

            return _deliveryScheduleForActualQuantity;
        }

        public async Task<decimal?> GetTotalQuantityAsync()
        {
            decimal? result = null;

            var editableOrderItems = await _editableCampaignConditionPresenter.GetOutsideCampaignItemsAsync(_editableCampaignConditionProduct.BlProduct);

            await CustomTaskScheduler.Schedule(() =>
            {
                if (_unit != null)
                {
                    // Returns null when there is no unit or no line with a positive quantity. When
                    // at least one line is positive, every line that has a unit is summed after
                    // conversion, including zero and negative ones.
                    if (editableOrderItems.Any(x => x.Quantity > decimal.Zero))
                    {
                        // Example: lines of 2 and -1, both in a package with Qty 10, converted
                        // into a package with Qty 5, give 4 and -2, so the total is 2.
                        result =
                          editableOrderItems.Where(x => (object)x.Unit != null).Sum(
                            x => GetRecalculateFromUnitToUnit(x.Quantity, x.Unit, _unit.BlProductPackage));
                    }
                }
            });

            return result;
        }

        public async Task<CollectionPresenter<OrderItemOutsideCampaign>> GetItemsAsync()
        {
            // Each call builds new wrappers, so IsActive choices made on earlier wrappers are
            // dropped.
            _orderedItemsOutsideCampaign = new List<OrderItemOutsideCampaign>();
            var editableOrderItems = await _editableCampaignConditionPresenter.GetOutsideCampaignItemsAsync(_editableCampaignConditionProduct.BlProduct);
            var isDeliverySchedule = await IsDeliveryScheduleAsync();

            await CustomTaskScheduler.Schedule(() =>
            {
                foreach (var editableOrderItem in editableOrderItems)
                {
                    if (isDeliverySchedule)
                    {
                        // The last argument is the default IsActive: a single outside line starts
                        // selected, and several lines start unselected.
                        _orderedItemsOutsideCampaign.Add(new OrderItemOutsideCampaignDeliverySchedule(_editableOrderDraft, _editableCampaignConditionProduct, editableOrderItem, _unit, editableOrderItems.Count == 1));
                    }
                    else
                    {
                        // Standard items receive their converted quantity up front; this is null
                        // when the line has no unit.
                        _orderedItemsOutsideCampaign.Add(new OrderItemOutsideCampaignStandart(_editableCampaignConditionProduct, editableOrderItem, _unit, editableOrderItems.Count == 1, (object)editableOrderItem.Unit != null ? GetRecalculateFromUnitToUnit(editableOrderItem.Quantity, editableOrderItem.Unit, _unit.BlProductPackage) : (decimal?)null));
                    }
                }
            });

            return new CollectionPresenter<OrderItemOutsideCampaign>(_orderedItemsOutsideCampaign);
        }

        public async Task<bool> ValidateAsync()
        {
            var validateResult = true;
            // The total starts from the product's own quantity (0 when null) and adds the selected
            // outside quantities; it is checked against the cap below.
            decimal totalQuantity = _editableCampaignConditionProduct.Quantity ?? 0;

            if (await IsDeliveryScheduleAsync())
            {
                if (_deliveryScheduleForActualQuantity != null)
                {
                    var deliveryDateValidate = await _deliveryScheduleForActualQuantity.ValidateAsync();
                    validateResult = deliveryDateValidate.Result;
                }

                if (validateResult)
                {
                    // Active items are cast to the schedule type, so the list must have been built
                    // by GetItemsAsync while the same mode was in force.
                    foreach (var orderItemOutsideCampaignDeliverySchedule in _orderedItemsOutsideCampaign.Where(x => x.IsActive).Select(x => (OrderItemOutsideCampaignDeliverySchedule)x))
                    {
                        var deliveryScheduleItems = await orderItemOutsideCampaignDeliverySchedule.GetActualDeliverySchedulesItems();
                        foreach (var editableDeliverySchedule in deliveryScheduleItems)
                        {
                            // In schedule mode every entry's quantity is added whatever its sign;
                            // a null quantity counts as 0.
                            totalQuantity += editableDeliverySchedule.Quantity ?? 0;

                            var itemResult = await editableDeliverySchedule.ValidateAsync();
                            validateResult = itemResult.Result;
                            // Stops at the first invalid entry; the outer break then leaves both
                            // loops, so validateResult stays false.
                            if (!validateResult) break;
                        }

                        if (!validateResult) break;
                    }
                }
            }
            else
            {
                foreach (var orderItemOutsideCampaignStandart in _orderedItemsOutsideCampaign.Where(x => x.IsActive).Select(x => (OrderItemOutsideCampaignStandart)x))
                {
                    // In standard mode only positive quantities count; null, zero and negative
                    // ones are ignored.
                    if (orderItemOutsideCampaignStandart.Quantity != null)
                    {
                        if (orderItemOutsideCampaignStandart.Quantity.Value > 0)
                        {
                            totalQuantity += (decimal)orderItemOutsideCampaignStandart.Quantity;
                        }
                    }
                }
            }

            // Even when every item passes, a total above 9,999,999 fails; for example, 9,999,000
            // plus 1,000 gives 10,000,000, which is rejected.
            if (totalQuantity > new decimal(9999999))
            {
                validateResult = false;
            }

            return validateResult;
        }

        public async Task<bool> IsDeliveryScheduleAsync()
        {
            if (!_isDeliverySchedule.HasValue)
            {
                // If the draft does not allow delivery schedules, the mode is false and nothing is
                // loaded.
                _isDeliverySchedule = _editableOrderDraft.IsAllowedDeliverySchedule;

                if (_isDeliverySchedule.Value)
                {
                    var editableOrderItems = await _editableCampaignConditionPresenter.GetOutsideCampaignItemsAsync(_editableCampaignConditionProduct.BlProduct);
                    var editableDeliveryScheduleListPresenter = await _editableCampaignConditionProduct.GetDeliveryScheduleListPresenterAsync();

                    await CustomTaskScheduler.Schedule(() =>
                    {
                        // The mode is on if the product already has schedule entries; otherwise
                        // each outside line's schedules are loaded and checked, stopping at the
                        // first line that has any.
                        _isDeliverySchedule = editableDeliveryScheduleListPresenter.DeliverySchedules.Any();

                        if (!_isDeliverySchedule.Value)
                        {
                            foreach (var editableOrderItem in editableOrderItems)
                            {
                                editableOrderItem.DeliverySchedules.LoadItems();
                                _isDeliverySchedule = editableOrderItem.DeliverySchedules.Any();
                                if (_isDeliverySchedule.Value) break;
                            }
                        }
                    });
                }
            }

            return _isDeliverySchedule.GetValueOrDefault();
        }

        public async Task ApplyAsync()
        {
            // Validation runs first, and an invalid state throws InvalidOperationException before
            // anything is written.
            var validateResult = await ValidateAsync();

            if (!validateResult)
            {
                throw new InvalidOperationException("Not valid apply");
            }

            if (await IsDeliveryScheduleAsync())
            {
                var editableDeliveryScheduleListPresenter = _editableCampaignConditionProduct.ActualEditableDeliveryScheduleListPresenter ?? await _editableCampaignConditionProduct.GetDeliveryScheduleListPresenterAsync();

                foreach (var orderItemOutsideCampaignDeliverySchedule in _orderedItemsOutsideCampaign.Where(x => x.IsActive).Select(x => (OrderItemOutsideCampaignDeliverySchedule)x))
                {
                    var deliveryScheduleItems = await orderItemOutsideCampaignDeliverySchedule.GetActualDeliverySchedulesItems();
                    foreach (var orderItemOutsideCampaignDeliveryScheduleItem in deliveryScheduleItems)
                    {
                        if (orderItemOutsideCampaignDeliveryScheduleItem.Quantity != null)
                        {
                            if (orderItemOutsideCampaignDeliveryScheduleItem.Quantity.Value > decimal.Zero)
                            {
                                // Entries with a positive quantity are merged by delivery date: a
                                // matching entry has the quantity added (an existing 5 plus 3
                                // gives 8), and a new entry is created when no date matches.
                                var deliverySchedule = editableDeliveryScheduleListPresenter.DeliverySchedules.FirstOrDefault(x => x.DeliveryDate == orderItemOutsideCampaignDeliveryScheduleItem.DeliveryDate);
                                if (deliverySchedule == null)
                                {
                                    deliverySchedule = editableDeliveryScheduleListPresenter.AddNewDeliverySchedule();
                                    deliverySchedule.DeliveryDate = orderItemOutsideCampaignDeliveryScheduleItem.DeliveryDate;
                                }
                                deliverySchedule.Quantity = deliverySchedule.Quantity.GetValueOrDefault(0) + orderItemOutsideCampaignDeliveryScheduleItem.Quantity;
                            }
                        }
                    }

                    // Each selected item applies itself once its entries have been merged.
                    await orderItemOutsideCampaignDeliverySchedule.ApplyAsync();
                }

                // Books the product's own quantity at the date chosen for it; this happens only
                // when the product had no schedule entries.
                if (_deliveryScheduleForActualQuantity != null)
                {
                    var deliverySchedule = editableDeliveryScheduleListPresenter.DeliverySchedules.FirstOrDefault(x => x.DeliveryDate == _deliveryScheduleForActualQuantity.Date);
                    if (deliverySchedule == null)
                    {
                        deliverySchedule = editableDeliveryScheduleListPresenter.AddNewDeliverySchedule();
                        deliverySchedule.DeliveryDate = _deliveryScheduleForActualQuantity.Date;
                    }
                    deliverySchedule.Quantity = deliverySchedule.Quantity.GetValueOrDefault(0) + _editableCampaignConditionProduct.Quantity;
                }

                // The list is saved once, after all merges.
                await editableDeliveryScheduleListPresenter.SaveAsync();
            }
            else
            {
                // The total stays null when no selected item has a positive quantity, and in that
                // case the product quantity is left untouched.
                decimal? totalQuantity = null;

                foreach (var orderItemOutsideCampaignStandart in _orderedItemsOutsideCampaign.Where(x => x.IsActive).Select(x => (OrderItemOutsideCampaignStandart)x))
                {
                    if (orderItemOutsideCampaignStandart.Quantity != null)
                    {
                        if (orderItemOutsideCampaignStandart.Quantity.Value > decimal.Zero)
                        {
                            if (totalQuantity == null)
                            {
                                // Seeded from the product quantity at the first positive item; for
                                // example, product 10 with items 2 and 3 becomes 15.
                                totalQuantity = _editableCampaignConditionProduct.Quantity.GetValueOrDefault(decimal.Zero);
                            }

                            totalQuantity = totalQuantity + orderItemOutsideCampaignStandart.Quantity.Value;
                            await orderItemOutsideCampaignStandart.ApplyAsync();
                        }
                    }
                }

                if (totalQuantity != null)
                {
                    await _editableCampaignConditionProduct.SetQuantityAsync(totalQuantity.Value);
                }
            }
        }

        /// <summary>
        /// Forces the next IsDeliveryScheduleAsync call to recompute the mode.
        /// </summary>
        internal void ResetDeliveryScheduleMode()
        {
            _isDeliverySchedule = null;
        }

        /// <summary>
        /// Updates the stored unit and every existing wrapper, then raises TotalQuantityChanged so
        /// listeners read the total again in the new unit.
        /// </summary>
        internal void UnitChanged(ProductPackage unit)
        {
            _unit = unit;

            if (_orderedItemsOutsideCampaign != null)
            {
                foreach (var editableOrderItem in _orderedItemsOutsideCampaign)
                {
                    editableOrderItem.UnitChanged(unit);
                }
            }

            RaiseTotalQuantityChangedEvent();
        }

        internal static decimal GetRecalculateFromUnitToUnit(decimal quantity,
          Ixritec.BusinessLayer.Products.ProductPackage fromUnit,
          Ixritec.BusinessLayer.Products.ProductPackage resultUnit)
        {
            // Converts through the two packages' Qty factors and rounds up at three decimals; for
            // example, 7 of Qty 1 into Qty 3 gives 2.3333…, then 2333.33 after multiplying by
            // 1000, then a ceiling of 2334, so 2.334.
            return Math.Ceiling(quantity * (decimal)fromUnit.Qty / (decimal)resultUnit.Qty * (decimal)1000) / (decimal)1000;
        }

        private void RaiseTotalQuantityChangedEvent()
        {
            // The handler is copied before the null check and posted to the UI context, so
            // subscribers run there rather than on the calling thread.
            var handler = TotalQuantityChanged;
            if (handler != null)
            {
                ApplicationSessionContext.Instance.PostInUiContext((Action)(() => handler(this, EventArgs.Empty)));
            }
        }
    }
}
