/*
 * Same six names as BookingSheetType but in a different order, so the numeric values differ.
 */
namespace Ixritec.ApplicationLayer.BookingSheets.Order
{
    public enum BookingSheetOrderType
    {
        Suggested,
        FinalSuggested,
        ConfirmedSuggested,
        FinalConfirmedSuggested,
        Official,
        FinalOfficial
    }
}
