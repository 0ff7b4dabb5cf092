/*
 * Loads a filtered list of execution tasks on the scheduler and keeps that list in step
 * afterwards. A load disposes the task presenter's earlier tasks, fetches the list with the
 * current filter builder, and registers it with the task presenter. The internal methods
 * TaskRemoved, TaskSavedAsync and TransformedToOtherTask update the list as tasks change. They
 * post ExecutionTaskRemoved or ExecutionTaskAdded, with the affected index, to the UI context.
 * SetTaskFilterAsync swaps the builder used by the next load and by save comparisons, but does not
 * reload.
 */
namespace Ixritec.ApplicationLayer.Tasks
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Ixritec.ApplicationLayer.Codelists;
    using Ixritec.ApplicationLayer.Core;
    using Ixritec.ApplicationLayer.Core.AyncSupport;
    using Ixritec.ApplicationLayer.Core.Presenters;
    using Ixritec.ApplicationLayer.Customers;
    using Ixritec.ApplicationLayer.SalesTeams;
    using Ixritec.ApplicationLayer.Tasks.Filters;
    using Ixritec.BusinessLayer.Tasks;

    /// <summary>
    /// Presents the execution tasks of the customer (or of the user without one) and keeps the
    /// loaded list in step with saves, removals and transformations reported by <see cref="TaskPresenter"/>.
    /// </summary>
    public class ExecutionTaskPresenter
    {
        private readonly TaskPresenter _taskPresenter;
        private readonly Customer _customer;
        private bool _isAnyFilterActive;
        private TaskCollectionFilterBuilder _filterBuilder;
        /// <summary>
        /// Null until the first load; TaskRemoved and TaskSavedAsync do nothing while it is null.
        /// </summary>
        private List<ExecutionTask> _tasks;

        internal ExecutionTaskPresenter(TaskPresenter taskPresenter, Customer customer)
        {
            this._taskPresenter = taskPresenter;
            this._customer = customer;
            this._filterBuilder = new TaskCollectionFilterBuilder();
            // The default builder and each builder made in SetTaskFilterAsync keep only standard,
            // valid tasks.
            this._filterBuilder.FilterOnlyStandardTasks();
            this._filterBuilder.FilterOnlyValidTasks();
        }

        public event EventHandler<CollectionItemAddEventArgs<ExecutionTask>> ExecutionTaskAdded;

        public event EventHandler<CollectionItemRemoveEventArgs<ExecutionTask>> ExecutionTaskRemoved;

        public bool IsAnyFilterActive => this._isAnyFilterActive;

        public async Task<CollectionPresenter<ExecutionTask>> GetExecutionTasksAsync()
        {
            CollectionPresenter<ExecutionTask> collectionPresenter = null;

            this._taskPresenter.DisposeTaskInternal();
            // Emptied before the scheduled load, so change notices during the load find no stale
            // tasks.
            this._tasks = new List<ExecutionTask>();

            await CustomTaskScheduler.Schedule(() =>
            {
                this._tasks = this._taskPresenter.GetExecutionTasks(this._filterBuilder, true).ToList();
                collectionPresenter = new CollectionPresenter<ExecutionTask>(this._tasks);
            });

            // Registered with the task presenter only after the scheduled load has finished.
            this._taskPresenter.AddRangeToInternalList(this._tasks.Select(x => (Task) x).ToList(), true);
            return collectionPresenter;
        }

        public async Task<CollectionPresenter<TaskFilter>> GetAvailableFiltersAsync()
        {
            // The customer's sales teams, or the user's own without a customer; the statuses are
            // those an execution task can have.
            CollectionPresenter<CodelistItem> taskTypes = await this._taskPresenter.GetTaskAvailableTypesAsync();
            CollectionPresenter<SalesTeam> salesTeams = this._customer != null
                ? await this._customer.GetAllSalesTeamsAsync()
                : await ApplicationSessionContext.Instance.CurrentUser.GetSalesTeamsForUserOnlyAsync();
            var filters = new List<TaskFilter>
            {
                new TaskSalesTeamFilter(salesTeams),
                new TaskStatusFilter(Enum.GetValues(typeof(BusinessLayer.Tasks.TaskStatus)).Cast<BusinessLayer.Tasks.TaskStatus>().Select(x => (TaskStatus) x).ToList()),
                new TaskTypeFilter(taskTypes),
                new TaskPriorityFilter(),
                new TaskMandatoryFilter(),
                new TaskDeadlineFilter()
            };

            // Filters with nothing to choose from are left out.
            return new CollectionPresenter<TaskFilter>(filters.Where(x => x.HasAvailableItems).ToList());
        }

        public async System.Threading.Tasks.Task SetTaskFilterAsync(IEnumerable<TaskFilter> filters)
        {
            bool isAnyFilterActive = false;

            // A fresh builder each time, so earlier choices do not carry over; null or no filters
            // restores the default.
            var filterBuilder = new TaskCollectionFilterBuilder();
            filterBuilder.FilterOnlyStandardTasks();
            filterBuilder.FilterOnlyValidTasks();

            if (filters != null)
            {
                foreach (var filter in filters)
                {
                    // SetFilter tells whether it added a condition, and every filter still runs
                    // after one returns true.
                    if (await filter.SetFilter(filterBuilder))
                    {
                        isAnyFilterActive = true;
                    }
                }
            }

            this._isAnyFilterActive = isAnyFilterActive;
            // Only the builder changes; the loaded list stays until GetExecutionTasksAsync is
            // called again.
            this._filterBuilder = filterBuilder;
        }

        internal void TaskRemoved(ExecutionTask task)
        {
            int removeIndex;
            // IndexOf and Remove use Task equality: same stored task id, customer and user group.
            if (this._tasks != null && (removeIndex = this._tasks.IndexOf(task)) >= 0)
            {
                this._tasks.Remove(task);
                this.OnExecutionTaskRemoved(new CollectionItemRemoveEventArgs<ExecutionTask>(task, removeIndex));
            }
        }

        internal async System.Threading.Tasks.Task TaskSavedAsync(ExecutionTask task, bool isNew)
        {
            if (this._tasks != null)
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    // The filtered list is reloaded to learn where the saved task belongs now.
                    // Example: a task at index 2 that is at index 0 after reloading is removed at
                    // 2 and inserted at 0. A task the filters now exclude gets index -1 and is
                    // only removed.
                    List<ExecutionTask> tasksForCompare = this._taskPresenter.GetExecutionTasks(this._filterBuilder, true).ToList();
                    // A new task is not in the list yet, so it can only be inserted.
                    int removeIndex = isNew ? -1 : this._tasks.IndexOf(task);
                    int insertIndex = tasksForCompare.IndexOf(task);

                    // A saved task that stays at the same index raises no event.
                    if (isNew || removeIndex != insertIndex)
                    {
                        if (removeIndex >= 0)
                        {
                            this._tasks.Remove(task);
                            this.OnExecutionTaskRemoved(new CollectionItemRemoveEventArgs<ExecutionTask>(task, removeIndex));
                        }

                        if (insertIndex >= 0)
                        {
                            this._tasks.Insert(insertIndex, task);
                            this.OnExecutionTaskAdded(new CollectionItemAddEventArgs<ExecutionTask>(task, insertIndex));
                        }
                    }

                    // The reloaded wrappers serve only to find the index and are disposed.
                    foreach (var compareTask in tasksForCompare)
                    {
                        compareTask.InternalDispose();
                    }
                });
            }
        }

        internal void TransformedToOtherTask(ExecutionTask transformedTask)
        {
            // Reads _tasks with no null check, so a list must have been loaded. The replacement is
            // found by equality and put in place, so no event is raised and the index stays.
            int changedIndex = this._tasks.IndexOf(transformedTask);
            if (changedIndex >= 0)
            {
                this._tasks[changedIndex] = transformedTask;
            }
        }

        private void OnExecutionTaskRemoved(CollectionItemRemoveEventArgs<ExecutionTask> e)
        {
            var removed = this.ExecutionTaskRemoved;
            if (removed != null)
            {
                // Handlers are posted to the UI context rather than called on the thread that
                // changed the list.
                ApplicationSessionContext.Instance.PostInUiContext(() => removed(this, e));
            }
        }

        private void OnExecutionTaskAdded(CollectionItemAddEventArgs<ExecutionTask> e)
        {
            var added = this.ExecutionTaskAdded;
            if (added != null)
            {
                ApplicationSessionContext.Instance.PostInUiContext(() => added(this, e));
            }
        }
    }
}
