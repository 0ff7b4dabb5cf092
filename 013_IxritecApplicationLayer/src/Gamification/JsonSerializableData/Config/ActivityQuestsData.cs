/*
 * Holds a trip's per-activity scores and per-KPI progress in a JSON-serialisable form. Scores sit
 * in a flat dictionary whose string key joins an activity or appointment id with a game KPI id.
 * Progress is nested, mapping game KPI id to activity id to value. The read methods return 0 or
 * null when anything is missing, while IncreasePointsForActivity adds to the stored score and
 * keeps it at zero or above.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Ixritec.ApplicationLayer.Gamification.JsonSerializableData.Config
{
    internal class ActivityQuestsData
    {
        [JsonProperty("tripId")]
        internal int TripId { get; set; }

        [JsonProperty("appointmentKpiData")]
        internal Dictionary<string, decimal> ActivityPointsData { get; set; }

        [JsonProperty("appointmentKpiProgressData")]
        internal Dictionary<int, Dictionary<int, decimal>> ActivityKpiProgressData { get; set; }

        /// <summary>
        /// ActivityPointsData starts empty here, so it is non-null when the JSON omits the
        /// appointmentKpiData property.
        /// </summary>
        [JsonConstructor]
        internal ActivityQuestsData(int tripId)
        {
            TripId = tripId;
            ActivityPointsData = new Dictionary<string, decimal>();
        }

        internal decimal GetScoreForAppointment(int appointmentId, int gameKpiId)
        {
            // A missing entry and a null dictionary both give 0, so callers cannot tell an
            // unscored pair from a zero score.
            return ActivityPointsData != null && ActivityPointsData.TryGetValue(GetKey(appointmentId, gameKpiId), out var score) ? score : 0;
        }

        internal decimal? GetProgressForActivity(int activityId, int gameKpiId)
        {
            // Null means no progress is stored for that KPI and activity, which is distinct from a
            // stored 0.
            decimal? result = null;

            if (ActivityKpiProgressData != null && ActivityKpiProgressData.TryGetValue(gameKpiId, out var activityProgress)
                && activityProgress != null
                && activityProgress.ContainsKey(activityId))
            {
                result = activityProgress[activityId];
            }

            return result;
        }

        /// <summary>
        /// The stored value is clamped at zero but the returned value is not: with 3 stored and a
        /// change of -5, the method stores 0 and returns -2.
        /// </summary>
        internal decimal IncreasePointsForActivity(int activityId, int gameKpiId, decimal change)
        {
            string key = GetKey(activityId, gameKpiId);

            var changedValue = change;

            if (ActivityPointsData.TryGetValue(key, out var currentValue))
            {
                changedValue += currentValue;
            }

            ActivityPointsData[key] = Math.Max(decimal.Zero, changedValue);

            return changedValue;
        }

        internal void SetProgressForGameKpi(int gameKpiId, Dictionary<int, decimal> activityProgress)
        {
            if (ActivityKpiProgressData == null)
            {
                ActivityKpiProgressData = new Dictionary<int, Dictionary<int, decimal>>();
            }

            // Replaces the whole activity map for that KPI with the caller's dictionary instance.
            ActivityKpiProgressData[gameKpiId] = activityProgress;
        }

        /// <summary>
        /// Appointment 12 with KPI 7 gives "12_7". Lookup and increase both use this key, so data
        /// stored under another format would no longer be found.
        /// </summary>
        private static string GetKey(int appointmentId, int gameKpiId)
        {
            return $"{appointmentId}_{gameKpiId}";
        }
    }
}
