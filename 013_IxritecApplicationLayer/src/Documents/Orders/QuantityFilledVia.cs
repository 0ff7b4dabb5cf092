/*
 * Internal source of a filled quantity: none, manual entry or inventory.
 */
namespace Ixritec.ApplicationLayer.Documents.Orders
{
    internal enum QuantityFilledVia
    {
        None,
        Manually,
        Inventory
    }
}
