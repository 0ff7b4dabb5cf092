/*
 * Builds status summaries from the task logs reached through an AssignedTaskToEveryone: a count
 * per task status, and per-user statuses optionally narrowed by a full-text search. Both public
 * methods load the logs through GetTaskLogAsync, which fetches them once on CustomTaskScheduler
 * and caches them for later calls on the same instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.RegexFilters;
using Ixritec.ApplicationLayer.Users;
using Ixritec.BusinessLayer.Tasks;
using TaskStatus = Ixritec.BusinessLayer.Tasks.TaskStatus;

namespace Ixritec.ApplicationLayer.Tasks
{
    public class StatusPresenter
    {

        private readonly AssignedTaskToEveryone _assignedTaskToEveryone;
        /// <summary>
        /// Null until the first GetTaskLogAsync call fills it; after that it is reused, so later
        /// changes to the logs are not seen.
        /// </summary>
        private List<TaskLog> _allTaskLogs;

        internal StatusPresenter(AssignedTaskToEveryone assignedTaskToEveryone)
        {
            _assignedTaskToEveryone = assignedTaskToEveryone;
        }

        public async Task<IEnumerable<Tuple<TaskStatus, int>>> GetCountsAsync()
        {
            var result = new List<Tuple<TaskStatus, int>>();
            var taskLogs = await GetTaskLogAsync();
            var groups = new Dictionary<TaskStatus, int>();
            // Seeding every enum value with zero makes statuses with no logs still appear in the
            // result; the ContainsKey check keeps enum values that share a number from throwing on
            // Add.
            foreach (TaskStatus ts in Enum.GetValues(typeof(TaskStatus)))
            {
                if (!groups.ContainsKey(ts))
                {
                    groups.Add(ts, 0);
                }
            }

            foreach (TaskLog tl in taskLogs)
            {
                groups[(TaskStatus)tl.Status]++;
            }

            foreach (KeyValuePair<TaskStatus, int> kvp in groups)
            {
                result.Add(new Tuple<TaskStatus, int>(kvp.Key, kvp.Value));
            }

            return result;
        }

        public async Task<IEnumerable<UserTaskStatus>> GetUserStatusesAsync(string fulltextSearch)
        {
            var result = new List<UserTaskStatus>();
            var taskLogs = await GetTaskLogAsync();

            await CustomTaskScheduler.Schedule(() =>
            {
                // An empty or whitespace search returns one status per log, unfiltered.
                if (!string.IsNullOrWhiteSpace(fulltextSearch))
                {
                    var userFilter = new RegexFilter<User>();
                    List<User> users = userFilter.FilterCollection(fulltextSearch, taskLogs.Select(x => new User(x.User)));
                    // Logs are matched against the filtered users by building a new User, so the
                    // match depends on how User defines equality.
                    foreach (TaskLog tl in taskLogs.Where(x => users.Contains(new User(x.User))))
                    {
                        result.Add(new UserTaskStatus(_assignedTaskToEveryone, new User(tl.User), (TaskStatus)tl.Status, tl));
                    }

                }
                else
                {
                    foreach (TaskLog tl in taskLogs)
                    {
                        result.Add(new UserTaskStatus(_assignedTaskToEveryone, new User(tl.User), (TaskStatus)tl.Status, tl));
                    }
                }
            });

            return result;
        }

        private async Task<List<TaskLog>> GetTaskLogAsync()
        {
            if (_allTaskLogs == null)
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    var logs = _assignedTaskToEveryone.TaskBl.TaskLogs;
                    logs.LoadItems();
                    _allTaskLogs = logs.ToList();
                });
            }
            return _allTaskLogs;
        }

    }
}
