/*
 * Combines the business-layer start check, an optional journey validation, the application update
 * check and a sync flag into one read-only answer on whether a trip may start. IsEverythingOk is
 * true only when none of the four business-layer blocking flags is set, the journey validation
 * passes or is absent, and no required successful sync is missing. The journey flags search the
 * validation's failed list for one failure identification each, and they are false when no
 * validation was supplied. The update-deadline flag is exposed separately and does not enter
 * IsEverythingOk.
 */
using System.Linq;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.Updates;
using Ixritec.ApplicationLayer.Journeys;
using Ixritec.BusinessLayer.Infrastructure;

namespace Ixritec.ApplicationLayer.WorkingDay
{
	public class StartTripResult
	{
		private readonly TripStartCheckResult _blCheckResult;
		private readonly JourneyValidation _journeyValidation;
		private readonly ApplicationUpdateCheckResult _updateCheckResult;

		internal StartTripResult(
			TripStartCheckResult blCheckResult, 
			JourneyValidation journeyValidation,
			ApplicationUpdateCheckResult updateCheck,
			bool successfulSyncMissing)
		{
			_blCheckResult = blCheckResult;
			_journeyValidation = journeyValidation;
			_updateCheckResult = updateCheck;
			SuccessfulSyncMissing = successfulSyncMissing;
		}

		public bool IsEverythingOk => 
			!AnotherTripIsAlreadyRunning 
			&& !TripHasBeenStartedAlready
			&& !TripStartIsNotAllowedForCurrentDay
			&& !NextTripIsNotAllowedForCurrentDay
			&& IsEverythingJourneyRelatedOk
			&& !SuccessfulSyncMissing;
		
		/// <summary>
		/// When no journey validation was supplied, journey checks count as passed.
		/// </summary>
		public bool IsEverythingJourneyRelatedOk => _journeyValidation == null || _journeyValidation.Result;

		public bool AnotherTripIsAlreadyRunning => _blCheckResult.AnotherTripIsAlreadyRunning;

		public bool TripHasBeenStartedAlready => _blCheckResult.TripHasBeenStartedAlready;

		public bool TripStartIsNotAllowedForCurrentDay => _blCheckResult.TripStartIsNotAllowedForCurrentDay;

		public bool NextTripIsNotAllowedForCurrentDay => _blCheckResult.NextTripIsNotAllowedForCurrentDay;

		/// <summary>
		/// Each journey flag below has the same pattern: with no validation it is false, otherwise
		/// it is true when any failed validation carries that identification.
		/// </summary>
		public bool JourneyWithoutCar => 
			_journeyValidation != null && _journeyValidation.FailedValidations.Any(x => x.Identification == JourneyValidationFailure.CarMustNotBeEmpty);

		public bool JourneyWithoutType =>
			_journeyValidation != null && _journeyValidation.FailedValidations.Any(x => x.Identification == JourneyValidationFailure.TypeMustNotBeEmpty);

		public bool JourneyWithoutStartLocation =>
			_journeyValidation != null && _journeyValidation.FailedValidations.Any(x => x.Identification == JourneyValidationFailure.StartLocationMustNotBeEmpty);

		public bool JourneyWithoutMileageAtStart =>
			_journeyValidation != null && _journeyValidation.FailedValidations.Any(x => x.Identification == JourneyValidationFailure.MileageAtStartMustNotBeEmpty);
		
		public bool AnotherJourneyIsInProgress => 
			_journeyValidation != null && _journeyValidation.FailedValidations.Any(x => x.Identification == JourneyValidationFailure.AnotherJourneyIsInProgress);

		/// <summary>
		/// Unlike the flags around it, this returns the failure entry itself, so callers can read
		/// its details. It is null when there is no validation or no such failure.
		/// </summary>
		public JourneyValidationResult MileageAtStartIsLessAsLastJourneyMileageAtEnd =>
			_journeyValidation?.FailedValidations.FirstOrDefault(x => x.Identification == JourneyValidationFailure.MileageAtStartIsLessAsLastJourneyMileageAtEnd);
		
		public bool DateIsLessAsLastJourneyDate => 
			_journeyValidation != null && _journeyValidation.FailedValidations.Any(x => x.Identification == JourneyValidationFailure.DateIsLessAsLastJourneyDate);

		/// <summary>
		/// True only when a newer version exists and its deadline is breached. It is not part of
		/// IsEverythingOk, so callers must check it themselves.
		/// </summary>
		public bool DeadlineForApplicationUpdatePassed => 
			_updateCheckResult.IsNewVersionAvailable && _updateCheckResult.IsDeadlineBreached;

		public bool SuccessfulSyncMissing { get; }
	}
}
