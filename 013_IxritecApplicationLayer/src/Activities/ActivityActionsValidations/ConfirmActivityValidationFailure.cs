/*
 * Reasons confirming an activity is refused: existing related objects or wrong status.
 */
namespace Ixritec.ApplicationLayer.Activities.ActivityActionsValidations
{
    public enum ConfirmActivityValidationFailure
    {
        CannotRevertActivityDueToAlreadyExistingRelatedObjects,
        WrongActivityStatus,
    }
}
