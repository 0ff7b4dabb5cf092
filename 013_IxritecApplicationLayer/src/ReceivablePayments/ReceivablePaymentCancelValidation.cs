/*
 * Collects the reasons a receivable payment cannot be canceled. Result is true only when nothing
 * was added. Add ignores a failure already present, using the list's equality check, so each
 * reason appears once.
 */
using System.Collections.Generic;
using System.Linq;
namespace Ixritec.ApplicationLayer.ReceivablePayments
{
    public class ReceivablePaymentCancelValidation
    {
        private readonly List<ReceivablePaymentCancelValidationFailure> _failedValidations;

        internal ReceivablePaymentCancelValidation()
        {
            _failedValidations = new List<ReceivablePaymentCancelValidationFailure>();
        }

        public IEnumerable<ReceivablePaymentCancelValidationFailure> FailedValidations => _failedValidations;

        public bool Result => !_failedValidations.Any();

        internal void Add(ReceivablePaymentCancelValidationFailure failure)
        {
            if (!_failedValidations.Contains(failure))
            {
                _failedValidations.Add(failure);
            }
        }
    }
}
