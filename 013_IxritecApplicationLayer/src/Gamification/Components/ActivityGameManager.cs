/*
 * Keeps the current user's activity quest points for the current trip, cached in memory and stored
 * as JSON in a per-user configuration item. GetActivityPointsDataAsync reads storage once and
 * drops stored data that belongs to another trip or exists while no trip is active. When a trip is
 * active it then creates fresh data for that trip. ApplyUpdatesAsync adds each non-zero KPI metric
 * difference to the current activity and saves the result. Invalidate(true) empties the cache so
 * the next read goes to storage again, and every repository call runs inside
 * CustomTaskScheduler.Schedule.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Gamification.JsonSerializableData.Config;
using Ixritec.ApplicationLayer.Gamification.JsonSerializableData.Get;
using Ixritec.BusinessLayer.Infrastructure;
using static Ixritec.ApplicationLayer.Gamification.JsonSerializableData.Config.ActivityQuestsData;

namespace Ixritec.ApplicationLayer.Gamification.Components
{
	internal class ActivityGameManager
	{
		private const string ConfigurationItemAppointmentQuestData = "GamificationAppointmentData";
		private readonly JsonConfigurationRepository _configurationRepository;
		/// <summary>
		/// Cached result, valid only once _appointmentQuestsDataLoaded is true, because null is
		/// also a legitimate cached value when no trip is active.
		/// </summary>
		private ActivityQuestsData _activityQuestsData;
		private bool _appointmentQuestsDataLoaded;

		internal ActivityGameManager()
		{
			_configurationRepository = new JsonConfigurationRepository();
		}

		internal async Task<ActivityQuestsData> GetActivityPointsDataAsync()
		{
			ActivityQuestsData activityQuestsData;
			var currentTripId = ApplicationSessionContext.Instance.CurrentTrip?.BlTrip?.TripInternalId;
			if (!_appointmentQuestsDataLoaded)
			{
				activityQuestsData = await LoadFromDatabase();
			}
			else
			{
				activityQuestsData = _activityQuestsData;
			}

			// Data from another trip, or any data while no trip is active, is discarded and the
			// stored item overwritten with null. For example, data for trip 5 read during trip 7
			// is replaced by new empty data for trip 7.
			if (activityQuestsData != null && (!currentTripId.HasValue || activityQuestsData.TripId != currentTripId))
			{
				activityQuestsData = null;
				await SaveToDatabase(null);
			}

			if (activityQuestsData == null && currentTripId.HasValue)
			{
				activityQuestsData = new ActivityQuestsData(currentTripId.Value);
			}

			// Even a null result is cached, so later calls skip the storage read until
			// Invalidate(true).
			_activityQuestsData = activityQuestsData;
			_appointmentQuestsDataLoaded = true;

			return activityQuestsData;
		}

		internal async Task ApplyUpdatesAsync(UserGamificationData gamificationData, GamificationUpdateEvent updateEvent)
		{
			var activityId = ApplicationSessionContext.Instance.CurrentCustomerActivity?.ActivityInternalId;
			if (!activityId.HasValue) return;

			var activityQuestsData = await GetActivityPointsDataAsync();
			// Null here means no trip is active, so there is nothing to credit.
			if (activityQuestsData == null) return;
			
			// Games where the user is a manager, and internal KPIs, never accumulate activity
			// points.
			foreach (var userGame in gamificationData.GetActiveGames().Where(x => !x.IsManager))
			{
				foreach (var gameKpi in userGame.Kpis)
				{
					if (gameKpi.Internal) continue;

					var increment = updateEvent.GetMetricDifference(userGame, gameKpi);
					if (increment == 0M) continue;

					activityQuestsData.IncreasePointsForActivity(activityId.Value, gameKpi.Id, increment);
				}
			}

			// The data is saved even when no KPI produced an increment.
			await SaveToDatabase(activityQuestsData);
		}

		internal void Invalidate(bool fullInvalidate)
		{
			// A false argument leaves the cache untouched.
			if (fullInvalidate)
			{
				_activityQuestsData = null;
				_appointmentQuestsDataLoaded = false;
			}
		}

		internal async Task SaveToDatabase(ActivityQuestsData activityQuestsData)
		{
			await CustomTaskScheduler.Schedule(() =>
			{
				var currentUser = ApplicationSessionContext.Instance.CurrentUser;
				var json = activityQuestsData == null ? null : JsonConvert.SerializeObject(activityQuestsData);
				_configurationRepository.SaveConfigurationForUser(ConfigurationItemAppointmentQuestData, currentUser.BlUser, json);
			});
		}

		private async Task<ActivityQuestsData> LoadFromDatabase()
		{
			ActivityQuestsData activityQuestsData = null;
			var json = string.Empty;
			await CustomTaskScheduler.Schedule(() =>
			{
				var currentUser = ApplicationSessionContext.Instance.CurrentUser;
				_configurationRepository.InitConfigurationForUser(ConfigurationItemAppointmentQuestData, currentUser.BlUser, out json);
			});
			if (!string.IsNullOrEmpty(json))
			{
				try
				{
					// A deserialization failure is logged and yields null, which the caller
					// replaces with fresh data for the current trip, if there is one.
					activityQuestsData = JsonConvert.DeserializeObject<ActivityQuestsData>(json);
					if (activityQuestsData.ActivityPointsData == null)
					{
						activityQuestsData.ActivityPointsData = new Dictionary<string, decimal>();
					}
				}
				catch (Exception ex)
				{
					await ApplicationSessionContext.Instance.Logger.LogErrorAsync("Could not deserialize gamification ActivityQuestsData: " + ex);
				}
			}

			return activityQuestsData;
		}
	}
}
