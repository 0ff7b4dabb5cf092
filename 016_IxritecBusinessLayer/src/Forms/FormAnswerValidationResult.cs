/*
 * Pairs a validation severity with the identification of which form-answer check failed; both come
 * from the internal constructor and can be changed only inside the assembly.
 */
using Ixritec.BusinessLayer.Infrastructure;

namespace Ixritec.BusinessLayer.Forms
{
    public class FormAnswerValidationResult
    {
        internal FormAnswerValidationResult(ValidationResultType type, FormAnswerValidationFailure identification)
        {
            this.Type = type;
            this.Identification = identification;
        }

        public ValidationResultType Type
        {
            get;
            internal set;
        }

        public FormAnswerValidationFailure Identification
        {
            get;
            internal set;
        }
    }
}
