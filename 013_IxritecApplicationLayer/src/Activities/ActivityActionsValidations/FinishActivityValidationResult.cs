namespace Ixritec.ApplicationLayer.Activities.ActivityActionsValidations
{
    using Ixritec.ApplicationLayer.Infrastructure;

    /// <summary>
    /// One finish-check finding, made of the failure and its severity. FinishActivityValidation
    /// passes only when every finding is a Warning.
    /// </summary>
    public class FinishActivityValidationResult
    {
        internal FinishActivityValidationResult(FinishActivityValidationFailure finishActivityValidationFailure, ValidationResultType type)
        {
            this.Identification = finishActivityValidationFailure;
            this.Type = type;
        }

        public FinishActivityValidationFailure Identification { get; }

        public ValidationResultType Type { get; }
    }
}
