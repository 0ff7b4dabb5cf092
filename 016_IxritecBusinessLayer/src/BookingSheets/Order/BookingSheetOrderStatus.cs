/*
 * Booking sheet order states; Suggested, value 0, is the default.
 */
namespace Ixritec.BusinessLayer.BookingSheets.Order
{
    public enum BookingSheetOrderStatus
    {
        Suggested = 0,
        Final = 1,
        Cancelled = 2
    }
}
