using System;

namespace Ixritec.BusinessLayer.Documents.Orders
{
    /// <summary>
    /// Данные расписания доставок, которые редактируются.
    /// </summary>
    public class EditableDeliveryScheduleCreatingData
    {
        /// <summary>
        /// Input for AddNewDeliverySchedule. DeliverySchedule becomes the collection key, so it
        /// must not match a date that is already scheduled.
        /// </summary>
        public EditableDeliveryScheduleCreatingData(DateTime deliverySchedule, decimal quantity)
        {
            DeliverySchedule = deliverySchedule;
            Quantity = quantity;
        }

        /// <summary>
        /// Дата доставки
        /// </summary>
        public DateTime DeliverySchedule { get; }

        /// <summary>
        /// Количество
        /// </summary>
        public decimal Quantity { get; }

    }
}
