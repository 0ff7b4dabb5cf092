namespace Ixritec.ApplicationLayer.Activities.ActivityActionsValidations
{
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Base for the result of checking whether an activity action may run. It holds the failures,
    /// and Result is true only when there are none, unless a subclass overrides it.
    /// </summary>
    public abstract class ActivityActionValidation<TValidation>
    {
        protected ActivityActionValidation(IEnumerable<TValidation> failedValidations)
        {
            this.FailedValidations = failedValidations;
        }

        public IEnumerable<TValidation> FailedValidations { get; }

        public virtual bool Result => !this.FailedValidations.Any();
    }
}
