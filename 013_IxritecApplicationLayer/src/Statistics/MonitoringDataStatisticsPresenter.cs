using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Monitorings;
using System.Collections.Generic;
using System.Linq;

namespace Ixritec.ApplicationLayer.Statistics
{
    /// <summary>
    /// Statistic data about documents of type monitoring
    /// </summary>
    public class MonitoringDataStatisticsPresenter
    {
        readonly List<HistoricalMonitoringAnswer> _historicalMonitoringAnswers;
        readonly bool _isAnyFilterActive;

        internal MonitoringDataStatisticsPresenter(List<HistoricalMonitoringAnswer> historicalMonitoringAnswers, bool isAnyFilterActive)
        {
            _historicalMonitoringAnswers = historicalMonitoringAnswers;
            _isAnyFilterActive = isAnyFilterActive;
        }

        /// <summary>
        /// Indicate whether some filter is active
        /// </summary>
        public bool IsAnyFilterActive { get { return _isAnyFilterActive; } }

        /// <summary>
        /// Count of all closed monitorings
        /// </summary>
        public int NumberOfFilledMonitorings { get { return _historicalMonitoringAnswers.Count; } }

        /// <summary>
        /// Provide hierarchical statistics closed monitorings grouped by day
        /// </summary>
        /// <returns></returns>
        public CollectionPresenter<DayStatisticsData<HistoricalMonitoringAnswer>> GetFilledMonitoringDaysStatistics()
        {
            // AnsweredDate.Value throws if an answer has no answered date, so every answer here is
            // expected to carry one.
            var groups = _historicalMonitoringAnswers.GroupBy(x => x.AnsweredDate.Value.Date);

            var statistic = new List<DayStatisticsData<HistoricalMonitoringAnswer>>();
            // Days keep the order in which GroupBy first meets them, and answers keep their list
            // order within a day.
            foreach (var g in groups)
            {
                statistic.Add(new DayStatisticsData<HistoricalMonitoringAnswer>(g.Key, g.ToList()));
            }

            return new CollectionPresenter<DayStatisticsData<HistoricalMonitoringAnswer>>(statistic);
        }
    }
}
