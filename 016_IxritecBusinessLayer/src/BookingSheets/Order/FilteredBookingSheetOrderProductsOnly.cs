/*
 * Two product selections for an order: suggested (0) or confirmed (1).
 */
namespace Ixritec.BusinessLayer.BookingSheets.Order
{
    public enum FilteredBookingSheetOrderProductsOnly
    {
        Suggested = 0,
        Confirmed = 1
    }
}
