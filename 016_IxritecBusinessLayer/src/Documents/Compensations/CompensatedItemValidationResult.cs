/*
 * Holds the outcome of validating a compensated item: a result type and failure identification
 * fixed at construction, plus an optional custom text and id.
 */
using Ixritec.BusinessLayer.Infrastructure;

namespace Ixritec.BusinessLayer.Documents.Compensations
{
    public class CompensatedItemValidationResult
    {
        internal CompensatedItemValidationResult(ValidationResultType type, CompensatedItemValidationFailure identification)
        {
            Type = type;
            Identification = identification;
        }
        /// <summary>
        /// Chains to the two-argument constructor, so type and identification are assigned before
        /// the custom id and text.
        /// </summary>
        internal CompensatedItemValidationResult(ValidationResultType type, CompensatedItemValidationFailure identification, string customValidationText, string customValidationId) : this(type, identification)
        {
            CustomValidationId = customValidationId;
            CustomValidationText = customValidationText;
        }

        public ValidationResultType Type { get; private set; }
        public CompensatedItemValidationFailure Identification { get; private set; }

        public string CustomValidationId { get; internal set; }
        public string CustomValidationText { get; internal set; }
    }
}
