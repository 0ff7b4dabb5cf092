/*
 * Exposes task statistics for a user in two ways: a count of completed tasks from the list passed
 * in, and an asynchronous listing of customer-related tasks grouped by the day of their last
 * status change. The restriction and filter settings given at construction go to a repository that
 * each presenter creates for itself. That repository loads the tasks inside the custom task
 * scheduler. The resulting groups become per-day entries in a collection presenter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Statistics.Filters;
using Ixritec.ApplicationLayer.Statistics.StatisticsDataRestrictions;
using Ixritec.ApplicationLayer.Tasks;
using Ixritec.ApplicationLayer.Users;

namespace Ixritec.ApplicationLayer.Statistics
{
    public class TaskDataStatisticsPresenter
    {
        private readonly User _user;
        private readonly List<ExecutionTask> _tasks;
        private readonly bool _isAnyFilterActive;
        private readonly StatisticsDataRestriction _statisticsRestriction;
        private readonly StatisticsFilterSettings _statisticsFilterSettings;
        private readonly StatisticsRepository _statisticsRepository;

        internal TaskDataStatisticsPresenter(User user, List<ExecutionTask> tasks, bool isAnyFilterActive,
            StatisticsDataRestriction statisticsRestriction, StatisticsFilterSettings statisticsFilterSettings)
        {
            _user = user;
            _tasks = tasks;
            _isAnyFilterActive = isAnyFilterActive;
            _statisticsRestriction = statisticsRestriction;
            _statisticsFilterSettings = statisticsFilterSettings;

            _statisticsRepository = new StatisticsRepository();
        }

        public bool IsAnyFilterActive
        {
            get { return _isAnyFilterActive; }
        }

        public int CompletedTasks
        {
            // Counts over the list given at construction, not the repository. A task counts when
            // GetStatus() equals TaskStatus.Completed.
            get { return _tasks.Count(x => x.GetStatus().Equals(TaskStatus.Completed)); }
        }

        public async System.Threading.Tasks.Task<CollectionPresenter<DayStatisticsData<Tasks.Task>>>
            GetTaskDaysStatisticsAsync(
                string fulltextSearch = null)
        {
            IEnumerable<IGrouping<DateTime, Task>> groups = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                var tasks =
                    _statisticsRepository.LoadCustomerRelatedTaskCollection(_user, fulltextSearch,
                        _statisticsRestriction,
                        _statisticsFilterSettings);

                // Tasks without a StatusLastChange get DateTime.MaxValue, so the descending order
                // puts them in one group ahead of every dated day. For example, tasks changed on
                // day 5, day 2 and never give the groups MaxValue, day 5, day 2.
                groups = tasks.OrderByDescending(x =>
                        x.StatusLastChange.HasValue ? x.StatusLastChange.Value.Date : DateTime.MaxValue)
                    .GroupBy(x =>
                        x.StatusLastChange.HasValue ? x.StatusLastChange.Value.Date : DateTime.MaxValue);
            });

            var resultDays = new List<DayStatisticsData<Tasks.Task>>();

            // OrderByDescending and GroupBy are deferred, so the ordering and grouping run when
            // this loop enumerates groups.
            foreach (var group in groups)
            {
                resultDays.Add(new DayStatisticsData<Tasks.Task>(group.Key, group.ToList()));
            }

            return new CollectionPresenter<DayStatisticsData<Tasks.Task>>(resultDays);
        }
    }
}
