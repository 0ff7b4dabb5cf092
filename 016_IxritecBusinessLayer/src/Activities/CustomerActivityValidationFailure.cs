/*
 * Failures a customer activity operation can report, numbered 0 to 16. Values 0 to 3 share names
 * and numbers with NonCustomerActivityValidationFailure. WrongActivityStatusOperation is 5 here
 * but 7 there, so converting between the two by number mismatches.
 */
namespace Ixritec.BusinessLayer.Activities
{
    public enum CustomerActivityValidationFailure
    {
        MandatoryFieldHasNoValue = 0,
        CannotStartActivityWhenOtherActivitiesAreInProgress = 1,
        CannotStartActivityWithNoType = 2,
        CannotStartActivityWithInvalidType = 3,
        CannotStartActivityOnCustomerWithActivityBlock = 4,
        WrongActivityStatusOperation = 5,
        MandatoryFormNotFilled = 6,
        MandatoryMonitoringNotFilled = 7,
        MandatoryTaskNotFilled = 8,
        ReceivablesIssuedAndDueTodayAreUnpaid = 9,
        OrderNotFilledAndNoNoOrderReasonSelected = 10,
        CannotRevertActivityDueToAlreadyExistingRelatedObjects = 11,
        LockedActivityStepsNotCompleted = 12,
        ActivityOutOfPosition = 13,
        NoOutOfPositionReasonSelected = 14,
        NoVisitReasonNotFilled = 15,
        NoVisitPhotoNotFilled = 16
    }
}
