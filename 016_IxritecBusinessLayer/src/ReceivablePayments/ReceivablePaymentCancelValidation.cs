/*
 * Collects the failures from the payment cancellation checks, which CancelRepository.CanCancel
 * fills. Result is true unless some collected failure has type Error, so an empty list means every
 * check passed.
 */
using System.Collections.Generic;
using System.Linq;

namespace Ixritec.BusinessLayer.ReceivablePayments
{
    public class ReceivablePaymentCancelValidation
    {
        private List<ReceivablePaymentCancelValidationResult> _failedValidations;

        internal ReceivablePaymentCancelValidation()
        {
            _failedValidations = new List<ReceivablePaymentCancelValidationResult>();
        }

        public bool Result => _failedValidations.All(x => x.Type != Infrastructure.ValidationResultType.Error);

        public IEnumerable<ReceivablePaymentCancelValidationResult> FailedValidations => _failedValidations;

        internal void AddFailedValidation(ReceivablePaymentCancelValidationResult failedValidation)
        {
            _failedValidations.Add(failedValidation);
        }
    }
}
