/*
 * Question failures: mandatory, custom, or a numeric range, decimal-place or digit-count
 * violation.
 */
namespace Ixritec.BusinessLayer.Forms
{
    public enum FormQuestionValidationFailure
    {
        QuestionIsMandatory,
        Custom,
        NumericAnswerNotValidRange,
        NumericAnswerNotValidDecimalPlaces,
        NumericAnswerNotValidNumbeOfDigits,
    }
}
