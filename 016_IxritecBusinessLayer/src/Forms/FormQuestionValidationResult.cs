using Ixritec.BusinessLayer.Infrastructure;

namespace Ixritec.BusinessLayer.Forms
{
    /// <summary>
    /// Predstavuje informacie o zlyhanĂ˝ch rĂˇmci validĂˇcie.
    /// </summary>
    public class FormQuestionValidationResult
    {
        /// <summary>
        /// The type decides whether this failure blocks the Result of FormQuestionValidation.
        /// </summary>
        internal FormQuestionValidationResult(ValidationResultType type, FormQuestionValidationFailure identification, string customValidationText)
        {
            Type = type;
            Identification = identification;
            CustomValidationText = customValidationText;
        }

        /// <summary>
        /// Typ vĂ˝sledku validĂˇcie
        /// </summary>
        public ValidationResultType Type { get; internal set; }

        /// <summary>
        /// Identifikatro zlyhanĂ˝ch validĂˇciĂ­
        /// </summary>
        public FormQuestionValidationFailure Identification { get; internal set; }

        /// <summary>
        /// Vlastny text zlyhanÄ‚Ë‡ validĂˇcie
        /// </summary>
        public string CustomValidationText { get; internal set; }
    }
}
