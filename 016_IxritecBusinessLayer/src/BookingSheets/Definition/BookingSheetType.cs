/*
 * Booking sheet kinds; each base kind is followed by its Final variant, one value higher.
 */
namespace Ixritec.BusinessLayer.BookingSheets.Definition
{
    public enum BookingSheetType
    {
        Official = 0,
        FinalOfficial = 1,
        Suggested = 2,
        FinalSuggested = 3,
        ConfirmedSuggested = 4,
        FinalConfirmedSuggested = 5
    }
}
