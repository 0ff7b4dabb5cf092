/*
 * Holds the failures from a task validation. Result is true only when the failure list is empty,
 * and the list passed in is stored as given.
 */
using System.Collections.Generic;

namespace Ixritec.ApplicationLayer.Tasks
{
    public class TaskValidation
    {
        private readonly List<TaskValidationFailure> _failedValidations;

        internal TaskValidation(List<TaskValidationFailure> failedValidations)
        {
            _failedValidations = failedValidations;
        }

        public bool Result => _failedValidations.Count == 0;
        public IEnumerable<TaskValidationFailure> FailedValidations => _failedValidations;
    }
}
