/*
 * Base application-layer wrapper for one failed payment check, exposing its result type and
 * failure identification.
 */
using Ixritec.ApplicationLayer.Infrastructure;

namespace Ixritec.ApplicationLayer.Payments
{
    public class PaymentValidationResult
    {
        private readonly BusinessLayer.Payments.PaymentValidationResult _paymentValidationResult;

        internal PaymentValidationResult(BusinessLayer.Payments.PaymentValidationResult paymentValidationResult)
        {
            _paymentValidationResult = paymentValidationResult;
        }

        /// <summary>
        /// Both enums are cast by numeric value, so the two layers' enum members must keep matching
        /// underlying values.
        /// </summary>
        public ValidationResultType Type => (Ixritec.ApplicationLayer.Infrastructure.ValidationResultType)_paymentValidationResult.Type;

        public PaymentValidationFailure Identification => (Ixritec.ApplicationLayer.Payments.PaymentValidationFailure)_paymentValidationResult.Identification;
    }
}
