/*
 * Failures for activities without a customer, values 0 to 7. The names overlap the customer enum,
 * but WrongActivityStatusOperation is 7 here.
 */
namespace Ixritec.BusinessLayer.Activities
{
    public enum NonCustomerActivityValidationFailure
    {
        MandatoryFieldHasNoValue = 0,
        CannotStartActivityWhenOtherActivitiesAreInProgress = 1,
        CannotStartActivityWithNoType = 2,
        CannotStartActivityWithInvalidType = 3,
        NoDayInProgress = 4,
        WrongDayInProgress = 5,
        ActivityNotFromToday = 6,
        WrongActivityStatusOperation = 7
    }
}
