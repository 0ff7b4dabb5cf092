/*
 * Reasons starting an activity is refused: type, customer activity or credit block, activities
 * already in progress or opened, trip membership, other user's activity, and position.
 * QuickStartActivityValidationFailure repeats several of these names as a separate type.
 */
namespace Ixritec.ApplicationLayer.Activities.ActivityActionsValidations
{
    public enum StartActivityValidationFailure
    {
        CannotStartActivityWithNoType,
        CannotStartActivityWithInvalidType,
        CannotStartActivityOnCustomerWithActivityBlock,
        CannotStartActivityWhenOtherActivitiesAreInProgress,
        ActivityFromOldTrip,
        WrongActivityStatus,
        ActivityOutsideCurrentTrip,
        NoRunningTrip,
        WrongRunningTrip,
        CannotStartOtherUserActivity,
        ActivityForCustomerAlreadyOpened,
        ActivityOutOfPosition,
        NoOutOfPositionReasonSelected,
        CustomerPositionIsEmpty,
        CustomerIsCreditBlocked,
    }
}
