/*
 * Stores per-customer quest progress for each game KPI. CustomerQuestData maps a game KPI id to a
 * list of CustomerQuestProgress entries and returns empty collections for KPIs that have none.
 * Each CustomerQuestProgress builds its total from successive database readings: UpdateProgress
 * adds the difference from the last reading. IsCompleted and GetProgress then compare that total
 * with a target.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Ixritec.ApplicationLayer.Gamification.JsonSerializableData.Config
{
    public class CustomerQuestData
    {
        [JsonProperty("customerKpiProgressData")]
        internal Dictionary<int, List<CustomerQuestProgress>> customerKpiProgressData;

        public CustomerQuestData()
        {
            customerKpiProgressData = new Dictionary<int, List<CustomerQuestProgress>>();
        }

        public List<CustomerQuestProgress> GetProgressForKpi(int gameKpiId)
        {
            List<CustomerQuestProgress> progresses = null;

            if (customerKpiProgressData != null)
            {
                // On a miss, TryGetValue leaves progresses null, and the next line turns that into
                // a new empty list. That list is not stored, so adding to it changes nothing here.
                customerKpiProgressData.TryGetValue(gameKpiId, out progresses);
            }

            return progresses ?? new List<CustomerQuestProgress>();
        }

        public Dictionary<int, CustomerQuestProgress> GetProgressForKpiAsDictionary(int gameKpiId)
        {
            var result = new Dictionary<int, CustomerQuestProgress>();
            // Dictionary.Add throws ArgumentException if two entries share a customerId.
            GetProgressForKpi(gameKpiId).ForEach((progress) => result.Add(progress.customerId, progress));
            return result;
        }

        public void SetProgressForGameKpi(int gameKpiId, List<CustomerQuestProgress> customerQuestProgresses)
        {
            if (customerKpiProgressData == null)
            {
                customerKpiProgressData = new Dictionary<int, List<CustomerQuestProgress>>();
            }

            // Remove followed by Add replaces any list already held for the KPI.
            if (customerKpiProgressData.ContainsKey(gameKpiId))
            {
                customerKpiProgressData.Remove(gameKpiId);
            }

            customerKpiProgressData.Add(gameKpiId, customerQuestProgresses);
        }
    }

    public class CustomerQuestProgress
    {
        [JsonProperty("customerId")]
        internal int customerId;
        [JsonProperty("kpiProgress")]
        internal decimal? kpiProgress;
        [JsonProperty("lastValue")]
        internal decimal? lastValue;

        public CustomerQuestProgress()
        { }

        internal CustomerQuestProgress(int customerId)
        {
            this.customerId = customerId;
        }

        /// <summary>
        /// A missing or zero last value counts as no earlier reading, so the whole new value
        /// becomes the change. With no lastValue and a reading of 5, progress is 5; a later reading
        /// of 8 adds 3 for a total of 8. A zero change returns false and leaves both fields as they
        /// were.
        /// </summary>
        internal bool UpdateProgress(decimal newDatabaseValue)
        {
            decimal change;

            if (!lastValue.HasValue || lastValue.Value.CompareTo(decimal.Zero) == 0)
            {
                change = newDatabaseValue;
            }
            else
            {
                change = newDatabaseValue - lastValue.Value;
            }

            if (change.CompareTo(decimal.Zero) == 0)
            {
                return false;
            }

            kpiProgress = kpiProgress.HasValue ? kpiProgress.Value + change : change;
            lastValue = newDatabaseValue;
            return true;
        }

        /// <summary>
        /// Records a reading without touching progress, so the next UpdateProgress measures its
        /// change from this value.
        /// </summary>
        internal void SetLastDatabaseValue(decimal newDatabaseValue)
        {
            lastValue = newDatabaseValue;
        }

        internal int CustomerId
        {
            get { return this.customerId; }
        }

        internal decimal Progress
        {
            // Reports no recorded progress as zero.
            get { return this.kpiProgress.HasValue ? this.kpiProgress.Value : decimal.Zero; }
        }

        /// <summary>
        /// Stays false while no progress is recorded, even for a target of zero or below.
        /// </summary>
        public bool IsCompleted(decimal target)
        {
            var isCompleted = false;
            if (this.kpiProgress.HasValue)
            {
                isCompleted = this.kpiProgress.Value.CompareTo(target) >= 0;
            }
            return isCompleted;
        }

        /// <summary>
        /// Caps progress at the target: progress 12 with target 10 gives 10, and no progress gives
        /// 0.
        /// </summary>
        public decimal GetProgress(decimal targer)
        {
            if (!kpiProgress.HasValue)
            {
                return decimal.Zero;
            }
            else
            {
                return decimal.Min(kpiProgress.Value, targer);
            }
        }
    }
}
