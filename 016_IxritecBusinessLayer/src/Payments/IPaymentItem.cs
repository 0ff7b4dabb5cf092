/*
 * A payment item that exposes its type and can be compared for equality with another item.
 */
namespace Ixritec.BusinessLayer.Payments
{
    public interface IPaymentItem
    {
        PaymentItemType Type { get; }
        bool Equals(IPaymentItem paymentItem);
    }
}
