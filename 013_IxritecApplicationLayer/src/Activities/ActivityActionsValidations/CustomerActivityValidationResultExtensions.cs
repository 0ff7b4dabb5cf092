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
                case BlActivities.CustomerActivityValidationFailure.WrongActivityStatusOperation:
                    failure = StartActivityValidationFailure.WrongActivityStatus;
                    break;
                case BlActivities.CustomerActivityValidationFailure.ActivityOutOfPosition:
                    failure = StartActivityValidationFailure.ActivityOutOfPosition;
                    break;
                case BlActivities.CustomerActivityValidationFailure.NoOutOfPositionReasonSelected:
                    failure = StartActivityValidationFailure.NoOutOfPositionReasonSelected;
                    break;
                default:
                    throw new InvalidOperationException();
            }

            return new StartActivityValidationResult(failure, (ValidationResultType)result.Type);
        }
    }
}
