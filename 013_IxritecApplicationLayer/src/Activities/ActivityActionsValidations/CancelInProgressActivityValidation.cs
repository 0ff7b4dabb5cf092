namespace Ixritec.ApplicationLayer.Activities.ActivityActionsValidations
{
    using ActivityStatus = Ixritec.BusinessLayer.Activities.ActivityStatus;
    using System.Collections.Generic;

    using Ixritec.BusinessLayer.Activities;

    /// <summary>
    /// Result of checking whether an in-progress activity can be cancelled. It carries the failures
    /// and an optional business-layer status.
    /// </summary>
    public class CancelInProgressActivityValidation : ActivityActionValidation<CancelInProgressActivityValidationFailure>
    {
        internal CancelInProgressActivityValidation(
            IEnumerable<CancelInProgressActivityValidationFailure> cancelInProgressActivityValidations, 
            ActivityStatus? allowedStatusToCancel = null)
            : base(cancelInProgressActivityValidations)
        {
            // Stays null when the caller omits the status, which is the parameter's default.
            this.StatusToCancel = allowedStatusToCancel;
        }

        internal ActivityStatus? StatusToCancel { get; }
    }
}
