/*
 * Reasons quick-starting an activity is refused: no running trip, other activities in progress,
 * customer block, an already planned or opened activity, or a credit block.
 */
namespace Ixritec.ApplicationLayer.Activities
{
    public enum QuickStartActivityValidationFailure
    {
        NoRunningTrip,
        CannotStartActivityWhenOtherActivitiesAreInProgress,
        CannotStartActivityOnCustomerWithActivityBlock,
        ActivityForCustomerAlreadyPlanned,
        ActivityForCustomerAlreadyOpened,
        CustomerIsCreditBlocked
    }
}
