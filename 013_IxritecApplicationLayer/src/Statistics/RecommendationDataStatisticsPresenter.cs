/*
 * Computes recommendation statistics for a user. It gives a count of the loaded recommendation
 * logs, the total value of distinct recommendations that succeeded, and logs grouped by day from a
 * fresh repository load. Both asynchronous methods run their work on CustomTaskScheduler and write
 * results into locals captured by the delegate. Those locals are read only after the await
 * completes.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Recommendations;
using Ixritec.ApplicationLayer.Statistics.Filters;
using Ixritec.ApplicationLayer.Statistics.StatisticsDataRestrictions;
using Ixritec.ApplicationLayer.Users;

namespace Ixritec.ApplicationLayer.Statistics
{
    public class RecommendationDataStatisticsPresenter
    {
        private readonly User _user;
        private readonly List<RecommendationLog> _recommendationLogs;
        private readonly bool _isAnyFilterActive;
        private readonly StatisticsDataRestriction _statisticsRestriction;
        private readonly StatisticsFilterSettings _statisticsFilterSettings;
        private readonly StatisticsRepository _statisticsRepository;

        internal RecommendationDataStatisticsPresenter(User user, List<RecommendationLog> recommendationLogs,
            bool isAnyFilterActive,
            StatisticsDataRestriction statisticsRestriction, StatisticsFilterSettings statisticsFilterSettings)
        {
            _user = user;
            _recommendationLogs = recommendationLogs;
            _isAnyFilterActive = isAnyFilterActive;
            _statisticsRestriction = statisticsRestriction;
            _statisticsFilterSettings = statisticsFilterSettings;
            _statisticsRepository = new StatisticsRepository();
        }

        public bool IsAnyFilterActive
        {
            get { return _isAnyFilterActive; }
        }

        /// <summary>
        /// Counts every log passed in at construction, including unsuccessful logs and repeat logs
        /// for the same recommendation.
        /// </summary>
        public int NumberOfFilledRecommendations
        {
            get { return _recommendationLogs.Count; }
        }

        public async Task<decimal> GetSumValueOfSuccessfullyAddressedRecommendationsAsync()
        {
            decimal valueOfSuccessfullyAddressedRecommendations = default(decimal);


            await CustomTaskScheduler.Schedule(() =>
            {
                Dictionary<long, decimal> sumValueOfSuccessfullyAddressedRecommendation =
                    new Dictionary<long, decimal>();

                foreach (RecommendationLog recommendationLog in _recommendationLogs.Where(x => x.IsSuccessful))
                {
                    long internalId = recommendationLog.BlRecommendationLog.Recommendation.RecommendationInternalId;
                    // A recommendation logged successfully more than once is counted once, using
                    // the value from its first successful log. For example, two successful logs of
                    // one recommendation worth 200 and one of another worth 50 give 250. With no
                    // successful logs, the result is 0.
                    if (!sumValueOfSuccessfullyAddressedRecommendation.ContainsKey(internalId))
                    {
                        sumValueOfSuccessfullyAddressedRecommendation.Add(internalId,
                            recommendationLog.BlRecommendationLog.Recommendation.Value);
                    }
                }

                valueOfSuccessfullyAddressedRecommendations =
                    sumValueOfSuccessfullyAddressedRecommendation.Sum(x => x.Value);
            });

            return valueOfSuccessfullyAddressedRecommendations;
        }

        public async Task<CollectionPresenter<DayStatisticsData<RecommendationLog>>>
         GetFilledRecommendationLogDaysStatisticsAsync(string fulltextSearch = null)
        {
            List<DayStatisticsData<RecommendationLog>> statistics = new List<DayStatisticsData<RecommendationLog>>();

            await CustomTaskScheduler.Schedule(() =>
            {

                // The logs are sorted newest first before grouping, so the days come out newest
                // first.
                var recommendationLogCollection =
                    _statisticsRepository.LoadRecommendationLogCollection(_user, fulltextSearch,
                        _statisticsRestriction, _statisticsFilterSettings).OrderByDescending(x=> x.CreatedDateTime);


                foreach (IGrouping<System.DateTime, RecommendationLog> recommendationLogGroup in recommendationLogCollection.GroupBy(x=> x.CreatedDateTime.Date))
                {
                    // Within a day, logs whose recommendation is high priority or that have an
                    // active deployment come first, followed by higher Value. Because LINQ
                    // ordering is stable, equal entries keep the newest-first order.
                    List<RecommendationLog> groupedAndOrderedRecommedationLogList = recommendationLogGroup.OrderByDescending(x => x.BlRecommendationLog.Recommendation.IsHighPriority || x.BlRecommendationLog.ActiveDeploymentInternalId.HasValue).ThenByDescending(x => x.BlRecommendationLog.Recommendation.Value).ToList();
                    statistics.Add(new DayStatisticsData<RecommendationLog>(recommendationLogGroup.Key, groupedAndOrderedRecommedationLogList));
                }
            });

            return new CollectionPresenter<DayStatisticsData<RecommendationLog>>(statistics);
        }
    }
}
