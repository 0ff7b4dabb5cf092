/*
 * Wraps a business-layer non-check payment method type and can produce the matching payment method
 * wrapper asynchronously through the custom task scheduler.
 */
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;

namespace Ixritec.ApplicationLayer.Payments
{
    public class NonCheckPaymentMethodType : EditablePaymentMethodType
    {
        private readonly BusinessLayer.Payments.NonCheckPaymentMethodType _nonCheckPaymentMethodType;

        internal NonCheckPaymentMethodType(BusinessLayer.Payments.NonCheckPaymentMethodType nonCheckPaymentMethodType,
            decimal? totalValue)
            : base(nonCheckPaymentMethodType, totalValue)
        {
            _nonCheckPaymentMethodType = nonCheckPaymentMethodType;
        }

        public async Task<NonCheckPaymentMethod> GetPaymentMethodAsync()
        {
            NonCheckPaymentMethod result = null;

            // Both the business-layer lookup and the wrapping run inside the scheduled work; the
            // captured result is returned after the await.
            await CustomTaskScheduler.Schedule(() =>
            {
                var nonCheckPaymentMethod = _nonCheckPaymentMethodType.GetPaymentMethod();
                result = NonCheckPaymentMethod.Create(nonCheckPaymentMethod);
            });

            return result;
        }
    }
}
