/*
 * Holds the failures found when validating a receivable payment. Result is true only when the
 * failure sequence is empty, and derived types may override it.
 */
using System.Collections.Generic;
using System.Linq;

namespace Ixritec.ApplicationLayer.ReceivablePayments
{
    public class PayReceivableValidation
    {
        internal PayReceivableValidation(IEnumerable<PayReceivableValidationFailure> failedValidations)
        {
            FailedValidations = failedValidations;
        }

        public IEnumerable<PayReceivableValidationFailure> FailedValidations { get; }

        public virtual bool Result => !FailedValidations.Any();
    }
}
