/*
 * Field a barcode is matched on: barcode, serial number or tag number.
 */
namespace Ixritec.BusinessLayer.PosMaterials
{
    public enum PosMaterialBarcodeMatchingField
    {
        Barcode,
        SerialNumber,
        TagNumber
    }
}
