/*
 * Read-only view of a business-layer final booking sheet delivery entry, exposing its quantity and
 * optional date; both getters read the wrapped object on every access.
 */
using System;
using Ixritec.ApplicationLayer.Core.Attributes;
using BlFinalBookingSheetDeliveryDate = Ixritec.BusinessLayer.BookingSheets.Order.FinalBookingSheetDeliveryDate;

namespace Ixritec.ApplicationLayer.BookingSheets.Order
{
    public class FinalBookingSheetDeliveryDate
    {
        private readonly BlFinalBookingSheetDeliveryDate _finalBookingSheetDeliveryDate;

        internal FinalBookingSheetDeliveryDate(BlFinalBookingSheetDeliveryDate finalBookingSheetDeliveryDate)
        {
            _finalBookingSheetDeliveryDate = finalBookingSheetDeliveryDate;
        }

        /// <summary>
        /// Declares a limit of 10 digits with 3 decimal places for the quantity.
        /// </summary>
        [MaxCountOfDigits(10), MaxCountOfDecimalPlaces(3)]
        public decimal Quantity => _finalBookingSheetDeliveryDate.Quantity;

        public DateTime? Date => _finalBookingSheetDeliveryDate.Date;
    }
}
