using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Infrastructure;

namespace Ixritec.BusinessLayer.Documents.Compensations
{
    /// <summary>
    /// Represents compensated item validation part in validation process.
    /// </summary>
    public class CompensatedItemValidation
    {
        private readonly List<CompensatedItemValidationResult> _failedValidations;

        internal CompensatedItemValidation()
        {
            _failedValidations = new List<CompensatedItemValidationResult>();
        }

        /// <summary>
        /// True when no recorded result is an Error, and also true when nothing was
        /// recorded.
        /// </summary>
        public bool Result => FailedValidations.All(x => x.Type != ValidationResultType.Error);

        public IEnumerable<CompensatedItemValidationResult> FailedValidations => _failedValidations;

        /// <summary>
        /// Add failed validation result.
        /// </summary>
        /// <param name="validationResult"><see cref="CompensatedItemValidationResult"/></param>
        internal void AddFailedValidation(CompensatedItemValidationResult validationResult)
        {
            // The results are kept in the order they were added, and duplicates are kept.
            _failedValidations.Add(validationResult);
        }
    }
}
