/*
 * Reasons cancelling an activity is refused: wrong status or missing no-visit details.
 */
namespace Ixritec.ApplicationLayer.Activities.ActivityActionsValidations
{
    public enum CancelActivityValidationFailure
    {
        WrongActivityStatus,
        NoVisitReasonNotFilled,
        NoVisitPhotoNotFilled,
    }
}
