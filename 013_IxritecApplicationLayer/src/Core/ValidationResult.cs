/*
 * Wraps a sequence of failed validations. Result is true exactly when the sequence is empty.
 */
using System.Collections.Generic;
using System.Linq;
using Ixritec.ApplicationLayer.Infrastructure;

namespace Ixritec.ApplicationLayer.Core
{
    public class ValidationResult<T>
    {
        protected readonly IEnumerable<T> _failedValidations;

        public ValidationResult(IEnumerable<T> failedValidations)
        {
            _failedValidations = failedValidations;
        }

        /// <summary>
        /// The sequence is enumerated on each read, and a null sequence makes Any throw
        /// ArgumentNullException.
        /// </summary>
        public virtual bool Result => !_failedValidations.Any();

        public IEnumerable<T> FailedValidations => _failedValidations;
    }
}
