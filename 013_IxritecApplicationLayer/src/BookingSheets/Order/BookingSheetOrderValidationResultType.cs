/*
 * Whether a booking sheet order validation result concerns budget or not.
 */
namespace Ixritec.ApplicationLayer.BookingSheets.Order
{
    public enum BookingSheetOrderValidationResultType
    {
        Budget,
        NonBudget
    }
}
