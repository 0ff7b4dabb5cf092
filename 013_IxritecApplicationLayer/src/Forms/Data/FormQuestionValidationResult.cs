/*
 * Wraps a business-layer validation result and exposes its type, failure identification and custom
 * text to the application layer. Every read goes to the wrapped object.
 */
using Ixritec.ApplicationLayer.Infrastructure;

namespace Ixritec.ApplicationLayer.Forms.Data
{
    public class FormQuestionValidationResult
    {
        private readonly BusinessLayer.Forms.FormQuestionValidationResult _formQuestionValidationResult;

        internal FormQuestionValidationResult(
            BusinessLayer.Forms.FormQuestionValidationResult formQuestionValidationResult)
        {
            _formQuestionValidationResult = formQuestionValidationResult;
        }

        public ValidationResultType Type
        {
            // The result type is converted by a plain enum cast, so the application-layer enum
            // must keep the same numeric values as the business-layer one.
            get { return (ValidationResultType)_formQuestionValidationResult.Type; }
        }

        public FormQuestionValidationFailure Identification
        {
            // Also converted by a cast, which relies on the two failure enums sharing numeric
            // values.
            get { return (FormQuestionValidationFailure)_formQuestionValidationResult.Identification; }
        }

        public string CustomValidationText
        {
            get { return _formQuestionValidationResult.CustomValidationText; }
        }
    }
}
