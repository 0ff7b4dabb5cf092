/*
 * Distinguishes booking sheet orders from booking sheet logs.
 */
namespace Ixritec.ApplicationLayer.BookingSheets.Order
{
    public enum BookingSheetItemType
    {
        BookingSheetOrder,
        BookingSheetLog
    }
}
