/*
 * Form answer failures: a question failed validation or a mandatory signature is missing.
 */
namespace Ixritec.BusinessLayer.Forms
{
    public enum FormAnswerValidationFailure
    {
        OneOrMoreQuestionValidationsFailed,
        SignatureIsMandatory,
    }
}
