namespace Ixritec.ApplicationLayer.Activities.ActivityActionsValidations
{
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Result of checking a confirm action. IsConfirmButtonVisible is true when there are no
    /// failures or when none of them is WrongActivityStatus, so other failures keep the button
    /// shown.
    /// </summary>
    public class ConfirmActivityValidation : ActivityActionValidation<ConfirmActivityValidationFailure>
    {
        internal ConfirmActivityValidation(IEnumerable<ConfirmActivityValidationFailure> confirmActivityValidations)
            : base(confirmActivityValidations)
        {
        }

        public bool IsConfirmButtonVisible =>
            this.Result || this.FailedValidations.All(x => x != ConfirmActivityValidationFailure.WrongActivityStatus);
    }
}
