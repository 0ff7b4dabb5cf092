/*
 * The only product-line failure for a booking sheet order, value zero.
 */
namespace Ixritec.BusinessLayer.BookingSheets.Order
{
    public enum BookingSheetOrderProductValidationFailure
    {
        ConfirmedQuantityIsDifferentThanSuggestedQuantity = 0
    }
}
