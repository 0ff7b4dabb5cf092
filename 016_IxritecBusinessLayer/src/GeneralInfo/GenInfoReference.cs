/*
 * Objects general info can reference, with explicit non-contiguous codes, so declaration order
 * does not matter.
 */
namespace Ixritec.BusinessLayer.GeneralInfo
{
    public enum GenInfoReference
    {
        Product = 3,
        Customer = 1,
        Order = 6,
        OrderRow = 8,
        ProductAtCustomer = 18,
        ProductAtOrder = 20,
    }
}
