/*
 * Booking sheet definition states; the zero default is New, not None.
 */
namespace Ixritec.ApplicationLayer.BookingSheets.Definition
{
    public enum BookingSheetDefinitionStatus
    {
        New,
        Suggested,
        Confirmed,
        NotSold,
        None
    }
}
