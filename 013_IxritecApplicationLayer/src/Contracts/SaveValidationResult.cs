/*
 * Holds the failed validations from a save and reports success when there are none.
 */
using System.Collections.Generic;
using System.Linq;

namespace Ixritec.ApplicationLayer.Contracts
{
    public class SaveValidationResult
    {
        private readonly IEnumerable<ValidationResult> _failedValidation;
        #region constructors

        internal SaveValidationResult(IEnumerable<ValidationResult> failedValidation)
        {
            _failedValidation = failedValidation;
        }

        #endregion constructors
        #region properties

        public bool Result
        {
            // Any enumerates the sequence on each read. An empty sequence gives true, and a null
            // one throws ArgumentNullException.
            get { return !_failedValidation.Any(); }
        }

        public IEnumerable<ValidationResult> FailedValidations
        {
            get { return _failedValidation; }
        }

        #endregion properties
    }
}
