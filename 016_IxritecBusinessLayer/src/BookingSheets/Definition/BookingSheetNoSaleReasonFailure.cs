/*
 * Single no-sale-reason failure for booking sheets, with value zero.
 */
namespace Ixritec.BusinessLayer.BookingSheets.Definition
{
    public enum BookingSheetNoSaleReasonFailure
    {
        ExistsBookingSheetOrderOnActivity = 0
    }
}
