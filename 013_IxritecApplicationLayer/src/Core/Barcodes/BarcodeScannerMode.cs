/*
 * Scanner behaviour: focus the product, or also increase its quantity.
 */
namespace Ixritec.ApplicationLayer.Core.Barcodes
{
    public enum BarcodeScannerMode
    {
        FocusOnProductPlusIncrementQty,
        FocusOnProduct
    }
}
