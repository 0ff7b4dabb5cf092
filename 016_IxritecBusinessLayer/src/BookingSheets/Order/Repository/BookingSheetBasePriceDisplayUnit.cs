/*
 * Display units for booking sheet base prices, values 0 to 2.
 */
namespace Ixritec.BusinessLayer.BookingSheets.Order.Repository
{
    public enum BookingSheetBasePriceDisplayUnit
    {
        Atomic = 0,
        Minimum = 1,
        Default = 2
    }
}
