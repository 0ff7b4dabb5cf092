/*
 * Groups a list of statistics under one order type, or under an Other entry whose OrderType stays
 * null, and exposes that list through a presenter.
 */
using System.Collections.Generic;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core.Presenters;

namespace Ixritec.ApplicationLayer.Statistics
{
    public class OrderTypeStatisticsData<T>
        where T : class
    {
        private readonly CodelistItem _orderType;
        private readonly TypeOfOrderTypeStatistics _type;
        private readonly List<T> _statistics;

        internal OrderTypeStatisticsData(CodelistItem orderType, List<T> statistics)
        {
            _orderType = orderType;
            _statistics = statistics;
            _type = TypeOfOrderTypeStatistics.OrderType;
            // TypesCount starts at 1, and only code in this assembly can change it.
            TypesCount = 1;
        }

        internal OrderTypeStatisticsData(List<T> statistics)
        {
            _type = TypeOfOrderTypeStatistics.Other;
            _statistics = _statistics = statistics;
            TypesCount = 1;
        }

        public TypeOfOrderTypeStatistics Type
        {
            get { return _type; }
        }

        public CodelistItem OrderType
        {
            get { return _orderType; }
        }

        public CollectionPresenter<T> Statistic
        {
            // Each read wraps the same underlying list in a new presenter, so callers get a fresh
            // object over shared data.
            get { return new CollectionPresenter<T>(_statistics); }
        }

        public int TypesCount { get; internal set; }
    }
}
