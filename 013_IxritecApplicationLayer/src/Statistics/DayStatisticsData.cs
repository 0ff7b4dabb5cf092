using Ixritec.ApplicationLayer.Core.Presenters;
using System;
using System.Collections.Generic;

namespace Ixritec.ApplicationLayer.Statistics
{
    /// <summary>
    /// Day statistics related object List<T>
    /// </summary>
    public class DayStatisticsData<T> where T : class
    {
        private readonly DateTime _day;
        private readonly List<T> _statistics;

        internal DayStatisticsData(DateTime day, List<T> statistics)
        {
            // The day is kept as given; Day drops any time part when read.
            _day = day;
            _statistics = statistics;
        }

        /// <summary>
        /// Day of statistics
        /// </summary>
        public DateTime Day { get { return _day.Date; } }

        /// <summary>
        /// Content of statistics
        /// </summary>
        public CollectionPresenter<T> Statistic { get { return new CollectionPresenter<T>(_statistics); } }
    }
}
