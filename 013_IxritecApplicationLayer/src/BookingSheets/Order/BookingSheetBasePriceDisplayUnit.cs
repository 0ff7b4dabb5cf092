/*
 * Unit used to display booking sheet base prices.
 */
namespace Ixritec.ApplicationLayer.BookingSheets.Order
{
    public enum BookingSheetBasePriceDisplayUnit
    {
        Atomic,
        Minimum,
        Default
    }
}
