/*
 * Holds the historical booking sheet items that belong to one booking sheet order and keeps a
 * running total of their values. Items are added by internal callers, and Value is updated on each
 * addition.
 */
using System.Collections.Generic;
using Ixritec.ApplicationLayer.BookingSheets.Order;
using Ixritec.ApplicationLayer.Core.Presenters;

namespace Ixritec.ApplicationLayer.Payments
{
    public class HistoricalPaymentFinalBookingSheetOrder
    {
        private readonly BookingSheetOrder _bookingSheetOrder;
        private readonly List<HistoricalPaymentBookingSheetItem> _bookingSheetItems;
        private decimal _value;

        internal HistoricalPaymentFinalBookingSheetOrder(BookingSheetOrder bookingSheetOrder)
        {
            _bookingSheetOrder = bookingSheetOrder;
            _bookingSheetItems = new List<HistoricalPaymentBookingSheetItem>();
            // The total starts at zero so that an order with no items reports 0.
            _value = 0;
        }

        public BookingSheetOrder BookingSheetOrder => _bookingSheetOrder;

        public decimal Value => _value;

        public CollectionPresenter<HistoricalPaymentBookingSheetItem> BookingSheetItems =>
            new CollectionPresenter<HistoricalPaymentBookingSheetItem>(_bookingSheetItems);

        internal void AddHistoricalPaymentBookingSheetItem(
            HistoricalPaymentBookingSheetItem historicalPaymentBookingSheetItem)
        {
            _bookingSheetItems.Add(historicalPaymentBookingSheetItem);
            // The running total is updated on every add, so Value always matches the items added
            // so far. Items worth 10.50 and 4.25 give 14.75.
            _value += historicalPaymentBookingSheetItem.Value;
        }
    }
}
