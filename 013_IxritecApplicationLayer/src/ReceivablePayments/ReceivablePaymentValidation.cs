/*
 * Collects the validation results of a receivable payment. Every added result is kept, including
 * duplicates. Result is true when none of them has type Error, so an empty list or a list with
 * only non-error results passes.
 */
using System.Linq;
using System.Collections.Generic;

namespace Ixritec.ApplicationLayer.ReceivablePayments
{
    public class ReceivablePaymentValidation
    {
        private readonly List<ReceivablePaymentValidationResult> _failedValidations;

        internal ReceivablePaymentValidation()
        {
            _failedValidations = new List<ReceivablePaymentValidationResult>();
        }

        public bool Result
        {
            get
            {
                return FailedValidations.All(x => x.Type != Infrastructure.ValidationResultType.Error);
            }
        }

        public IEnumerable<ReceivablePaymentValidationResult> FailedValidations
        {
            get { return _failedValidations; }
        }

        internal void AddFailedValidation(ReceivablePaymentValidationResult validationResult)
        {
            _failedValidations.Add(validationResult);
        }
    }
}
