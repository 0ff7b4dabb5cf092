/*
 * Drives starting and ending trips. It runs the pre-checks, saves the driver's-log journeys,
 * switches the business trip's state, updates the session's current trip, clears hidden
 * activities, recalculates gamification and may trigger background sync. A pending business trip
 * is cached in _newBlTrip and shared by CheckStartNewTripAsync and StartNewTripAsync; it is
 * cleared once the trip starts or when a failed check removes it. The start journey is loaded
 * once, guarded by _tripJourneyIsLoaded. Sync options from the user configuration map to
 * TripSyncReminderOption, which also decides whether automatic sync follows a start or end.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Activities;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Sync;
using Ixritec.ApplicationLayer.Core.Updates;
using Ixritec.ApplicationLayer.Gamification;
using Ixritec.ApplicationLayer.Gamification.JsonSerializableData;
using Ixritec.ApplicationLayer.Journeys;
using Ixritec.ApplicationLayer.OperationLogs;
using Ixritec.BusinessLayer.Cars;
using Ixritec.BusinessLayer.Configurations;
using Ixritec.BusinessLayer.Objectives;
using Ixritec.BusinessLayer.WorkingDay;

namespace Ixritec.ApplicationLayer.WorkingDay
{
	public partial class TripPresenter
	{
		private readonly IOperationLog _operationLog;
		private BusinessLayer.WorkingDay.TripPresenter _tripPresenterBl;
		private StartTripJourney _startTripJourney;
		private bool _tripJourneyIsLoaded;
		private BusinessLayer.WorkingDay.Trip _newBlTrip;

		/// <summary>
		/// The public constructor uses a default OperationLog; the internal one takes the log from
		/// the caller.
		/// </summary>
		public TripPresenter()
		{
			_operationLog = new OperationLog();
		}

		internal TripPresenter(IOperationLog operationLog)
		{
			_operationLog = operationLog;
		}
		
		/// <summary>
		/// Disabled, Forced and ForcedSuccessful pass straight through. The time-based options
		/// yield Remind only when the last successful download is older than the threshold from
		/// GetRemindSyncDateTimeAsync. For example, with BeforeTwoHours at 14:00 the threshold is
		/// 12:00, so a download at 11:30 gives Remind and one at 12:30 gives Disabled.
		/// </summary>
		public async Task<TripSyncReminderOption> GetStartTripSyncReminderOptionAsync()
		{
			var remindSyncBeforeStartTripOption = await ApplicationSessionContext.Instance.CurrentUser.Configuration.GetRemindSyncBeforeStartTripOptionAsync();
			switch (remindSyncBeforeStartTripOption)
			{
				case RemindSyncBeforeStartTripOption.Disabled:
					return TripSyncReminderOption.Disabled;
				case RemindSyncBeforeStartTripOption.OncePerDay:
				case RemindSyncBeforeStartTripOption.BeforeOneHour:
				case RemindSyncBeforeStartTripOption.BeforeTwoHours:
				case RemindSyncBeforeStartTripOption.BeforeThreeHours:
				case RemindSyncBeforeStartTripOption.BeforeFourHours:
				case RemindSyncBeforeStartTripOption.BeforeFiveHours:
				case RemindSyncBeforeStartTripOption.BeforeSixHours:
					bool remindUser = false;
					var lastSuccessfulDownloadDateTime = LastSyncDate.GetLastSuccessfulDownloadDateTime();
					// When no successful download has ever been recorded, remindUser stays false
					// and the result is Disabled.
					if (lastSuccessfulDownloadDateTime.HasValue)
					{
						var remindSyncDateTime = GetRemindSyncDateTimeAsync(remindSyncBeforeStartTripOption);
						remindUser = lastSuccessfulDownloadDateTime.Value < remindSyncDateTime;
					}
					return remindUser ? TripSyncReminderOption.Remind : TripSyncReminderOption.Disabled;
				case RemindSyncBeforeStartTripOption.Forced:
					return TripSyncReminderOption.Forced;
				case RemindSyncBeforeStartTripOption.ForcedSuccessful:
					return TripSyncReminderOption.ForcedSuccessful;
				default:
					// Any configuration value not listed above throws.
					throw new ArgumentOutOfRangeException();
			}
		}

		public async Task<TripSyncReminderOption> GetEndTripSyncReminderOptionAsync()
		{
			var tripEndForegroundSynchronizationOption = await ApplicationSessionContext.Instance.CurrentUser.Configuration.GetTripEndForegroundSynchronizationOptionAsync();
			switch (tripEndForegroundSynchronizationOption)
			{
				case TripEndForegroundSynchronizationOption.Disabled:
					return TripSyncReminderOption.Disabled;
				case TripEndForegroundSynchronizationOption.Remind:
					return TripSyncReminderOption.Remind;
				case TripEndForegroundSynchronizationOption.Forced:
					return TripSyncReminderOption.Forced;
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		public async Task<StartTripResult> StartNewTripAsync()
		{
			// Stays Ok when there is no background synchronization or no unprocessed download
			// package, so the checks still run.
			var syncResult = BackgroundSyncResult.Ok;
			var backgroundSync = ApplicationSessionContext.Instance.BackgroundSynchronization;
			if (backgroundSync != null)
			{
				if (await backgroundSync.ExistsNotProcessedDownloadPackageAsync())
				{
					syncResult = await backgroundSync.ProccessNotProcessedDownloadPackageAsync();
				}
			}

			StartTripResult result = null;

			// When processing the package reports a missing user, nothing is checked or started
			// and the method returns null; callers must handle that.
			if (syncResult != BackgroundSyncResult.MissingUser)
			{
				// A new trip is added to the user's collection here, before the checks run.
				// CheckStartNewTripAsync runs StartCheck on this same trip and removes it if a check fails.
				var blTrip = await GetNewBlTripAsync();
				result = await CheckStartNewTripAsync();
				if (result.IsEverythingOk)
				{
					// The journey is null when journeys are not mandatory, and then nothing is
					// saved.
					if (_startTripJourney != null)
					{
						await _startTripJourney.SaveAsync();
					}
					
					var applicationType = PlatformTypeToApplicationTypeConverter.Convert(ApplicationSessionContext.Instance.PlatformType);
					await CustomTaskScheduler.Schedule(() => { blTrip.StartTrip(applicationType); });
					// Cleared after the start so the next start adds a fresh business trip instead
					// of reusing this one.
					_newBlTrip = null;

					// Passing isEndDay false makes the start-trip reminder option decide whether
					// an automatic sync runs.
					await StartBackgroundSyncIfNeed(isEndDay: false);

					await ApplicationSessionContext.Instance.SetCurrentTripAsync(new Trip(blTrip));
					await HiddenTripItemStorage.Instance.DeleteAllHiddenActivitiesAsync();

					await GamificationManager.Instance.RecalculateObjectAsync(GameObjectType.Trip, null);
				}
			}
			
			return result;
		}

		/// <summary>
		/// When the checks pass, it saves the end journey, then cancels unrealized customer
		/// activities and ends the business trip in one scheduled block, and finally clears the
		/// current trip and hidden activities. Gamification recalculation and the background-sync
		/// attempt run whether or not the checks passed. The result is returned either way.
		/// </summary>
		public async Task<EndTripResult> EndCurrentTripAsync()
		{
			var trip = ApplicationSessionContext.Instance.CurrentTrip;
			var result = await CheckEndCurrentTripAsync();
			if (result.IsEverythingOk)
			{
				var endTripJourney = await trip.GetActualEndTripJourneyAsync();
				if (endTripJourney != null)
				{
					await endTripJourney.SaveAsync();
				}
			}
			await CustomTaskScheduler.Schedule(() =>
			{
				if (result.IsEverythingOk)
				{
					CancelNotRealizedActivities(result.NotRealizedActivities);
					var applicationType = PlatformTypeToApplicationTypeConverter.Convert(ApplicationSessionContext.Instance.PlatformType);
					trip.BlTrip.EndTrip(applicationType);
				}
			});
			if (result.IsEverythingOk)
			{
				await ApplicationSessionContext.Instance.SetCurrentTripAsync(null);
				await HiddenTripItemStorage.Instance.DeleteAllHiddenActivitiesAsync();
			}

			await GamificationManager.Instance.RecalculateObjectAsync(GameObjectType.Trip, null);

			await StartBackgroundSyncIfNeed(isEndDay: true);

			return result;
		}

		/// <summary>
		/// With no current trip there is no journey validation and no TripValidator run; the result
		/// only recomputes its own IsEverythingOk.
		/// </summary>
		public async Task<EndTripResult> CheckEndCurrentTripAsync()
		{
			var trip = ApplicationSessionContext.Instance.CurrentTrip;
			JourneyValidation journeyValidation = null;
			EndTripJourney endTripJourney = null;
			if (trip != null)
			{
				endTripJourney = await trip.GetActualEndTripJourneyAsync();
			}

			if (endTripJourney != null)
			{
				journeyValidation = await endTripJourney.ValidateAsync();
			}
			
			EndTripResult result = new EndTripResult(trip, journeyValidation);
			if (trip != null)
			{
				await new TripValidator().ValidateTripEnding(result, trip);
			}
			else
			{
				result.UpdateIsEverythingOk();
			}
			return result;
		}

		/// <summary>
		/// Gathers the update check, the pending trip, the journey validation and the forced-sync
		/// flag, then builds the result from the trip's StartCheck on the scheduler. When any check
		/// fails, the pending trip is removed from the user's collection and the cache is cleared,
		/// so the next call adds a new one.
		/// </summary>
		public async Task<StartTripResult> CheckStartNewTripAsync()
		{
			StartTripResult result = null;
			JourneyValidation journeyValidation = null;
			
			var updateCheck = await ApplicationSessionContext.Instance.CheckForApplicationUpdatesAsync();
			
			// Called on its own, this leaves a passing pending trip in the user's collection and
			// in _newBlTrip until StartNewTripAsync uses it.
			var trip = await GetNewBlTripAsync();
			var journey = await GetPrivateJourneyAsync();
			if (journey != null)
			{
				journeyValidation = await journey.ValidateAsync();
			}
			bool successfulSyncMissing = false;
			// Only ForcedSuccessful requires the last normal sync to have succeeded; every other
			// option leaves the flag false.
			if (await ApplicationSessionContext.Instance.CurrentUser.Configuration.GetRemindSyncBeforeStartTripOptionAsync() == 
			    RemindSyncBeforeStartTripOption.ForcedSuccessful)
			{
				successfulSyncMissing = !Synchronization.WasLastNormalSyncSuccessful();
			}

			await CustomTaskScheduler.Schedule(() =>
			{
				result = new StartTripResult(trip.StartCheck(), journeyValidation, updateCheck, successfulSyncMissing);
				if (!result.IsEverythingOk)
				{
					ApplicationSessionContext.Instance.CurrentUser.Trips.RemoveTrip(trip);
					_newBlTrip = null;
				}
			});

			return result;
		}

		public async Task<StartTripJourney> GetStartTripJourneyForNewTripAsync()
		{
			// The journey is created only once and only when the configuration makes journeys
			// mandatory.
			if (_startTripJourney == null)
			{
				if (await IsJourneyMandatoryAsync())
				{
					Journeys.Car car = null;
					await CustomTaskScheduler.Schedule(() =>
					{
						var driversLogs = ApplicationSessionContext.Instance.CurrentUser.BlUser.DriversLogs;
						driversLogs.LoadItems();
						// A new driver's log is added for the start journey. The car is prefilled
						// from the collection's first item when it is a FinalDriversLog; otherwise
						// SetCarAsync receives null.
						_startTripJourney = new StartTripJourney(driversLogs.AddDriversLog());
						var finalDriversLog = driversLogs.FirstOrDefault() as FinalDriversLog;
						if (finalDriversLog != null)
						{
							car = new Journeys.Car(finalDriversLog.Car);
						}
					});
					await _startTripJourney.SetCarAsync(car);
				}
			}

			// This is set even when no journey was created, so GetPrivateJourneyAsync does not
			// query the configuration again.
			_tripJourneyIsLoaded = true;
			return _startTripJourney;
		}

		internal async Task<Trip> GetRunningTripAsync()
		{
			// The business presenter is created on first use and reused by later calls.
			_tripPresenterBl = _tripPresenterBl ?? new BusinessLayer.WorkingDay.TripPresenter();
			BusinessLayer.WorkingDay.Trip trip = null;
			await 
				CustomTaskScheduler.Schedule(
					() => { trip = _tripPresenterBl.GetActualRunningTrip(ApplicationSessionContext.Instance.CurrentUser.BlUser); });

			// Returns null when the business layer reports no running trip for the current user.
			return trip != null ? new Trip(trip) : null;
		}

		private async Task<bool> IsJourneyMandatoryAsync()
		{
			var driversLogManagementType = await ApplicationSessionContext.Instance.CurrentUser.Configuration.GetDriversLogManagementTypeAsync();
			return driversLogManagementType.Equals(DriversLogManagementType.JourneyMandatory);
		}


		private async Task<BusinessLayer.WorkingDay.Trip> GetNewBlTripAsync()
		{
			// Returns the cached pending trip so the check and the start act on the same business
			// trip.
			if (_newBlTrip != null)
			{
				return _newBlTrip;
			}
			BusinessLayer.WorkingDay.Trip trip = null;
			await CustomTaskScheduler.Schedule(() =>
			{
				var tripCollection = ApplicationSessionContext.Instance.CurrentUser.Trips;
				trip = tripCollection.AddTrip();
			});
			_newBlTrip = trip;
			return trip;
		}

		/// <summary>
		/// Runs inside the scheduled block that ends the trip: every customer visit left unrealized
		/// has its objectives resolved and is stored as cancelled.
		/// </summary>
		private void CancelNotRealizedActivities(System.Collections.Generic.IEnumerable<Activities.Activity> notRealizedActivities)
		{
			// Only customer activities are cancelled; other activity types in the list are
			// skipped.
			foreach (var notRealizedActivity in notRealizedActivities.OfType<Activities.CustomerActivity>())
			{
				ResolveActivityCancelationProblems(notRealizedActivity);
				notRealizedActivity.CustomerActivityBl.Status = BusinessLayer.Activities.ActivityStatus.Cancelled;
				notRealizedActivity.CustomerActivityBl.Save(ApplicationSessionContext.Instance.CurrentUser.BlUser);
			}
		}

		private void ResolveActivityCancelationProblems(Activities.CustomerActivity notRealizedActivity)
		{
			var currentObjectiveCollection = notRealizedActivity.CustomerActivityBl.Customer
				.GetObjectivesForCustomer(notRealizedActivity.CustomerActivityBl)
				.CurrentObjectives;
			currentObjectiveCollection.LoadItems();
			// Independent objectives are left alone. Optional ones are first saved as
			// MandatonyFulfilled, then every remaining objective is marked as future.
			var objectives = currentObjectiveCollection.Where(x => x.Status != ObjectiveStatus.Independent).ToList();
			if (objectives.Count > 0)
			{
				foreach (CurrentObjective objective in objectives)
				{
					if (objective.Status == ObjectiveStatus.Optional)
					{
						objective.Status = ObjectiveStatus.MandatonyFulfilled;
						objective.Save();
					}
					objective.MarkAsFuture();
				}
			}
		}

		private async Task<StartTripJourney> GetPrivateJourneyAsync()
		{
			return _tripJourneyIsLoaded ? _startTripJourney : await GetStartTripJourneyForNewTripAsync();
		}

		private static DateTime GetRemindSyncDateTimeAsync(RemindSyncBeforeStartTripOption remindSyncBeforeStartTripOption)
		{
			switch (remindSyncBeforeStartTripOption)
			{
				case RemindSyncBeforeStartTripOption.Disabled:
					// MinValue makes no download older than the threshold; MaxValue makes every
					// download older.
					return DateTime.MinValue;
				case RemindSyncBeforeStartTripOption.Forced:
				case RemindSyncBeforeStartTripOption.ForcedSuccessful:
					return DateTime.MaxValue;
				case RemindSyncBeforeStartTripOption.OncePerDay:
					// OncePerDay uses today's midnight, so any download made before today triggers
					// a reminder. The hour options subtract from now; for example,
					// BeforeThreeHours at 10:00 gives 07:00.
					return CurrentDateTime.Instance.Get().Date;
				case RemindSyncBeforeStartTripOption.BeforeOneHour:
					return CurrentDateTime.Instance.Get().AddHours(-1);
				case RemindSyncBeforeStartTripOption.BeforeTwoHours:
					return CurrentDateTime.Instance.Get().AddHours(-2);
				case RemindSyncBeforeStartTripOption.BeforeThreeHours:
					return CurrentDateTime.Instance.Get().AddHours(-3);
				case RemindSyncBeforeStartTripOption.BeforeFourHours:
					return CurrentDateTime.Instance.Get().AddHours(-4);
				case RemindSyncBeforeStartTripOption.BeforeFiveHours:
					return CurrentDateTime.Instance.Get().AddHours(-5);
				case RemindSyncBeforeStartTripOption.BeforeSixHours:
					return CurrentDateTime.Instance.Get().AddHours(-6);
				default:
					throw new InvalidDataException($"RemindSyncBeforeStartTripOption {remindSyncBeforeStartTripOption}");
			}
		}

		private static async Task<BackgroundSynchronizationMode> GetBackgroundSynchronizationModeAsync()
		{
			return await ApplicationSessionContext.Instance.CurrentUser.Configuration.GetBackgroundSynchronizationModeAsync();
		}

		/// <summary>
		/// An automatic normal sync runs only when background synchronization exists and its mode
		/// is not Off. After a trip end it also requires the end option to be Disabled; after a
		/// start it requires Disabled or Remind, so forced options never trigger it here.
		/// </summary>
		private async Task StartBackgroundSyncIfNeed(bool isEndDay)
		{
			var backgroundSynchronization = ApplicationSessionContext.Instance.BackgroundSynchronization;
			var backgroundSynchronizationMode = await GetBackgroundSynchronizationModeAsync();
			if (backgroundSynchronization != null && backgroundSynchronizationMode != BackgroundSynchronizationMode.Off)
			{
				bool isEnabledStartEndTripSync;
				if (isEndDay)
				{
					isEnabledStartEndTripSync = await GetEndTripSyncReminderOptionAsync() == TripSyncReminderOption.Disabled;
				}
				else
				{
					var startTripSyncReminderOption = await GetStartTripSyncReminderOptionAsync();
					isEnabledStartEndTripSync = startTripSyncReminderOption == TripSyncReminderOption.Disabled
						|| startTripSyncReminderOption == TripSyncReminderOption.Remind;
				}
				
				if (isEnabledStartEndTripSync)
				{
					await backgroundSynchronization.SynchronizeAsync(Sync.Contract.SyncMode.AutomaticNormal);
				}
			}
		}
	}
}
