/*
 * Supplies task lists and single tasks for one customer context by wrapping business-layer tasks
 * as execution or assigned task objects. Work on the task collection runs inside
 * CustomTaskScheduler.Schedule, and the collection is built lazily from the supplied factory.
 * Wrapped tasks are kept in an internal list, and their WasTransformedToOtherTask events are
 * subscribed so that a task changing kind is swapped in place. Save, remove and transform
 * notifications then go to the execution or assigned child presenter created last, chosen by
 * TasksIsExecutionLoaded. Dispose unsubscribes and disposes every tracked task.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Activities;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.Attributes;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Customers;
using Ixritec.ApplicationLayer.Monitorings;
using Ixritec.ApplicationLayer.SalesTeams;
using Ixritec.ApplicationLayer.Tasks.Data;
using Ixritec.BusinessLayer.Infrastructure.Database.PrimaryKeys;
using Ixritec.BusinessLayer.Tasks;
using BaseTask = Ixritec.BusinessLayer.Tasks.Task;
using UserGroupAssignmentType = Ixritec.BusinessLayer.Tasks.UserGroupAssignmentType;

namespace Ixritec.ApplicationLayer.Tasks
{
    public class TaskPresenter : IDisposable
    {
        private readonly TaskRepository _taskRepository;
        private readonly Func<TaskCollection> _getTaskCollectionFunc;
        /// <summary>
        /// May be null. In that case each wrapped task takes its customer from the business task,
        /// and the default sales team is the user's own.
        /// </summary>
        private readonly Customer _customerOwner;
        private readonly CustomerActivity _customerActivity;
        private TaskCollection _taskCollection;
        /// <summary>
        /// Holds the tasks that are subscribed and later disposed. CreateNewTaskAsync and
        /// AddRangeToInternalList fill it, and DisposeTaskInternal clears it.
        /// </summary>
        private readonly List<Task> _tasks;
        /// <summary>
        /// Each GetExecutionTaskPresenter or GetAssignedTaskPresenterAsync call replaces the stored
        /// presenter, so only the newest one receives notifications.
        /// </summary>
        private ExecutionTaskPresenter _executionTaskPresenter;
        private AssignedTaskPresenter _assignedTaskPresenter;

        internal TaskPresenter(Func<TaskCollection> getTaskCollectionFunc, Customer customerOwner, CustomerActivity customerActivity)
        {
            _getTaskCollectionFunc = getTaskCollectionFunc;
            _customerOwner = customerOwner;
            _customerActivity = customerActivity;
            _tasks = new List<Task>();
            _taskRepository = new TaskRepository(_customerActivity);
        }

        /// <summary>
        /// Calls the factory on first use, so the collection is not built until a method needs it.
        /// The factory is called again only if it returned null.
        /// </summary>
        private TaskCollection TaskCollection
        {
            get
            {
                if (_taskCollection == null)
                {
                    _taskCollection = _getTaskCollectionFunc();
                }
                return _taskCollection;
            }
        }

        /// <summary>
        /// Null until AddRangeToInternalList runs, then holds the flag passed there. True sends
        /// save and transform notifications to the execution presenter; false sends them to the
        /// assigned presenter.
        /// </summary>
        internal bool? TasksIsExecutionLoaded { get; private set; }

        /// <summary> Gets a task from current user task list.
        /// In case of null value is returned, another task may be available in the given customer </summary>
        public async Task<ExecutionTask> GetExecutionTaskAsync(int taskInternalId)
        {
            ExecutionTask executionTask = null;
            // The key pairs the requested id with the owner customer's id, so this method needs a
            // non-null owner.
            var taskPrimaryKey = new TaskPrimaryKey {TaskInternalId = taskInternalId, CustomerInternalId = _customerOwner.CustomerInternalId};
            await CustomTaskScheduler.Schedule(() =>
            {
                // The collection is loaded before the lookup; a missing key yields null rather
                // than an exception.
                TaskCollection.LoadItems();
                BaseTask task = TaskCollection.GetTask(taskPrimaryKey);
                if (task != null)
                {
                    executionTask = ToAlExecutionTask(task);
                }
            });
            return executionTask;
        }

        public ExecutionTaskPresenter GetExecutionTaskPresenter()
        {
            _executionTaskPresenter = new ExecutionTaskPresenter(this, _customerOwner);
            return _executionTaskPresenter;
        }

        public async Task<AssignedTaskPresenter> GetAssignedTaskPresenterAsync()
        {
            // Throws InvalidOperationException when the repository does not allow assigning tasks
            // to other users.
            if (!await AreAssignedTasksAllowedAsync())
            {
                throw new InvalidOperationException();
            }
            _assignedTaskPresenter = new AssignedTaskPresenter(this);
            return _assignedTaskPresenter;
        }

        public async Task<bool> AreAssignedTasksAllowedAsync()
        {
            var result = false;
            await CustomTaskScheduler.Schedule(() =>
            {
                result = _taskRepository.IsAssignTasksToOtherUsersAllowed();
            });
            return result;
        }

        /// <summary>
        /// Counts standard, valid, enabled tasks that have an editable task log and a status of
        /// NotStarted or InProgress. The filter is built and applied inside the scheduler.
        /// </summary>
        public async Task<int> GetNotFinishedTasksCount()
        {
            var count = 0;
            await CustomTaskScheduler.Schedule(() =>
            {
                var filterBuilder = new TaskCollectionFilterBuilder();
                filterBuilder.FilterOnlyStandardTasks();
                filterBuilder.FilterOnlyValidTasks(null);
                filterBuilder.FilterOnlyWithEditableTaskLog();
                filterBuilder.FilterOnlyEnabledTasks();
                filterBuilder.FilterOnlyTasksWithStatuses(BusinessLayer.Tasks.TaskStatus.NotStarted, BusinessLayer.Tasks.TaskStatus.InProgress);

                count = TaskCollection.LoadItems(filterBuilder).Count();
            });

            return count;
        }

        public void Dispose()
        {
            DisposeTaskInternal();
        }

        /// <summary>
        /// With an owner customer, returns the user's default team if it is among the teams for
        /// that user and customer, and otherwise the first of those teams. Without an owner,
        /// returns the user's default team.
        /// </summary>
        public async Task<SalesTeam> GetDefaultSalesTeamAsync()
        {
            var salesTeamPresenter = new SalesTeamPresenter();
            var userDefaultSalesTeam = await ApplicationSessionContext.Instance.CurrentUser.GetDefaultSalesTeamAsync();
            if (_customerOwner != null)
            {
                var salesTeamForSelectedCustomer = (await salesTeamPresenter.GetSalesTeamsForUserAndCustomerAsync(ApplicationSessionContext.Instance.CurrentUser, _customerOwner)).ToList();
                // For example, if the user's default is team A and the customer's teams are B and
                // C, B is returned.
                return salesTeamForSelectedCustomer.Any(x => x.Equals(userDefaultSalesTeam)) ? userDefaultSalesTeam : salesTeamForSelectedCustomer.First();
            }
            return userDefaultSalesTeam;
        }

        public Customer GetDefaultCustomer()
        {
            return _customerOwner;
        }

        /// <summary>
        /// Adds a business task to the collection and assigns the default sales team. It then wraps
        /// the task and its editable log as an UnlinkedTask marked new, and tracks it so its events
        /// reach this presenter.
        /// </summary>
        public async Task<UnlinkedTask> CreateNewTaskAsync()
        {
            UnlinkedTask newUnlinkedTask = null;
            var defaultSalesTeam = await GetDefaultSalesTeamAsync();
            await CustomTaskScheduler.Schedule(() =>
            {
                BaseTask task = TaskCollection.AddTask();
                task.SalesTeam = defaultSalesTeam.BlSalesTeam;
                var editableTaskLog = task.GetEditableTaskLog();
                // Unlike tasks wrapped for lookups, a new task always receives the remove and save
                // callbacks.
                newUnlinkedTask = new UnlinkedTask(task, editableTaskLog, _customerActivity, this, TaskRemoved, TaskSavedAsync){IsNew = true};
                newUnlinkedTask.WasTransformedToOtherTask += HandleOnResultOnWasTransformedToOtherTask;
                _tasks.Add(newUnlinkedTask);
            });
            return newUnlinkedTask;
        }

        public async Task<CollectionPresenter<CodelistItem>> GetTaskAvailableTypesAsync()
        {
            BusinessLayer.Codelists.CodelistItemCollection codelistItemCollection = null;
            // Only reading the available types runs in the scheduler; the conversion to codelist
            // values is awaited afterwards.
            await CustomTaskScheduler.Schedule(() => { codelistItemCollection = BaseTask.AvailableTypes; });
            return await codelistItemCollection.GetCodelistValuesAsync();
        }

        /// <summary>
        /// Must run inside the scheduler, as its callers ensure. It adds the editable-log condition
        /// to the caller's builder, which changes that builder, then loads the collection with the
        /// given sortings. Tasks for which the repository returns null are dropped.
        /// </summary>
        [SchedulerInvocationRequired]
        internal CollectionPresenter<ExecutionTask> GetExecutionTasks(TaskCollectionFilterBuilder filterBuilder, bool raiseChangedEvents = false, params BusinessLayer.Tasks.TaskSorting[] sortings)
        {
            filterBuilder.FilterOnlyWithEditableTaskLog();

            TaskCollection.LoadItems(filterBuilder, sortings);
            var list = new List<ExecutionTask>();
            foreach (var task in TaskCollection)
            {
                var item = ToAlExecutionTask(task, raiseChangedEvents);
                if (item != null) list.Add(item);
            }
            return new CollectionPresenter<ExecutionTask>(list);
        }

        /// <summary>
        /// Must run inside the scheduler. It restricts the load to tasks that are not read-only and
        /// have a user group, sorted by task id and then user group. Tasks that ToAlAssignedTask
        /// cannot classify are dropped.
        /// </summary>
        [SchedulerInvocationRequired]
        internal CollectionPresenter<AssignedTask> GetAssignedTasks(TaskCollectionFilterBuilder filterBuilder, bool raiseChangedEvents = false)
        {
            filterBuilder.FilterOnlyNotReadOnly();
            filterBuilder.FilterOnlyWithUserGroup();

            TaskCollection.LoadItems(filterBuilder, BusinessLayer.Tasks.TaskSorting.TaskId, BusinessLayer.Tasks.TaskSorting.UserGroup);
            var list = new List<AssignedTask>();
            foreach (var task in TaskCollection)
            {
                var item = ToAlAssignedTask(task, raiseChangedEvents);
                if (item != null) list.Add(item);
            }
            return new CollectionPresenter<AssignedTask>(list);
        }

        internal ExecutionTask ToAlExecutionTask(BaseTask task, bool raiseChangedEvents = false)
        {
            // Callbacks are attached only when raiseChangedEvents is true, so tasks wrapped for
            // lookups never notify child presenters.
            var removeAction = raiseChangedEvents ? TaskRemoved : (Action<Task>)null;
            var saveFunc = raiseChangedEvents ? TaskSavedAsync : (Func<Task, bool, System.Threading.Tasks.Task>)null;
            // Uses the owner when there is one, otherwise a new Customer around the task's own
            // customer, or null when the task has none.
            var customer = _customerOwner ?? (task.Customer != null ? new Customer(task.Customer) : null);
            return _taskRepository.ToAlExecutionTask(task, this, customer, removeAction, saveFunc);
        }

        internal AssignedTask ToAlAssignedTask(BaseTask task, bool raiseChangedEvents = false)
        {
            Action<Task> removeAction = null;
            Func<Task, bool, System.Threading.Tasks.Task> saveFunc = null;
            if (raiseChangedEvents)
            {
                removeAction = TaskRemoved;
                saveFunc = TaskSavedAsync;
            }
            AssignedTask result = null;
            // A task without a user group, or with a ToBeDoneBy value other than Everyone or
            // Anyone, gives null.
            if (task.UserGroup != null)
            {
                switch (task.ToBeDoneBy)
                {
                    case UserGroupAssignmentType.Everyone:
                        result = new AssignedTaskToEveryone(task, _customerActivity, this, removeAction, saveFunc) {IsNew = false};
                        break;
                    case UserGroupAssignmentType.Anyone:
                        result = new AssignedTaskToAnyone(task, _customerActivity, this, removeAction, saveFunc) {IsNew = false};
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// Finds a suspended task linked to a monitoring by its id string and attaches the
        /// temporary monitoring id to it. int.Parse throws on a non-numeric id. Without an activity
        /// step, the search covers the tracked or freshly loaded execution tasks. With a step
        /// related to a task, only that step's task is checked.
        /// </summary>
        internal async Task<TaskLinkedToMonitoring> GetSuspendedTaskLinkedToMonitoringAsync(string suspendedTaskInternalId, string temporaryMonitoringInternalId, ActivityStep activityStep = null)
        {
            var taskInternalId = int.Parse(suspendedTaskInternalId);
            TaskLinkedToMonitoring result = null;
            if (activityStep == null)
            {
                var isTaskCollectionLoaded = false;
                var tasks = new List<ExecutionTask>();
                await CustomTaskScheduler.Schedule(() => isTaskCollectionLoaded = TaskCollection.IsLoaded);
                // The tracked list is reused only when the collection is loaded and the last
                // AddRangeToInternalList call passed true. Otherwise a standard-and-valid
                // execution query runs.
                if (isTaskCollectionLoaded && TasksIsExecutionLoaded.HasValue && TasksIsExecutionLoaded.Value)
                {
                    tasks = _tasks.Select(x => x as ExecutionTask).ToList();
                }
                else
                {
                    var filterBuilder = new TaskCollectionFilterBuilder();
                    filterBuilder.FilterOnlyStandardTasks();
                    filterBuilder.FilterOnlyValidTasks(null);
                    // Called without raiseChangedEvents, so these tasks carry no save or remove
                    // callbacks and are not added to the tracked list.
                    await CustomTaskScheduler.Schedule(() => tasks = GetExecutionTasks(filterBuilder).ToList());
                }
                // A task with this id that is not linked to a monitoring gives null.
                result = tasks.FirstOrDefault(x => x.TaskBl.TaskInternalId == taskInternalId) as TaskLinkedToMonitoring;

            }
            else if (activityStep is ActivityStepRelatedToTask activityStepRelatedToTask)
            {
                var task = await activityStepRelatedToTask.GetTaskAsync();
                if (task.TaskBl.TaskInternalId == taskInternalId && task is TaskLinkedToMonitoring taskLinkedToMonitoring)
                {
                    result = taskLinkedToMonitoring;
                }
            }
            // The temporary id is set only on a match.
            if (result != null)
            {
                result.SetTemporaryMonitoringInternalId(temporaryMonitoringInternalId);
            }
            return result;
        }

        /// <summary>
        /// Works like the monitoring lookup, but matches tasks linked to a form and attaches the
        /// temporary form answer id.
        /// </summary>
        internal async Task<TaskLinkedToForm> GetSuspendedTaskLinkedToFormAsync(string suspendedTaskInternalId, string temporaryFormAnswerInternalId, ActivityStep activityStep = null)
        {
            TaskLinkedToForm result = null;
            var taskInternalId = int.Parse(suspendedTaskInternalId);
            if (activityStep == null)
            {
                var isTaskCollectionLoaded = false;
                var tasks = new List<ExecutionTask>();
                await CustomTaskScheduler.Schedule(() => isTaskCollectionLoaded = TaskCollection.IsLoaded);
                if (isTaskCollectionLoaded && TasksIsExecutionLoaded.HasValue && TasksIsExecutionLoaded.Value)
                {
                    tasks = _tasks.Select(x => x as ExecutionTask).ToList();
                }
                else
                {
                    var filterBuilder = new TaskCollectionFilterBuilder();
                    filterBuilder.FilterOnlyStandardTasks();
                    filterBuilder.FilterOnlyValidTasks(null);
                    await CustomTaskScheduler.Schedule(() => tasks = GetExecutionTasks(filterBuilder).ToList());
                }
                result = tasks.FirstOrDefault(x => x.TaskBl.TaskInternalId == taskInternalId) as TaskLinkedToForm;

            }
            else if (activityStep is ActivityStepRelatedToTask activityStepRelatedToTask)
            {
                var task = await activityStepRelatedToTask.GetTaskAsync();
                if (task.TaskBl.TaskInternalId == taskInternalId && task is TaskLinkedToForm taskLinkedToForm)
                {
                    result = taskLinkedToForm;
                }
            }
            if (result != null)
            {
                result.SetTemporaryFormAnswerInternalId(temporaryFormAnswerInternalId);
            }
            return result;
        }

        /// <summary>
        /// Subscribes to each task's transform event before the tasks are added. It then overwrites
        /// TasksIsExecutionLoaded, so the latest batch decides which child presenter is notified.
        /// </summary>
        internal void AddRangeToInternalList(List<Task> tasks, bool tasksIsExceptionLoaded)
        {
            foreach (var task in tasks)
            {
                task.WasTransformedToOtherTask += HandleOnResultOnWasTransformedToOtherTask;
            }
            _tasks.AddRange(tasks);
            TasksIsExecutionLoaded = tasksIsExceptionLoaded;
        }

        /// <summary>
        /// Unsubscribes and disposes every tracked task, then empties the list.
        /// </summary>
        internal void DisposeTaskInternal()
        {
            foreach (var task in _tasks)
            {
                task.WasTransformedToOtherTask -= HandleOnResultOnWasTransformedToOtherTask;
                task.InternalDispose();
            }
            _tasks.Clear();
        }

        /// <summary>
        /// Sends execution tasks to the execution presenter and other tasks to the assigned
        /// presenter. Nothing happens if the matching presenter was never created.
        /// </summary>
        private void TaskRemoved(Task task)
        {
            if (_executionTaskPresenter != null && task.IsExecution)
            {
                _executionTaskPresenter.TaskRemoved((ExecutionTask)task);
            }
            else if (_assignedTaskPresenter != null && !task.IsExecution)
            {
                _assignedTaskPresenter.TaskRemoved((AssignedTask)task);
            }
        }

        /// <summary>
        /// The task kind must also agree with TasksIsExecutionLoaded: true for execution tasks,
        /// false for assigned ones. While the flag is null, no presenter is notified.
        /// </summary>
        private async System.Threading.Tasks.Task TaskSavedAsync(Task task, bool isNew)
        {
            if ((TasksIsExecutionLoaded.HasValue && TasksIsExecutionLoaded.Value && _executionTaskPresenter != null && task.IsExecution))
            {
                await _executionTaskPresenter.TaskSavedAsync((ExecutionTask)task, isNew);
            }
            else if ((TasksIsExecutionLoaded.HasValue && !TasksIsExecutionLoaded.Value && _assignedTaskPresenter != null && !task.IsExecution))
            {
                await _assignedTaskPresenter.TaskSavedAsync((AssignedTask)task, isNew);
            }
        }

        /// <summary>
        /// When IndexOf finds a tracked entry equal to e, that entry is disposed and e is stored in
        /// its place with the handler subscribed. The matching child presenter is then notified
        /// under the same conditions as TaskSavedAsync.
        /// </summary>
        private void HandleOnResultOnWasTransformedToOtherTask(object sender, Task e)
        {
            var index = _tasks.IndexOf(e);
            if (index >= 0)
            {
                _tasks[index].InternalDispose();
                e.WasTransformedToOtherTask += HandleOnResultOnWasTransformedToOtherTask;
                _tasks[index] = e;
            }
            if (TasksIsExecutionLoaded.HasValue && TasksIsExecutionLoaded.Value && _executionTaskPresenter != null && e.IsExecution)
            {
                _executionTaskPresenter.TransformedToOtherTask((ExecutionTask) e);
            }
            else if (TasksIsExecutionLoaded.HasValue && !TasksIsExecutionLoaded.Value && _assignedTaskPresenter != null && !e.IsExecution)
            {
                _assignedTaskPresenter.TransformedToOtherTask((AssignedTask)e);
            }
        }
    }
}
