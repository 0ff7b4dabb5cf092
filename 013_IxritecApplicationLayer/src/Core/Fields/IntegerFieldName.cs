/*
 * Integer field identifiers; Reserved is value 0 and the default.
 */
namespace Ixritec.ApplicationLayer.Core.Fields
{
    public enum IntegerFieldName
    {
        Reserved,

        Quantity,

        InventoryQuantity
    }
}
