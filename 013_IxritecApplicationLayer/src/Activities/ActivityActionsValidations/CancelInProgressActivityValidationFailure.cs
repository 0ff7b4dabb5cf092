/*
 * Reasons cancelling an in-progress activity is refused, including already existing related
 * objects.
 */
namespace Ixritec.ApplicationLayer.Activities.ActivityActionsValidations
{
    public enum CancelInProgressActivityValidationFailure
    {
        WrongActivityStatus,
        CannotRevertActivityDueToAlreadyExistingRelatedObjects
    }
}
