/*
 * Holds the delivery date and quantity of one delivery schedule row, either copied from a
 * business-layer schedule or left blank, and checks them. When either value is set, validation
 * fetches the customer's allowed weekdays and records at most one failure: a missing date, a date
 * before today, or a weekday that is not allowed.
 */
using System;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core;
using BlEditableDeliverySchedule = Ixritec.BusinessLayer.Documents.Orders.EditableDeliverySchedule;

namespace Ixritec.ApplicationLayer.Documents.Orders
{
    public class EditableDeliverySchedule
    {
        private readonly EditableOrderDraft _editableOrderDraft;

        /// <summary>
        /// Copies the date and quantity out of the business-layer schedule so edits here leave it
        /// untouched until a save.
        /// </summary>
        internal EditableDeliverySchedule(EditableOrderDraft editableOrderDraft, BlEditableDeliverySchedule deliverySchedules)
        {
            _editableOrderDraft = editableOrderDraft;
            this.BlDeliverySchedules = deliverySchedules;
            DeliveryDate = this.BlDeliverySchedules.DeliveryDate;
            Quantity = this.BlDeliverySchedules.Quantity;
        }
        /// <summary>
        /// A new row made this way has no business-layer schedule until the list presenter's save
        /// attaches one.
        /// </summary>
        internal EditableDeliverySchedule(EditableOrderDraft editableOrderDraft)
        {
            _editableOrderDraft = editableOrderDraft;
        }

        public DateTime? DeliveryDate { get; set; }
        public decimal? Quantity { get; set; }
        public async Task<DeliveryScheduleValidation> ValidateAsync()
        {
            return await ValidateAsync(_editableOrderDraft, DeliveryDate, Quantity);
        }
        internal static async Task<DeliveryScheduleValidation> ValidateAsync(EditableOrderDraft editableOrderDraft, DateTime? deliveryDate, decimal? quantity)
        {
            var failure = new System.Collections.Generic.List<DeliveryScheduleValidationFailure>();
            // A row with both values empty yields no failures. A quantity without a date fails
            // only as MissingDeliveryDate. The quantity itself is never checked here.
            if (deliveryDate.HasValue || quantity.HasValue)
            {
                var deliveryDays = await EditableDeliveryScheduleListPresenter.GetCustomerDeliveryDaysAsync(editableOrderDraft);
                if (!deliveryDate.HasValue)
                {
                    failure.Add(DeliveryScheduleValidationFailure.MissingDeliveryDate);
                }
                else if (deliveryDate.GetValueOrDefault().Date < Core.CurrentDateTime.Instance.Get().Date)
                {
                    failure.Add(DeliveryScheduleValidationFailure.DeliveryDateInThePastIsNotAllowed);
                }
                else if (deliveryDays != null)
                {
                    if (!deliveryDays.Contains(deliveryDate.GetValueOrDefault().DayOfWeek))
                    {
                        failure.Add(DeliveryScheduleValidationFailure.DeliveryDateBeyondDeliveryDaysForCustomer);
                    }
                }
            }
            return new DeliveryScheduleValidation(failure);
        }

        internal BlEditableDeliverySchedule BlDeliverySchedules { get; set; }
    }
}
