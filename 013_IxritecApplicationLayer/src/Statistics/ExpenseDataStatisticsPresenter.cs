/*
 * Holds a list of expenses for the total value and builds a day report from the repository rather
 * than from that list. The report loads expenses on the custom scheduler using the user,
 * restriction and filter settings, groups them by calendar day and orders each day's expenses by
 * date.
 */
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Expenses;
using Ixritec.ApplicationLayer.Statistics.Filters;
using Ixritec.ApplicationLayer.Statistics.StatisticsDataRestrictions;
using Ixritec.ApplicationLayer.Users;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Ixritec.ApplicationLayer.Statistics
{
    /// <summary>
    /// Statistic data about documents of type expense
    /// </summary>
    public class ExpenseDataStatisticsPresenter
    {
        readonly User _user;
        readonly List<Expense> _expenses;
        readonly bool _isAnyFilterActive;
        readonly StatisticsDataRestriction _statisticsRestriction;
        readonly StatisticsFilterSettings _statisticsFilterSettings;
        /// <summary>
        /// Used only by the day report, which reloads expenses on every call.
        /// </summary>
        readonly StatisticsRepository _statisticRepository;

        internal ExpenseDataStatisticsPresenter(User user, List<Expense> expenses, bool isAnyFilterActive, StatisticsDataRestriction statisticsRestriction, StatisticsFilterSettings statisticsFilterSettings)
        {
            _user = user;
            _expenses = expenses;
            _isAnyFilterActive = isAnyFilterActive;
            _statisticsRestriction = statisticsRestriction;
            _statisticsFilterSettings = statisticsFilterSettings;
            _statisticRepository = new StatisticsRepository();
        }

        /// <summary>
        /// Indicate whether some filter is active
        /// </summary>
        public bool IsAnyFilterActive { get { return _isAnyFilterActive; } }

        /// <summary>
        /// Sum value of all expenses
        /// </summary>
        public decimal? TotalValue { get { return _expenses.Sum(x => x.Value); } }

        /// <summary>
        /// Provide hierarchical statistics grouped by day
        /// </summary>
        /// <returns></returns>
        public async Task<CollectionPresenter<DayStatisticsData<Expense>>> GetExpenseStatisticsAsync()
        {
            IEnumerable<IGrouping<DateTime, Expense>> groups = null;

            // The report is not built from _expenses, so its contents can differ from what
            // TotalValue sums.
            await CustomTaskScheduler.Schedule(() =>
            {
                var expenses = _statisticRepository.LoadExpenses(_user, _statisticsRestriction, _statisticsFilterSettings);
                // Every loaded expense needs a Date, because reading Value on a null Date throws
                // InvalidOperationException.
                groups = expenses.GroupBy(x => x.Date.Value.Date);
            });

            var statistic = new List<DayStatisticsData<Expense>>();
            foreach (var g in groups)
            {
                // Within a day, expenses are ordered by their full Date including time. The days
                // themselves keep GroupBy's first-appearance order.
                statistic.Add(new DayStatisticsData<Expense>(g.Key, g.OrderBy(x => x.Date).ToList()));
            }

            return new CollectionPresenter<DayStatisticsData<Expense>>(statistic);
        }
    }
}
