/*
 * Wraps a business-layer non-check payment method together with its method type for the
 * application layer.
 */
using Ixritec.ApplicationLayer.Core.AyncSupport;

namespace Ixritec.ApplicationLayer.Payments
{
    public class NonCheckPaymentMethod : EditablePaymentMethod
    {
        private readonly BusinessLayer.Payments.NonCheckPaymentMethod _nonCheckPaymentMethod;
        /// <summary>
        /// Null when the business-layer method has no non-check type.
        /// </summary>
        private NonCheckPaymentMethodType _paymentMethodType;

        private NonCheckPaymentMethod(BusinessLayer.Payments.NonCheckPaymentMethod nonCheckPaymentMethod) : base(
            nonCheckPaymentMethod)
        {
            _nonCheckPaymentMethod = nonCheckPaymentMethod;
        }

        public NonCheckPaymentMethodType PaymentMethodType => _paymentMethodType;

        public override PaymentMethodTypes Type => PaymentMethodTypes.NonCheck;

        internal static NonCheckPaymentMethod Create(BusinessLayer.Payments.NonCheckPaymentMethod nonCheckPaymentMethod)
        {
            // The type wrapper is given null as its total value, and it is built only when the
            // business-layer method has a type.
            return new NonCheckPaymentMethod(nonCheckPaymentMethod)
            {
                _paymentMethodType =
                    nonCheckPaymentMethod.PaymentMethodTypeNonCheck != null
                        ? new NonCheckPaymentMethodType(nonCheckPaymentMethod.PaymentMethodTypeNonCheck, null)
                        : null
            };
        }
    }
}
