/*
 * Wraps a business-layer non-check payment method type, passing it straight to the
 * PaymentMethodType base.
 */
using Ixritec.ApplicationLayer.Core.AyncSupport;

namespace Ixritec.ApplicationLayer.Payments
{
    public class HistoricalNonCheckPaymentMethodType : PaymentMethodType
    {
        internal HistoricalNonCheckPaymentMethodType(
            BusinessLayer.Payments.HistoricalNonCheckPaymentMethodType paymentMethodType)
            : base(paymentMethodType)
        {}
    }
}
