/*
 * Built-in product details a booking sheet can show: real id, customer product code or barcodes.
 */
namespace Ixritec.ApplicationLayer.BookingSheets.Configurations.ProductAdditionalInfo
{
    public enum BuildInBookingSheetProductInformationType
    {
        ProductRealId,
        CustomerProductCode,
        MinimalUnitBarcode,
        DefautUnitBarcode
    }
}
