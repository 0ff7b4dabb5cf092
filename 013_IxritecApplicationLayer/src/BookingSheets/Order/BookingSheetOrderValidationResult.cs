/*
 * Exposes the type and failure identification of a business-layer order validation result, reading
 * them from the wrapped object on each access.
 */
using Ixritec.ApplicationLayer.Infrastructure;

namespace Ixritec.ApplicationLayer.BookingSheets.Order
{
    public class BookingSheetOrderValidationResult
    {
        private readonly global::Ixritec.BusinessLayer.BookingSheets.Order.BookingSheetOrderValidationResult _bookingSheetOrderValidationResult;

        internal BookingSheetOrderValidationResult(global::Ixritec.BusinessLayer.BookingSheets.Order.BookingSheetOrderValidationResult bookingSheetOrderValidationResult)
        {
            _bookingSheetOrderValidationResult = bookingSheetOrderValidationResult;
        }

        /// <summary>
        /// Both properties cast business-layer enums by numeric value, so the paired enums must
        /// keep matching member values.
        /// </summary>
        public ValidationResultType Type => (Ixritec.ApplicationLayer.Infrastructure.ValidationResultType)_bookingSheetOrderValidationResult.Type;

        public BookingSheetOrderValidationFailure Identification => (Ixritec.ApplicationLayer.BookingSheets.Order.BookingSheetOrderValidationFailure)_bookingSheetOrderValidationResult.Identification;
    }
}
