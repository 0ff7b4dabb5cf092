namespace Ixritec.ApplicationLayer.Activities.ActivityActionsValidations
{
    using System.Collections.Generic;

    /// <summary>
    /// Result of checking a pause action, with no extra members; it passes only when the failure
    /// list is empty, as decided by the base Result.
    /// </summary>
    public class PauseActivityValidation : ActivityActionValidation<PauseActivityValidationFailure>
    {
        internal PauseActivityValidation(IEnumerable<PauseActivityValidationFailure> pauseActivityValidations)
            : base(pauseActivityValidations)
        {
        }
    }
}
