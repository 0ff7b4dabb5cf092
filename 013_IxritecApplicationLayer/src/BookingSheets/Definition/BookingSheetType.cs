/*
 * Booking sheet kinds: official and suggested variants, plus their final and confirmed forms.
 */
namespace Ixritec.ApplicationLayer.BookingSheets.Definition
{
    public enum BookingSheetType
    {
        Official,
        FinalOfficial,
        Suggested,
        FinalSuggested,
        ConfirmedSuggested,
        FinalConfirmedSuggested
    }
}
