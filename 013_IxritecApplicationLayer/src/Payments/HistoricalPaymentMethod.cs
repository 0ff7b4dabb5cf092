/*
 * Abstract wrapper around a business-layer payment method, whose subclasses report which kind of
 * method they are.
 */
using Ixritec.BusinessLayer.Payments;

namespace Ixritec.ApplicationLayer.Payments
{
    public abstract class HistoricalPaymentMethod
    {
        private readonly PaymentMethod _paymentMethod;

        internal HistoricalPaymentMethod(PaymentMethod paymentMethod)
        {
            _paymentMethod = paymentMethod;
        }

        public abstract PaymentMethodTypes Type { get; }
    }
}
