/*
 * Order finalization flow: checkout alone, or order header together with checkout.
 */
namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderScreenFlow
{
    public enum OrderFinalizationScreenType
    {
        CheckoutOnly,
        OrderHeaderAndCheckout
    }
}
