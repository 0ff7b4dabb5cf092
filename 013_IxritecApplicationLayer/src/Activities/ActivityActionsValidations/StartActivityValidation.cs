/*
 * Result of checking whether an activity can start. It is built from findings that each pair a
 * failure with a severity, plus any duplicated activity the caller supplies. Result passes unless
 * some finding is an Error, so warnings alone still allow starting. StartActivityValidationResult
 * defines that finding type.
 */
namespace Ixritec.ApplicationLayer.Activities.ActivityActionsValidations
{
    using System.Collections.Generic;
    using System.Linq;

    using Ixritec.ApplicationLayer.Infrastructure;

    public class StartActivityValidation : ActivityActionValidation<StartActivityValidationResult>
    {
        internal StartActivityValidation(
            IEnumerable<StartActivityValidationResult> startActivityValidations, CustomerActivity duplicatedActivity)
            : base(startActivityValidations)
        {
            this.DuplicatedActivity = duplicatedActivity;
        }

        public override bool Result =>
            this.FailedValidations.All(x => x.Type != ValidationResultType.Error);

        /// <summary>
        /// The button stays visible when starting is allowed or when no finding is one of the six
        /// status or trip failures listed. For example, a single Error of any other kind makes
        /// Result false but keeps the button shown.
        /// </summary>
        public bool IsStartButtonVisible =>
            this.Result || this.FailedValidations.All(x =>
                    x.Identification != StartActivityValidationFailure.WrongActivityStatus &&
                    x.Identification != StartActivityValidationFailure.CannotStartOtherUserActivity &&
                    x.Identification != StartActivityValidationFailure.NoRunningTrip && 
                    x.Identification != StartActivityValidationFailure.WrongRunningTrip &&
                    x.Identification != StartActivityValidationFailure.ActivityOutsideCurrentTrip && 
                    x.Identification != StartActivityValidationFailure.ActivityFromOldTrip);

        /// <summary>
        /// Stored exactly as the caller passes it; this class never inspects it.
        /// </summary>
        public CustomerActivity DuplicatedActivity { get; }
    }

    public class StartActivityValidationResult
    {
        internal StartActivityValidationResult(StartActivityValidationFailure startActivityValidationFailure, ValidationResultType type)
        {
            this.Identification = startActivityValidationFailure;
            this.Type = type;
        }

        public StartActivityValidationFailure Identification { get; }

        public ValidationResultType Type { get; }
    }
}
