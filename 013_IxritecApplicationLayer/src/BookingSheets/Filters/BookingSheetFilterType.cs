/*
 * Booking sheet filters, one for each of the six definition codelists.
 */
namespace Ixritec.ApplicationLayer.BookingSheets.Filters
{
    public enum BookingSheetFilterType
    {
        DefinitionCodelist1,
        DefinitionCodelist2,
        DefinitionCodelist3,
        DefinitionCodelist4,
        DefinitionCodelist5,
        DefinitionCodelist6
    }
}
