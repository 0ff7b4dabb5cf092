/*
 * Event payload that carries the order a handler should preview. Unlike the fill payload it has no
 * callback and no blocked flag.
 */
using Ixritec.ApplicationLayer.BookingSheets.Order;

namespace Ixritec.ApplicationLayer.BookingSheets.Data
{
    public class PreviewBookingSheetOrderNeededEventArgs
    {
        private readonly BookingSheetOrder _bookingSheetOrder;

        public PreviewBookingSheetOrderNeededEventArgs(BookingSheetOrder bookingSheetOrder)
        {
            _bookingSheetOrder = bookingSheetOrder;
        }

        public BookingSheetOrder BookingSheetOrderToPreview => _bookingSheetOrder;
    }
}
