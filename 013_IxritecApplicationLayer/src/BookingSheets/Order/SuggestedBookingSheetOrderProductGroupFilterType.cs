/*
 * Filter for suggested order product groups: none, confirmed or suggested.
 */
namespace Ixritec.ApplicationLayer.BookingSheets.Order
{
    internal enum SuggestedBookingSheetOrderProductGroupFilterType
    {
        None,
        Confirmed,
        Suggested
    }
}
