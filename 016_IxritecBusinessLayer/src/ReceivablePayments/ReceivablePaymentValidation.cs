/*
 * Collects the failures found while validating a receivable payment. Result is true only when none
 * of them has type Error, so warnings alone, or an empty list, still let the payment pass.
 */
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.ReceivablePayments.Repository;

namespace Ixritec.BusinessLayer.ReceivablePayments
{
    public class ReceivablePaymentValidation
    {
        private readonly List<ReceivablePaymentValidationResult> _failedValidations;

        internal ReceivablePaymentValidation()
        {
            _failedValidations = new List<ReceivablePaymentValidationResult>();
        }

        public bool Result => FailedValidations.All(x => x.Type != Infrastructure.ValidationResultType.Error);

        public IEnumerable<ReceivablePaymentValidationResult> FailedValidations => _failedValidations;

        internal void AddFailedValidation(ReceivablePaymentValidationResult validationResult)
        {
            _failedValidations.Add(validationResult);
        }
    }
}
