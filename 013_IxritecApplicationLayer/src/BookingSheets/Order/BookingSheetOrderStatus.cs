/*
 * Booking sheet order states: suggested, final or cancelled.
 */
namespace Ixritec.ApplicationLayer.BookingSheets.Order
{
    public enum BookingSheetOrderStatus
    {
        Suggested,
        Final,
        Cancelled
    }
}
