/*
 * Reasons pausing an activity is refused: wrong status or not allowed.
 */
namespace Ixritec.ApplicationLayer.Activities.ActivityActionsValidations
{
    public enum PauseActivityValidationFailure
    {
        WrongActivityStatus,
        NotAllowed
    }
}
