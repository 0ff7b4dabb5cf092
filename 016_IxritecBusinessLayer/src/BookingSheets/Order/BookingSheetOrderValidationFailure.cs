/*
 * Only the first value is explicit, so the rest implicitly become 1, 2 and 3.
 */
namespace Ixritec.BusinessLayer.BookingSheets.Order
{
    public enum BookingSheetOrderValidationFailure
    {
        ContactAndSignatureRequired = 0,
        OverspentBudget,
        OneOrMoreBookingSheetOrderProductValidationsFailed,
        OneOrMoreValidationsFailed
    }
}
