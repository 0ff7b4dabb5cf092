/*
 * Gathers the validation results for one payment. Only code in this assembly can create it or add
 * results, and callers read them back as a read-only sequence.
 */
namespace Ixritec.BusinessLayer.Payments
{
    using System.Collections.Generic;
    using System.Linq;

    public class PaymentValidation
    {
        private readonly List<PaymentValidationResult> _failedValidations;

        internal PaymentValidation()
        {
            _failedValidations = new List<PaymentValidationResult>();
        }

        /// <summary>
        /// True when no result has Error type, so an empty list or one holding only non-error
        /// results gives true.
        /// </summary>
        public bool Result => FailedValidations.All(x => x.Type != Infrastructure.ValidationResultType.Error);

        public IEnumerable<PaymentValidationResult> FailedValidations => _failedValidations;

        internal void AddFailedValidation(PaymentValidationResult validationResult)
        {
            _failedValidations.Add(validationResult);
        }
    }
}
