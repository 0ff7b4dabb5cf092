/*
 * Builds a read-only view of one game KPI for a user. The constructor copies the name, description
 * and flags, and computes the score, progress and targets from the user's game data and the KPI's
 * calculator. CreateQuest is the entry point and returns QuestThresholds when the KPI is
 * calculated with thresholds. After construction, the async methods get per-activity score and
 * progress from the activity game manager and per-customer progress from the customer KPI manager,
 * both keyed by GameKpiId. Checks on the KPI's object type go through GameObjectTypeConverter.
 */
using System;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Activities;
using Ixritec.ApplicationLayer.Gamification.Components;
using Ixritec.ApplicationLayer.Gamification.JsonSerializableData;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Gamification.JsonSerializableData.Config;
using Ixritec.ApplicationLayer.Gamification.JsonSerializableData.Get;

namespace Ixritec.ApplicationLayer.Gamification
{
    public class Quest
    {
        private readonly decimal? _score;
        private readonly int level;
        private readonly ActivityGameManager _activityGameManager;
        private readonly CustomerKpiManager _customerKpiManager;

        public string Name { get; }
        public string Description { get; }
        public decimal Score { get; }
        public int MaxPoints { get;  }
        public decimal Progress { get; }
        public decimal? MaxProgress { get; }
        public bool Mandatory { get; }
        public decimal? MaxPercentageProgress { get; }
        public bool IsRepeatable { get; }
        internal int GameKpiId { get; }

        internal readonly GameKpi GameKpi;

        internal Quest(GameKpi gameKpi, UserGame userGame, ActivityGameManager activityGameManager, 
            CustomerKpiManager customerKpiManager)
        {
            // GameKpi must be assigned first, because GetMaxPercentageProgress reads the field
            // rather than the parameter, and the QuestThresholds constructor reads it once this
            // constructor returns.
            GameKpi = gameKpi;
            GameKpiId = gameKpi.Id;
            Name = gameKpi.Name;
            Description = gameKpi.Description;
            // A metric missing from the user game reads as a score of 0.
            Score = GetScoreFromMetric(userGame, gameKpi);
            MaxPoints = gameKpi.GetDisplayPoints();
            Progress = GetProgress(userGame, gameKpi);
            MaxProgress = GetMaxProgress(gameKpi);
            Mandatory = gameKpi.Mandatory;
            MaxPercentageProgress = GetMaxPercentageProgress();
            this._activityGameManager = activityGameManager;
            this._customerKpiManager = customerKpiManager;
            // A KPI without a cap is marked repeatable; one with a cap is not.
            IsRepeatable = !gameKpi.HasCap();
        }

        internal static Quest CreateQuest(GameKpi gameKpi, UserGame userGame, 
            ActivityGameManager activityGameManager, CustomerKpiManager customerKpiManager)
        {
            // Threshold-based KPIs get the subclass, so their threshold rows and question name can
            // be loaded on demand; every other KPI gets a plain Quest.
            if (gameKpi.IsCalculatedWithThresholds())
            {
                return new QuestThresholds(gameKpi, userGame, activityGameManager, customerKpiManager);
            }

            return new Quest(gameKpi, userGame, activityGameManager, customerKpiManager);
        }

        /// <summary>
        /// Returns 0 when the activity is null, has no internal id, or the points data is null.
        /// Otherwise the points data supplies the score stored for this activity and this quest's
        /// KPI id.
        /// </summary>
        public async Task<decimal> GetScoreAsync(Activity activity)
        {
            decimal score = 0;
            var activityId = activity?.ActivityInternalId;

            if (activityId.HasValue)
            {
                ActivityQuestsData points = await _activityGameManager.GetActivityPointsDataAsync();
                if (points != null)
                {
                    score = points.GetScoreForAppointment(activityId.Value, GameKpiId);
                }
            }

            return score;
        }

        /// <summary>
        /// As in GetScoreAsync, missing points data reads as zero. A missing progress value
        /// for the activity reads as zero.
        /// </summary>
        public async Task<decimal> GetPercentageProgress(Activity activity)
        {
            decimal? progress = null;
            var activityId = activity?.ActivityInternalId;

            if (activityId.HasValue)
            {
                ActivityQuestsData points = await _activityGameManager.GetActivityPointsDataAsync();
                progress = points?.GetProgressForActivity(activityId.Value, GameKpiId);
            }

            return progress ?? 0;
        }

        public bool GetHigherPercentageIsBetter()
        {
            return GameObjectTypeConverter.IsGameHigherValueBetterForForObjectType(GameKpi.ObjectType);
        }

        public async Task<CustomerQuestProgressionData> GetCustomerQuestProgressionDataAsync()
        {
            // Fetches each customer's progress for this KPI and then builds the result inside the
            // scheduled delegate. The captured local is returned only after the scheduled work has
            // been awaited.
            var progressPerCustomer = await _customerKpiManager.GetProgressForKpiAsDictionaryAsync(GameKpiId);
            var customerQuestProgresses = progressPerCustomer;
            CustomerQuestProgressionData progressionData = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                // The target passed here is the same max progress the constructor computes,
                // together with the calculator's cap.
                progressionData = new CustomerQuestProgressionData(Name, customerQuestProgresses, 
                    GetMaxProgress(GameKpi).Value, GameKpi.GameKpiData.Calculator.Cap);
            });

            return progressionData;
        }

        public bool IsDistinctCustomer()
        {
            return GameKpi.IsCalculatedPerCustomer();
        }

        /// <summary>
        /// QuestThresholds overrides this to return true. CreateQuest picks that subclass from the
        /// KPI, so for quests built there this matches gameKpi.IsCalculatedWithThresholds().
        /// </summary>
        public virtual bool IsCalculatedWithThresholds()
        {
            return false;
        }

        public bool IsOutOfStockOrDistribution()
        {
            return GameObjectTypeConverter.IsOutOfStock(GameKpi.ObjectType) || GameObjectTypeConverter.IsDistribtion(GameKpi.ObjectType);
        }

        /// <summary>
        /// A KPI with no level belongs to every level; a null level holds no KPI with a level.
        /// </summary>
        internal bool GetQuestBelongsToLevel(Level level)
        {
            if (GameKpi.Level.HasValue)
            {
                return GameKpi.Level.Value == level?.LevelNumber;
            }

            return true;
        }

        private decimal? GetMaxPercentageProgress()
        {
            // Null when the KPI has no data, no calculator or no threshold.
            return GameKpi.GameKpiData?.Calculator?.Threshold;
        }

        private static decimal GetScoreFromMetric(UserGame userGame, GameKpi kpi)
        {
            return userGame.FindMetric(kpi.MetricName)?.Value ?? 0;
        }

        /// <summary>
        /// Return the current progress for the specified KPI. If the KPI requires a percentage calculation, this function will look for the 
        /// denominator KPI and use its value in the percentage calculation.
        /// </summary>
        private static decimal GetProgress(UserGame userGame, GameKpi kpi)
        {
            GameKpiDataCalculator calc = kpi.GetCalculator();
            // The id passed is null when the KPI has no denominator KPI. If no denominator KPI
            // comes back, the calculator receives null as the denominator value.
            GameKpi denominator = userGame.FindKpi(kpi.GameKpiData?.DenominatorKpi?.Id);

            return calc.GetProgress(kpi.KpiValue, denominator?.KpiValue);
        }

        private static decimal? GetMaxProgress(GameKpi kpi)
        {
            GameKpiDataCalculator calc = kpi.GetCalculator();

            // A per-appointment calculator reports the target for a single appointment, and that
            // value replaces the overall target. The cast relies on IsCalculatePerAppointment
            // meaning the calculator is of that type.
            if (calc.IsCalculatePerAppointment())
            {
                var cpa = (GameKpiCalculatorPerAppointment)calc;
                return cpa.GetAppointmentTarget();
            }

            return calc.GetTarget();
        }
    }
}
