/*
 * Read-only application-layer view of a business payment method type, exposing its value range,
 * name, type and signature requirement. Instances are created only inside this assembly. Equality
 * and hashing follow the wrapped type's PaymentTypeInternalId, so two wrappers of one method type
 * match in collections and comparisons.
 */
using Ixritec.ApplicationLayer.Core.Attributes;

namespace Ixritec.ApplicationLayer.Payments
{
    public abstract class PaymentMethodType
    {
        private readonly BusinessLayer.Payments.PaymentMethodType _paymentMethodType;

        internal PaymentMethodType(BusinessLayer.Payments.PaymentMethodType paymentMethodType)
        {
            _paymentMethodType = paymentMethodType;
        }

        /// <summary>
        /// The validation attributes cap the minimum at 14 digits with at most 4 after the decimal
        /// point; MaxValue below carries the same limits and may be null.
        /// </summary>
        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal MinValue => _paymentMethodType.MinValue;

        internal BusinessLayer.Payments.PaymentMethodType BlPaymentMethodType => _paymentMethodType;

        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal? MaxValue => _paymentMethodType.MaxValue;

        public string Name => _paymentMethodType.Name;

        /// <summary>
        /// Both enum properties cast by numeric value, so the application-layer enums must keep the
        /// same underlying values as the business-layer ones.
        /// </summary>
        public PaymentMethodTypes Type => (Ixritec.ApplicationLayer.Payments.PaymentMethodTypes)_paymentMethodType.Type;

        public PaymentSignatureFieldRequirementType SignatureRequirementType => (Ixritec.ApplicationLayer.Payments.PaymentSignatureFieldRequirementType)_paymentMethodType.SignatureRequirementType;

        /// <summary>
        /// Two instances are equal when both wrap a business object with the same
        /// PaymentTypeInternalId; if either wraps null, reference equality decides. GetHashCode is
        /// overridden to match.
        /// </summary>
        public override bool Equals(object obj)
        {
            var equals = false;
            if (obj is PaymentMethodType paymentMethodType)
            {
                equals = base.Equals(obj);
                if (BlPaymentMethodType != null && paymentMethodType.BlPaymentMethodType != null)
                {
                    equals = BlPaymentMethodType.PaymentTypeInternalId == paymentMethodType.BlPaymentMethodType.PaymentTypeInternalId;
                }
            }
            return equals;
        }

        public override int GetHashCode()
        {
            if (BlPaymentMethodType != null)
            {
                // Equal ids give equal hashes, which keeps hashing consistent with Equals.
                return BlPaymentMethodType.PaymentTypeInternalId.GetHashCode();
            }
            return base.GetHashCode();
        }
    }
}
