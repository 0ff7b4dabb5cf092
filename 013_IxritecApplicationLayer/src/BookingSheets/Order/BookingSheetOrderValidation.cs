/*
 * Wraps a business-layer order validation. Result passes the overall outcome through, and
 * GetFailedValidations converts each failure into an application-layer result, using the budget
 * subclass where the failure is an overspent budget.
 */
using System.Linq;
using Ixritec.ApplicationLayer.Core.Presenters;

namespace Ixritec.ApplicationLayer.BookingSheets.Order
{
    public class BookingSheetOrderValidation
    {
        private readonly global::Ixritec.BusinessLayer.BookingSheets.Order.BookingSheetOrderValidation _bookingSheetOrderValidation;


        internal BookingSheetOrderValidation(global::Ixritec.BusinessLayer.BookingSheets.Order.BookingSheetOrderValidation bookingSheetOrderValidation)
        {
            _bookingSheetOrderValidation = bookingSheetOrderValidation;
        }

        public bool Result => _bookingSheetOrderValidation.Result;

        /// <summary>
        /// Builds a new list and presenter on every call, so changes made to a returned presenter
        /// do not affect later calls.
        /// </summary>
        public CollectionPresenter<BookingSheetOrderValidationResult> GetFailedValidations()
        {
            return new CollectionPresenter<BookingSheetOrderValidationResult>(
                _bookingSheetOrderValidation.FailedValidations
                    .Select(ConvertToBookingSheetOrderValidationResult)
                    .ToList());
        }

        /// <summary>
        /// Dispatches on Identification. An OverspentBudget failure must actually be a
        /// business-layer budget result, or the explicit cast throws InvalidCastException.
        /// </summary>
        private static BookingSheetOrderValidationResult ConvertToBookingSheetOrderValidationResult(global::Ixritec.BusinessLayer.BookingSheets.Order.BookingSheetOrderValidationResult bookingSheetOrderValidationResult)
        {
            BookingSheetOrderValidationResult result;
            if (bookingSheetOrderValidationResult.Identification == global::Ixritec.BusinessLayer.BookingSheets.Order.BookingSheetOrderValidationFailure.OverspentBudget)
            {
                result =new BookingSheetOrderValidationBudgetResult((global::Ixritec.BusinessLayer.BookingSheets.Order.BookingSheetOrderValidationBudgetResult)bookingSheetOrderValidationResult);
            }
            else
            {
                result = new BookingSheetOrderValidationResult(bookingSheetOrderValidationResult);
            }
            
            return result;
        }
    }
}
