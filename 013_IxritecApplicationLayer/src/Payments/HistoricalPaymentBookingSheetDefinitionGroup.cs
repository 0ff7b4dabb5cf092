/*
 * Groups the final booking sheet orders of a historical payment under one booking sheet definition
 * and totals their values. The definition and the order presenter are supplied by internal callers
 * at construction and are only read afterwards.
 */
using System.Linq;
using Ixritec.ApplicationLayer.BookingSheets.Definition;
using Ixritec.ApplicationLayer.Core.Presenters;

namespace Ixritec.ApplicationLayer.Payments
{
    public class HistoricalPaymentBookingSheetDefinitionGroup
    {
        private readonly BookingSheetDefinition _bookingSheetDefinition;
        private readonly CollectionPresenter<HistoricalPaymentFinalBookingSheetOrder> _historicalPaymentFinalBookingSheetOrders;
        private decimal? _value;

        internal HistoricalPaymentBookingSheetDefinitionGroup(BookingSheetDefinition bookingSheetDefinition,
            CollectionPresenter<HistoricalPaymentFinalBookingSheetOrder> orders)
        {
            _bookingSheetDefinition = bookingSheetDefinition;
            _historicalPaymentFinalBookingSheetOrders = orders;
        }

        public BookingSheetDefinition BookingSheetDefinition => _bookingSheetDefinition;

        /// <summary>
        /// The sum is computed on the first read and cached in _value, so later reads return that
        /// same total. With orders of 12.00 and 3.50 the first read stores 15.50; with no orders it
        /// stores 0.
        /// </summary>
        public decimal Value => _value ?? (_value = _historicalPaymentFinalBookingSheetOrders.Sum(x => x.Value)).Value;

        public CollectionPresenter<HistoricalPaymentFinalBookingSheetOrder> FinalBookingSheetOrders =>
            _historicalPaymentFinalBookingSheetOrders;
    }
}
