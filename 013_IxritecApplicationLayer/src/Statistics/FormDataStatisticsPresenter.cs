using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Forms;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixritec.ApplicationLayer.Statistics
{
    /// <summary>
    /// Statistic data about documents of type form
    /// </summary>
    public class FormDataStatisticsPresenter
    {
        readonly List<ReadOnlyFormAnswer> _historicalFormAnswers;
        readonly bool _isAnyFilterActive;

        internal FormDataStatisticsPresenter(List<ReadOnlyFormAnswer> historicalFormAnswers, bool isAnyFilterActive)
        {
            _historicalFormAnswers = historicalFormAnswers;
            _isAnyFilterActive = isAnyFilterActive;
        }

        /// <summary>
        /// Indicate whether some filter is active
        /// </summary>
        public bool IsAnyFilterActive { get { return _isAnyFilterActive; } }

        /// <summary>
        /// Count of all closed forms
        /// </summary>
        public int NumberOfFilledForms { get { return _historicalFormAnswers.Count; } }

        /// <summary>
        /// Provide hierarchical statistics closed forms grouped by day
        /// </summary>
        /// <returns></returns>
        public CollectionPresenter<DayStatisticsData<ReadOnlyFormAnswer>> GetFilledFormDaysStatistics()
        {             
            // Form answers with no last changed date are counted under today's date, so the result
            // can differ from day to day.
            var groups = _historicalFormAnswers.GroupBy(x => x.LastChanged?.Date ?? DateTime.Today.Date);

            var statistic = new List<DayStatisticsData<ReadOnlyFormAnswer>>();
            // Days keep the order in which GroupBy first meets them in the list.
            foreach (var g in groups)
            {
                statistic.Add(new DayStatisticsData<ReadOnlyFormAnswer>(g.Key, g.ToList()));
            }

            return new CollectionPresenter<DayStatisticsData<ReadOnlyFormAnswer>>(statistic);
        }
    }
}
