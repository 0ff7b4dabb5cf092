/*
 * Adapts a business-layer historical non-check payment method to the application layer: the base
 * receives the same business object, Type always reports NonCheck, and the non-check method type
 * is read on the custom task scheduler and wrapped, or null when absent.
 */
using System.Threading.Tasks;

namespace Ixritec.ApplicationLayer.Payments
{
    public class HistoricalNonCheckPaymentMethod : HistoricalPaymentMethod
    {
        /// <summary>
        /// Typed reference kept so PaymentMethodTypeNonCheck can be read.
        /// </summary>
        private readonly BusinessLayer.Payments.HistoricalNonCheckPaymentMethod
            _historicalNonCheckPaymentMethod;

        internal
            HistoricalNonCheckPaymentMethod(
                BusinessLayer.Payments.HistoricalNonCheckPaymentMethod historicalNonCheckPaymentMethod)
            : base(historicalNonCheckPaymentMethod)
        {
            _historicalNonCheckPaymentMethod = historicalNonCheckPaymentMethod;
        }

        public override PaymentMethodTypes Type
        {
            get { return PaymentMethodTypes.NonCheck; }
        }

        /// <summary>
        /// Retrieves the payment method type for the non check historical payment.
        /// </summary>
        public async Task<HistoricalNonCheckPaymentMethodType> GetPaymentMethodTypeNonCheckAsync()
        {
            HistoricalNonCheckPaymentMethodType returnValue = null;
            // returnValue is set inside the scheduled action and returned only after the await
            // completes.
            await Core.AyncSupport.CustomTaskScheduler.Schedule(
                () =>
                {
                    if (_historicalNonCheckPaymentMethod.PaymentMethodTypeNonCheck != null)
                    {
                        returnValue = new HistoricalNonCheckPaymentMethodType(_historicalNonCheckPaymentMethod.PaymentMethodTypeNonCheck);
                    }
                });
            return returnValue;
        }
    }
}
