/*
 * The payment method is either a check (1) or not (0).
 */
namespace Ixritec.BusinessLayer.Payments
{
    public enum PaymentMethodTypes  // Ensure matches PaymentMethod.PaymentMethodType
    {
        NonCheck = 0,
        Check = 1
    }
}
