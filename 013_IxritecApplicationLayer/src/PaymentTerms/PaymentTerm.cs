/*
 * Wraps a business-layer payment term in a read-only application-layer view that forwards every
 * property to the wrapped object. Two views are equal when both their Id and PaymentTermInternalId
 * match.
 */
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.Attributes;

namespace Ixritec.ApplicationLayer.PaymentTerms
{
    public class PaymentTerm
    {
        #region Private Data

        private readonly BusinessLayer.PaymentTerms.PaymentTerm _paymentTerm;

        #endregion

        internal PaymentTerm(BusinessLayer.PaymentTerms.PaymentTerm paymentTerm)
        {
            _paymentTerm = paymentTerm;
        }
        /// <summary>
        /// These attributes declare the allowed precision of the forwarded value: at most 14
        /// digits, of which at most 4 are decimal places.
        /// </summary>
        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal? DecimalField => _paymentTerm.DecimalField;
        public int? PaymentTermInternalId => _paymentTerm.PaymentTermInternalId;
        public string Id => _paymentTerm.Id;
        public string Description => _paymentTerm.Description;
        public string TextField => _paymentTerm.TextField;
        public int? IntegerField => _paymentTerm.IntegerField;
        /// <summary>
        /// Any object that is not a PaymentTerm, including null, gives false. Two terms whose Id
        /// and internal id are both null also count as equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            var equals = false;
            var other = obj as PaymentTerm;
            if (null != other)
                equals = (Id == other.Id && PaymentTermInternalId == other.PaymentTermInternalId);
            return equals;
        }
        #region Internal Members

        /// <summary>
        /// Lets other application-layer code reach the wrapped business object.
        /// </summary>
        internal BusinessLayer.PaymentTerms.PaymentTerm BlPaymentTerm => _paymentTerm;

        #endregion
    }
}
