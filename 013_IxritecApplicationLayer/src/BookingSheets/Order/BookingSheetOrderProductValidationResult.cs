/*
 * Application-layer result of validating one order product, built in one of two ways. The internal
 * constructor copies a business-layer product result, and CreateAsync turns a budget validation
 * result into an OverspentBudget result that carries the amount and the resolved budget.
 */
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Budgets;
using Ixritec.ApplicationLayer.Infrastructure;

namespace Ixritec.ApplicationLayer.BookingSheets.Order
{
    public class BookingSheetOrderProductValidationResult
    {
        /// <summary>
        /// Only ConfirmedQuantityIsDifferentThanSuggestedQuantity is carried over; any other
        /// identification leaves the enum's default value. OverspentAmount stays 0 and Budget stays
        /// null in this path.
        /// </summary>
        internal BookingSheetOrderProductValidationResult(Ixritec.BusinessLayer.BookingSheets.Order.BookingSheetOrderProductValidationResult bookingSheetOrderProductValidationResult)
        {
            Type = (Ixritec.ApplicationLayer.Infrastructure.ValidationResultType)bookingSheetOrderProductValidationResult.Type;
            if (bookingSheetOrderProductValidationResult.Identification ==
                Ixritec.BusinessLayer.BookingSheets.Order.BookingSheetOrderProductValidationFailure
                    .ConfirmedQuantityIsDifferentThanSuggestedQuantity)
            {
                Identification = BookingSheetOrderProductValidationFailure.ConfirmedQuantityIsDifferentThanSuggestedQuantity;
            }
        }

        /// <summary>
        /// Only reachable through CreateAsync.
        /// </summary>
        private BookingSheetOrderProductValidationResult(ValidationResultType type, BookingSheetOrderProductValidationFailure identification, decimal overspentAmount, Budget budget)
        {
            Type = type;
            Identification = identification;
            OverspentAmount = overspentAmount;
            Budget = budget;
        }

        public ValidationResultType Type { get; }

        public BookingSheetOrderProductValidationFailure Identification { get; }

        public decimal OverspentAmount { get; }

        public Budget Budget { get; }
        /// <summary>
        /// The budget is awaited before construction, so the returned result already holds it, or
        /// null if the budget result has none. The identification is always OverspentBudget.
        /// </summary>
        internal static async Task<BookingSheetOrderProductValidationResult> CreateAsync(BookingSheetOrderValidationBudgetResult bookingSheetOrderValidationBudgetResult)
        {
            var budget = await bookingSheetOrderValidationBudgetResult.GetBudgetAsync();
            return new BookingSheetOrderProductValidationResult(bookingSheetOrderValidationBudgetResult.Type, BookingSheetOrderProductValidationFailure.OverspentBudget, bookingSheetOrderValidationBudgetResult.OverspentAmount, budget);
        }
    }
}
