/*
 * Holds the failures from a delivery schedule check, and Result is true only when that list is
 * empty.
 */
using System.Collections.Generic;

namespace Ixritec.ApplicationLayer.Documents.Orders
{
    public class DeliveryScheduleValidation
    {
        private readonly List<DeliveryScheduleValidationFailure> _failedValidations;

        internal DeliveryScheduleValidation(List<DeliveryScheduleValidationFailure> failedValidations)
        {
            _failedValidations = failedValidations;
        }

        public bool Result
        {
            // True for an empty list and false as soon as one failure exists.
            get { return _failedValidations.Count == 0; }
        }

        public IEnumerable<DeliveryScheduleValidationFailure> FailedValidations
        {
            get { return _failedValidations; }
        }
    }
}
