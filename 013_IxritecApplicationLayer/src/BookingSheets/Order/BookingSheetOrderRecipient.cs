/*
 * Exposes a business-layer order recipient to the application layer. Each property reads the
 * wrapped recipient when accessed, so later changes to it show through.
 * BlBookingSheetOrderRecipient hands the same instance back for business-layer calls.
 */
using System;

namespace Ixritec.ApplicationLayer.BookingSheets.Order
{
    public class BookingSheetOrderRecipient
    {
        private readonly global::Ixritec.BusinessLayer.BookingSheets.Order.BookingSheetOrderRecipient _bookingSheetOrderRecipient;

        public string Email => _bookingSheetOrderRecipient.Email;

        public string Name => _bookingSheetOrderRecipient.Name;

        public DateTime? SentDate => _bookingSheetOrderRecipient.SentDate;

        public bool IsReadOnly => _bookingSheetOrderRecipient.IsReadOnly;

        internal BookingSheetOrderRecipient(global::Ixritec.BusinessLayer.BookingSheets.Order.BookingSheetOrderRecipient bookingSheetOrderRecipient)
        {
            _bookingSheetOrderRecipient = bookingSheetOrderRecipient;
        }

        internal global::Ixritec.BusinessLayer.BookingSheets.Order.BookingSheetOrderRecipient BlBookingSheetOrderRecipient => _bookingSheetOrderRecipient;
    }
}
