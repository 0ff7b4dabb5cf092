/*
 * Reasons a question answer fails validation; Custom is 0, followed by total space, numeric range,
 * decimal places, digit count and mandatory checks.
 */
namespace Ixritec.BusinessLayer.Monitorings
{
    public enum MonitoringQuestionValidationFailure
    {
        Custom,
        TotalSpaceSumNotValid,
        TotalSpaceNotDefined,
        NumericAnswerNotValidRange,
        NumericAnswerNotValidDecimalPlaces,
        NumericAnswerNotValidNumbeOfDigits,
        MandatoryQuestionNotAnswered
    }
}
