/*
 * Reasons a form question fails validation: a missing mandatory answer, a custom rule, or a
 * numeric answer that breaks its range, decimal-place limit or digit-count limit.
 */
namespace Ixritec.ApplicationLayer.Forms
{
	/// <summary>
	/// <inheritdoc cref="Ixritec.ApplicationLayer.Domains.Forms.FormQuestionValidationFailure"/>
	/// </summary>
	public enum FormQuestionValidationFailure
	{
		QuestionIsMandatory,
        Custom,
		NumericAnswerNotValidRange,
		NumericAnswerNotValidDecimalPlaces,
		NumericAnswerNotValidNumbeOfDigits
	}
}
