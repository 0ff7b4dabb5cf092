namespace Ixritec.ApplicationLayer.Activities.ActivityActionsValidations
{
    using System.Collections.Generic;

    /// <summary>
    /// Result of checking a delete action, with no extra logic; the base Result is true only when
    /// no failures were passed in.
    /// </summary>
    public class DeleteActivityValidation : ActivityActionValidation<DeleteActivityValidationFailure>
    {
        internal DeleteActivityValidation(IEnumerable<DeleteActivityValidationFailure> deleteActivityValidations)
            : base(deleteActivityValidations)
        {
                
        }
    }
}
