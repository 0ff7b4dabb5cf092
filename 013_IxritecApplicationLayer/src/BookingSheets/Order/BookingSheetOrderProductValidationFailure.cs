/*
 * Reasons a booking sheet order product fails validation.
 */
namespace Ixritec.ApplicationLayer.BookingSheets.Order
{
    public enum BookingSheetOrderProductValidationFailure
    {
        OverspentBudget,
        ConfirmedQuantityIsDifferentThanSuggestedQuantity
    }
}
