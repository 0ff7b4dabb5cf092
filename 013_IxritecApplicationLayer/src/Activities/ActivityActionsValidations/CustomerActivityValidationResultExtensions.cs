/*
 * Translates business-layer customer activity validation results into the application layer's
 * start and finish results. Each method switches on the business failure identification, picks the
 * matching application failure value, and wraps it together with the result type, which is cast
 * straight from the business value. The two methods accept different sets of failures. Three
 * failures (wrong status, out of position, no out-of-position reason) appear in both. Any failure
 * outside a method's set ends in InvalidOperationException rather than in a default value.
 */
namespace Ixritec.ApplicationLayer.Activities.ActivityActionsValidations
{
    using System;

    using Ixritec.ApplicationLayer.Infrastructure;

    using BlActivities = Ixritec.BusinessLayer.Activities;

    internal static class CustomerActivityValidationResultExtensions
    {
        /// <summary>
        /// Maps a business-layer failure of the start (InProgress) validation to the start result;
        /// a failure the start cannot report throws InvalidOperationException.
        /// </summary>
        internal static StartActivityValidationResult AsStartActivityValidationResult(this BlActivities.CustomerActivityValidationResult result)
        {
            // Every non-throwing branch assigns this, so it is definitely assigned when it is used
            // after the switch.
            StartActivityValidationFailure failure;
            switch (result.Identification)
            {
                case BlActivities.CustomerActivityValidationFailure.CannotStartActivityWithNoType:
                    failure = StartActivityValidationFailure.CannotStartActivityWithNoType;
                    break;
                case BlActivities.CustomerActivityValidationFailure.CannotStartActivityWithInvalidType:
                    failure = StartActivityValidationFailure.CannotStartActivityWithInvalidType;
                    break;
                case BlActivities.CustomerActivityValidationFailure.CannotStartActivityOnCustomerWithActivityBlock:
                    failure = StartActivityValidationFailure.CannotStartActivityOnCustomerWithActivityBlock;
                    break;
                case BlActivities.CustomerActivityValidationFailure.CannotStartActivityWhenOtherActivitiesAreInProgress:
                    failure = StartActivityValidationFailure.CannotStartActivityWhenOtherActivitiesAreInProgress;
                    break;
                // The business name has an Operation suffix that the start enum drops, so this is
                // the one start mapping whose two names differ.
                case BlActivities.CustomerActivityValidationFailure.WrongActivityStatusOperation:
                    failure = StartActivityValidationFailure.WrongActivityStatus;
                    break;
                case BlActivities.CustomerActivityValidationFailure.ActivityOutOfPosition:
                    failure = StartActivityValidationFailure.ActivityOutOfPosition;
                    break;
                case BlActivities.CustomerActivityValidationFailure.NoOutOfPositionReasonSelected:
                    failure = StartActivityValidationFailure.NoOutOfPositionReasonSelected;
                    break;
                // Finish-only failures, such as MandatoryFormNotFilled, end here, as does any
                // other business value not listed above.
                default:
                    throw new InvalidOperationException();
            }

            // The cast keeps the number, not the name, of the business result type: a business
            // value of 1 becomes whichever application ValidationResultType is 1.
            return new StartActivityValidationResult(failure, (ValidationResultType)result.Type);
        }

        /// <summary>
        /// Maps a business-layer failure of the finish (Closed) validation to the finish result of
        /// the same name; a failure the finish cannot report throws InvalidOperationException.
        /// </summary>
        internal static FinishActivityValidationResult AsFinishActivityValidationResult(this BlActivities.CustomerActivityValidationResult result)
        {
            // This follows the same pattern as the start mapping, over the failures that a finish
            // can report.
            FinishActivityValidationFailure failure;
            switch (result.Identification)
            {
                case BlActivities.CustomerActivityValidationFailure.WrongActivityStatusOperation:
                    failure = FinishActivityValidationFailure.WrongActivityStatus;
                    break;
                case BlActivities.CustomerActivityValidationFailure.OrderNotFilledAndNoNoOrderReasonSelected:
                    failure = FinishActivityValidationFailure.OrderNotFilledAndNoNoOrderReasonSelected;
                    break;
                case BlActivities.CustomerActivityValidationFailure.MandatoryFormNotFilled:
                    failure = FinishActivityValidationFailure.MandatoryFormNotFilled;
                    break;
                case BlActivities.CustomerActivityValidationFailure.MandatoryMonitoringNotFilled:
                    failure = FinishActivityValidationFailure.MandatoryMonitoringNotFilled;
                    break;
                case BlActivities.CustomerActivityValidationFailure.MandatoryTaskNotFilled:
                    failure = FinishActivityValidationFailure.MandatoryTaskNotFilled;
                    break;
                case BlActivities.CustomerActivityValidationFailure.LockedActivityStepsNotCompleted:
                    failure = FinishActivityValidationFailure.LockedActivityStepsNotCompleted;
                    break;
                case BlActivities.CustomerActivityValidationFailure.ActivityOutOfPosition:
                    failure = FinishActivityValidationFailure.ActivityOutOfPosition;
                    break;
                case BlActivities.CustomerActivityValidationFailure.NoOutOfPositionReasonSelected:
                    failure = FinishActivityValidationFailure.NoOutOfPositionReasonSelected;
                    break;
                // Only the finish reports unpaid receivables; the start mapping throws for this
                // failure.
                case BlActivities.CustomerActivityValidationFailure.ReceivablesIssuedAndDueTodayAreUnpaid:
                    failure = FinishActivityValidationFailure.ReceivablesIssuedAndDueTodayAreUnpaid;
                    break;
                // Start-only failures, such as CannotStartActivityWithNoType, end here.
                default:
                    throw new InvalidOperationException();
            }

            // As in the start mapping, the result type is carried over by its numeric value.
            return new FinishActivityValidationResult(failure, (ValidationResultType)result.Type);
        }
    }
}
