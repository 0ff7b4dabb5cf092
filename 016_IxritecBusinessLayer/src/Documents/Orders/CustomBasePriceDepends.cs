/*
 * Inputs a custom base price can depend on, values 0 to 2.
 */
namespace Ixritec.BusinessLayer.Documents.Orders
{
    public enum CustomBasePriceDepends
    {
        Wholesaler,
        DeliveryDate,
        OrderProductGeneralInfo,
    }
}
