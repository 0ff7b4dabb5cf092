/*
 * The only failure is that a booking sheet order already exists on the current activity.
 */
namespace Ixritec.ApplicationLayer.BookingSheets.Definition
{
    public enum BookingSheetNoSaleReasonFailure
    {
        ExistsBookingSheetOrderOnCurrentActivity
    }
}
