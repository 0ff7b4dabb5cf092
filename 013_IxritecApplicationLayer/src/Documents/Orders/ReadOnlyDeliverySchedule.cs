using System;
using BlEditableDeliverySchedule = Ixritec.BusinessLayer.Documents.Orders.EditableDeliverySchedule;

namespace Ixritec.ApplicationLayer.Documents.Orders
{
    /// <summary>
    /// One row of an order line's delivery schedule, shown read-only.
    /// </summary>
    public class ReadOnlyDeliverySchedule
    {
        internal ReadOnlyDeliverySchedule(BlEditableDeliverySchedule deliverySchedule)
        {
            DeliveryDate = deliverySchedule.DeliveryDate;
            Quantity = deliverySchedule.Quantity;
        }

        public DateTime DeliveryDate { get; }

        public decimal Quantity { get; }
    }
}
