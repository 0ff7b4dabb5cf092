/*
 * Reasons deleting an activity is refused: status, context, past, multi-user or external
 * non-customer activities, and organizer.
 */
namespace Ixritec.ApplicationLayer.Activities.ActivityActionsValidations
{
    public enum DeleteActivityValidationFailure
    {
        WrongActivityStatus,
        CannotDeleteActivityInCurrentContext,
        CannotDeleteNonCustomerActivityFromPast,
        CannotDeleteMultiUserNonCustomerActivity,
        CannotDeleteExternalNonCustomerActivity,
        CannotDeleteOrganizedByOtherUser
    }
}
