/*
 * Event payload that asks a handler to fill an order. It carries the order to fill, whether
 * ordering is blocked, and a callback supplied by the raiser. The handler calls that callback to
 * save the filled order, and the task it returns yields the saved BookingSheetOrder.
 */
using System;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.BookingSheets.Order;

namespace Ixritec.ApplicationLayer.BookingSheets.Data
{
    public class FillBookingSheetOrderNeededEventArgs
    {
        private readonly BookingSheetOrder _bookingSheetOrderToFill;
        private readonly bool _isOrderingBlocked;
        /// <summary>
        /// Supplied by the code that raises the event, so the handler does not need to know how
        /// saving is done.
        /// </summary>
        private readonly Func<Task<BookingSheetOrder>> _saveFilledBookingSheetOrderAsync;

        internal FillBookingSheetOrderNeededEventArgs(BookingSheetOrder bookingSheetOrderToFill, bool isOrderingBlocked, Func<Task<BookingSheetOrder>> saveFilledBookingSheetOrderAsync)
        {
            _bookingSheetOrderToFill = bookingSheetOrderToFill;
            _isOrderingBlocked = isOrderingBlocked;
            _saveFilledBookingSheetOrderAsync = saveFilledBookingSheetOrderAsync;
        }

        public bool IsOrderingBlocked => _isOrderingBlocked;

        public BookingSheetOrder BookingSheetOrderToFill => _bookingSheetOrderToFill;

        public Func<Task<BookingSheetOrder>> SaveFilledBookingSheetOrderAsync => _saveFilledBookingSheetOrderAsync;
    }
}
