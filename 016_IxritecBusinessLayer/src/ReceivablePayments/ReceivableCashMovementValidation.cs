/*
 * Collects the failures found while validating a receivable cash movement. Result is true when no
 * collected failure has type Error, so an empty list, or a list holding only non-error entries,
 * still passes.
 */
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.ReceivablePayments.Repository;

namespace Ixritec.BusinessLayer.ReceivablePayments
{
    public class ReceivableCashMovementValidation
    {
        private readonly List<ReceivableCashMovementValidationResult> _failedValidations;

        internal ReceivableCashMovementValidation()
        {
            _failedValidations = new List<ReceivableCashMovementValidationResult>();
        }

        public bool Result => FailedValidations.All(x => x.Type != Infrastructure.ValidationResultType.Error);

        public IEnumerable<ReceivableCashMovementValidationResult> FailedValidations => _failedValidations;

        internal void AddFailedValidation(ReceivableCashMovementValidationResult validationResult)
        {
            _failedValidations.Add(validationResult);
        }
    }
}
