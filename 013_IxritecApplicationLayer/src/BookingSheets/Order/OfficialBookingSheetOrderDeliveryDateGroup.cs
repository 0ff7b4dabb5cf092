using System;
using Ixritec.ApplicationLayer.Core.Attributes;
using Ixritec.ApplicationLayer.Core.Presenters;

namespace Ixritec.ApplicationLayer.BookingSheets.Order
{
    /// <summary>
    /// Prezentacja grupy dostawy dla zamówienia oficjalnego
    /// </summary>
    public class OfficialBookingSheetOrderDeliveryDateGroup
    {
        /// <summary>
        /// Null date is kept as its own delivery date value, so a group can stand for order lines
        /// with no delivery date.
        /// </summary>
        private readonly DateTime? _deliveryDate;
        /// <summary>
        /// The same collection instance passed in is exposed by ProductGroups, not a copy.
        /// </summary>
        private readonly CollectionPresenter<OfficialBookingSheetOrderDeliveryDateProductGroup> _groups;

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="deliveryDate">Data dostawy</param>
        /// <param name="groups">Grupy produktów</param>
        internal OfficialBookingSheetOrderDeliveryDateGroup(DateTime? deliveryDate,
            CollectionPresenter<OfficialBookingSheetOrderDeliveryDateProductGroup> groups)
        {
            _deliveryDate = deliveryDate;
            _groups = groups;
        }

        /// <summary>
        /// Zwraca datę dostawy
        /// </summary>
        public DateTime? DeliveryDate
        {
            get { return _deliveryDate; }
        }

        /// <summary>
        /// Zwraca grupy produktów dla tej daty
        /// </summary>
        public CollectionPresenter<OfficialBookingSheetOrderDeliveryDateProductGroup> ProductGroups
        {
            get { return _groups; }
        }
    }
}
