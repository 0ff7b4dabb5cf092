/*
 * Reasons a booking sheet order fails validation, including failures of its products.
 */
namespace Ixritec.ApplicationLayer.BookingSheets.Order
{
    public enum BookingSheetOrderValidationFailure
    {
        ContactAndSignatureRequired,
        OverspentBudget,
        OneOrMoreBookingSheetOrderProductValidationsFailed
    }
}
