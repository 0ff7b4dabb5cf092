/*
 * Edits the delivery schedule rows of one order item in memory and writes them back to the
 * business layer on SaveAsync. _deliverySchedules is the working list that add, remove and
 * validate act on. _oldDeliverySchedules is the snapshot of rows whose business-layer schedules
 * the next save replaces. SaveAsync validates first, then merges rows that share a date, swaps the
 * old schedules for new ones and relinks each row. It then runs the optional quantity callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Customers;
using Ixritec.BusinessLayer.Documents.Orders;
using BlEditableOrderItem = Ixritec.BusinessLayer.Documents.Orders.EditableOrderItem;

namespace Ixritec.ApplicationLayer.Documents.Orders
{
    public class EditableDeliveryScheduleListPresenter
    {
        private readonly EditableOrderDraft _editableOrderDraft;
        private BlEditableOrderItem _editableOrderItem;
        private List<EditableDeliverySchedule> _deliverySchedules;
        private readonly Func<Task<EditableDeliveryScheduleCollection>> _getEditableDeliveryScheduleCollectionLoaded;
        private readonly Func<Task> _updateQuantity;
        private List<EditableDeliverySchedule> _oldDeliverySchedules;
        /// <summary>
        /// Makes the item quantity prefill happen only once between saves. SaveAsync resets it.
        /// </summary>
        private bool _firstAddedNewItem;

        internal EditableDeliveryScheduleListPresenter(EditableOrderDraft editableOrderDraft,
            List<EditableDeliverySchedule> deliverySchedules,
            Func<Task<EditableDeliveryScheduleCollection>> getEditableDeliveryScheduleCollectionLoaded, Func<Task> updateQuantity, BlEditableOrderItem editableOrderItem)
        {
            _editableOrderDraft = editableOrderDraft;
            _deliverySchedules = deliverySchedules;
            // Copies the list so that later adds and removes do not change which business-layer
            // schedules the next save removes.
            _oldDeliverySchedules = deliverySchedules.ToList();
            _getEditableDeliveryScheduleCollectionLoaded = getEditableDeliveryScheduleCollectionLoaded;
            _updateQuantity = updateQuantity;
            _editableOrderItem = editableOrderItem;
        }

        public CollectionPresenter<EditableDeliverySchedule> DeliverySchedules
        {
            get
            {
                // Builds a new wrapper over the same working list on each get.
                return new CollectionPresenter<EditableDeliverySchedule>(_deliverySchedules);
            }
        }

        public EditableDeliverySchedule AddNewDeliverySchedule()
        {
            var editableCompensationItemBatch = new EditableDeliverySchedule(_editableOrderDraft);
            // Only the first row added to an empty list takes the item quantity. For example, with
            // an item quantity of 50, that row starts at 50, and later rows start empty.
            if (!_firstAddedNewItem && !_deliverySchedules.Any() && _editableOrderItem != null && _editableOrderItem.Quantity > 0)
            {
                _firstAddedNewItem = true;
                editableCompensationItemBatch.Quantity = _editableOrderItem.Quantity;
            }
            _deliverySchedules.Add(editableCompensationItemBatch);
            return editableCompensationItemBatch;
        }
        public void RemoveDeliverySchedule(EditableDeliverySchedule editableCompensationItemBatch)
        {
            // Removes by reference. A row that is not in the list is ignored.
            _deliverySchedules.Remove(editableCompensationItemBatch);
        }

        /// <summary>
        /// Stops at the first row that fails. An empty list passes.
        /// </summary>
        public async Task<bool> ValidateAsync()
        {
            bool result = true;
            decimal quantity = 0;
            foreach (var deliverySchedule in _deliverySchedules)
            {
                // A row with no quantity adds 0 to the total.
                quantity += deliverySchedule.Quantity.GetValueOrDefault();
                result = (await deliverySchedule.ValidateAsync()).Result;
                if (!result)
                    break;
            }
            // Passing rows whose quantities total more than 9,999,999 still fail as a whole.
            if (result == true && quantity > 9999999)
                result = false;
            return result;
        }

        public async Task SaveAsync()
        {
            if (!await ValidateAsync())
                throw new InvalidOperationException("Not valid save");

            var editableDeliverySchedules = await _getEditableDeliveryScheduleCollectionLoaded();
            await CustomTaskScheduler.Schedule(() =>
            {
                //SPAJANIE WIERSZY O TEJ SAMEJ DACIE
                var deliverySchedulesResult = new Dictionary<DateTime, EditableDeliverySchedule>();
                // Only rows with a date and a positive quantity survive, so zero-quantity rows are
                // dropped. Rows are merged on the exact DateTime value, and the first row for a
                // date absorbs the later ones. For example, rows of 3 and 4 on the same date
                // become that first row holding 7.
                foreach (var deliverySchedule in _deliverySchedules.Where(x => x.DeliveryDate.HasValue && x.Quantity > 0))
                {
                    if (!deliverySchedule.DeliveryDate.HasValue)
                        continue;
                    if (!deliverySchedule.Quantity.HasValue)
                        continue;

                    if (deliverySchedulesResult.ContainsKey(deliverySchedule.DeliveryDate.Value))
                    {
                        deliverySchedulesResult[deliverySchedule.DeliveryDate.Value].Quantity += deliverySchedule.Quantity;
                    }
                    else
                    {
                        deliverySchedulesResult.Add(deliverySchedule.DeliveryDate.Value, deliverySchedule);
                    }
                }
                // Replaces the working list with a new list, so the list given to the constructor
                // is no longer the one being edited.
                _deliverySchedules = deliverySchedulesResult.Values.ToList();


                // The change reason and quantity-change status are captured before the schedules
                // are replaced, so the check below can compare and restore them.
                var savedChangeReason = _editableOrderItem.ChangeReason;
                var orderRowQtyReasonStan = _editableOrderItem.GetOrderRowQtyChangeStatus();
                editableDeliverySchedules.RemoveDeliverySchedule(_oldDeliverySchedules.Select(x => x.BlDeliverySchedules));
                // New business-layer schedules are created from the merged rows, with each date
                // and quantity taken as GetValueOrDefault.
                foreach (var deliverySchedule in editableDeliverySchedules.AddNewDeliverySchedule(_deliverySchedules.Select(x => new EditableDeliveryScheduleCreatingData(x.DeliveryDate.GetValueOrDefault(), x.Quantity.GetValueOrDefault()))))
                {
                    // Links each created schedule back to its row by date. This relies on dates
                    // being unique after the merge. First throws if no row matches.
                    _deliverySchedules.First(x => x.DeliveryDate == deliverySchedule.DeliveryDate).BlDeliverySchedules = deliverySchedule;
                }

                // The saved reason is put back only when the draft was created from a final order,
                // the status was not NotChange, and the status is unchanged by the replacement.
                if (_editableOrderDraft.BlOrderDraft.IsCreatedFromFinal && orderRowQtyReasonStan != BusinessLayer.Documents.Orders.OrderRowQtyChangeStatus.NotChange && _editableOrderItem.GetOrderRowQtyChangeStatus() == orderRowQtyReasonStan)
                {
                    _editableOrderItem.ChangeReason = savedChangeReason;
                }


                // The merged rows become the baseline that the next save removes.
                _oldDeliverySchedules = _deliverySchedules.ToList();
            });
            _firstAddedNewItem = false;
            if (_updateQuantity != null)
                await _updateQuantity();
        }
        public async Task<List<DayOfWeek>> GetCustomerDeliveryDaysAsync()
        {
            return await GetCustomerDeliveryDaysAsync(_editableOrderDraft);
        }

        /// <summary>
        /// Switches the item used for the quantity prefill and for saving.
        /// </summary>
        internal void ChangeBlEditableOrderItem(BlEditableOrderItem editableOrderItem)
        {
            _editableOrderItem = editableOrderItem;
        }

        internal static async Task<List<DayOfWeek>> GetCustomerDeliveryDaysAsync(EditableOrderDraft editableOrderDraft)
        {
            List<DayOfWeek> deliveryDays = null;
            // The result is null, meaning any weekday is allowed, unless the draft's schedule type
            // is BasedOnCustomersDeliveryDays.
            if (editableOrderDraft.BlOrderDraft.DeliveryScheduleTypeOfPermit().Equals(BusinessLayer.Documents.Orders.DeliveryScheduleType.BasedOnCustomersDeliveryDays))
            {
                deliveryDays = new List<DayOfWeek>();
                var customer = await editableOrderDraft.GetCustomerAsync();
                var salesTeam = await editableOrderDraft.GetSalesTeamAsync();
                // The weekday flags come from the customer's data for the draft's sales team. If
                // no flag is set, the list is empty, and row validation then rejects every date.
                var customerData = await customer.GetSTDataAsync(salesTeam);
                if (customerData.IsDeliveryDayAlsoOnMonday)
                {
                    deliveryDays.Add(DayOfWeek.Monday);
                }
                if (customerData.IsDeliveryDayAlsoOnTuesday)
                {
                    deliveryDays.Add(DayOfWeek.Tuesday);
                }
                if (customerData.IsDeliveryDayAlsoOnWednesday)
                {
                    deliveryDays.Add(DayOfWeek.Wednesday);
                }
                if (customerData.IsDeliveryDayAlsoOnThursday)
                {
                    deliveryDays.Add(DayOfWeek.Thursday);
                }
                if (customerData.IsDeliveryDayAlsoOnFriday)
                {
                    deliveryDays.Add(DayOfWeek.Friday);
                }
                if (customerData.IsDeliveryDayAlsoOnSaturday)
                {
                    deliveryDays.Add(DayOfWeek.Saturday);
                }
                if (customerData.IsDeliveryDayAlsoOnSunday)
                {
                    deliveryDays.Add(DayOfWeek.Sunday);
                }
            }
            return deliveryDays;
        }
    }
}
