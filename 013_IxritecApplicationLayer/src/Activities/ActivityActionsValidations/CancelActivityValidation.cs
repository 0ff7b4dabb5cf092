namespace Ixritec.ApplicationLayer.Activities.ActivityActionsValidations
{
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Result of checking a cancel action. It also tells the UI whether the cancel button should be
    /// shown.
    /// </summary>
    public class CancelActivityValidation : ActivityActionValidation<CancelActivityValidationFailure>
    {
        private readonly CustomerActivity _customerActivity;

        internal CancelActivityValidation(CustomerActivity customerActivity, IEnumerable<CancelActivityValidationFailure> cancelActivityValidations)
            : base(cancelActivityValidations)
        {
            this._customerActivity = customerActivity;
        }

        /// <summary>
        /// The button stays visible when cancelling is allowed or when no failure is
        /// WrongActivityStatus; a single WrongActivityStatus failure hides it.
        /// </summary>
        public bool IsCancelButtonVisible =>
            this.Result || this.FailedValidations.All(
                x => x != CancelActivityValidationFailure.WrongActivityStatus);
    }
}
