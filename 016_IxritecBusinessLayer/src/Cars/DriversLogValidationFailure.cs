/*
 * Driver's log failures, values 0 to 5. They cover mandatory fields, a concurrent log, mileage and
 * date order, and expense checks.
 */
namespace Ixritec.BusinessLayer.Cars
{
    public enum DriversLogValidationFailure
    {
        MandatoryFieldHasNoValue = 0,
        AnotherDriversLogIsInProgress = 1,
        MileageAtEndIsLessAsMileageAtStart = 2,
        MileageAtStartIsLessAsLastDriversLogMileageAtEnd = 3,
        DateIsLessAsLastDriversLogDate = 4,
        OneOrMoreExpenseValidationsFailed = 5
    }
}
