/*
 * Validation message kinds for total space sums, numeric range, decimal places, digit count and
 * unanswered mandatory questions.
 */
namespace Ixritec.ApplicationLayer.Monitorings
{
	public enum ValidationMessageType
	{
		TotalSpaceSumError,
		TotalSpaceNotDefinedWarning,
		NumericAnswerNotValidRange,
		NumericAnswerNotValidDecimalPlaces,
		NumericAnswerNotValidNumbeOfDigits,
		MandatoryQuestionNotAnswered,
	}
}
