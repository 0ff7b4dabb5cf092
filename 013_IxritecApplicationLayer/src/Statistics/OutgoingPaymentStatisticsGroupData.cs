/*
 * One row of outgoing payment sums, holding a payment method type (null for the Other row).
 * SumPaymentTypesLessThanCount adds each payment's total into its Sum.
 */
using Ixritec.ApplicationLayer.Payments;

namespace Ixritec.ApplicationLayer.Statistics
{
    public class OutgoingPaymentStatisticsGroupData
    {
        private readonly PaymentMethodType _paymentMethodType;

        internal OutgoingPaymentStatisticsGroupData(PaymentMethodType paymentMethodType)
        {
            _paymentMethodType = paymentMethodType;
        }

        public PaymentMethodType PaymentMethodType
        {
            get { return _paymentMethodType; }
        }

        public decimal Sum { get; internal set; }
    }
}
