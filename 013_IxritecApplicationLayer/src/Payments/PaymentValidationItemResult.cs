/*
 * Holds a business-layer payment validation result, set once through its internal constructor.
 */
namespace Ixritec.ApplicationLayer.Payments
{
    public class PaymentValidationItemResult
    {
        private readonly BusinessLayer.Payments.PaymentValidationResult _paymentValidationResult;

        internal PaymentValidationItemResult(BusinessLayer.Payments.PaymentValidationResult paymentValidationResult)
        {
            _paymentValidationResult = paymentValidationResult;
        }
    }
}
