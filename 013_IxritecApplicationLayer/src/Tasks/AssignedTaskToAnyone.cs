/*
 * Serves as the assigned-task variant for "anyone", where the task's state comes from a single
 * task log entry: the last one that changed its status. That entry is loaded once and cached. Each
 * public method awaits GetLastChangedTaskLogAsync first, then builds application-layer objects
 * from the entry. With no entry, the status is Waiting and the user and both answers are null.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Activities;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Forms;
using Ixritec.ApplicationLayer.Monitorings;
using Ixritec.ApplicationLayer.Tasks.Data;
using Ixritec.ApplicationLayer.Users;
using Ixritec.BusinessLayer.Tasks;

namespace Ixritec.ApplicationLayer.Tasks
{
    public class AssignedTaskToAnyone : AssignedTask
    {
        private readonly BusinessLayer.Tasks.Task _task;
        /// <summary>
        /// Cached result of the last-changed log lookup. It can stay null when the task has no
        /// logs.
        /// </summary>
        private TaskLog _lastChangedStatusTaskLog;
        /// <summary>
        /// Kept apart from the cached log so that a lookup which found nothing is not repeated:
        /// true with a null log means "loaded, none found".
        /// </summary>
        private bool _loadLastChangedStatusTaskLog;

        internal AssignedTaskToAnyone(BusinessLayer.Tasks.Task task, CustomerActivity activity, TaskPresenter taskPresenter,
            Action<Task> removeAction, Func<Task, bool, System.Threading.Tasks.Task> saveFunc) : base(task, activity, taskPresenter, removeAction, saveFunc)
        {
            _task = task;
        }

        public override AssignedTaskType AssignedTaskType => AssignedTaskType.Anyone;

        /// <summary>
        /// Získá uživatele, který naposledy změnil status.
        /// </summary>
        public async Task<User> GetChangedStatusByAsync()
        {
            User user = null;
            
            var taskLog = await GetLastChangedTaskLogAsync();
            await CustomTaskScheduler.Schedule(() =>
            {
                // Wraps the business user recorded on the log entry in an application-layer User.
                user = taskLog != null ? new User(taskLog.User) : null;
            });

            return user;
        }

        /// <summary>
        /// Asynchronně načte aktuální stav úlohy.
        /// </summary>
        public async Task<TaskStatus> GetStatusAsync()
        {
            var taskLog = await GetLastChangedTaskLogAsync();
            // The cast between the two status enums works by numeric value, so their members must
            // keep matching values.
            return taskLog != null ? (TaskStatus) taskLog.Status : TaskStatus.Waiting;
        }

        /// <summary>
        /// Asynchronně načte odpověď z monitoringu (pokud má úloha status typu monitoring).
        /// </summary>
        /// <returns>Odpověď z monitoringu nebo hodnota <c>null</c>, pokud monitoring neexistuje.</returns>
        public async Task<HistoricalMonitoringAnswer> GetMonitoringAnswerAsync()
        {
            HistoricalMonitoringAnswer historicalMonitoringAnswer = null;
            
            var logTask = await GetLastChangedTaskLogAsync();

            await CustomTaskScheduler.Schedule(() =>
            {
                // The customer check is needed because the MonitoringDefinition wrapper below is
                // built from it. If any of the three conditions fails, the result stays null.
                if (IntType == TaskIntType.LinkedToMonitoring && _task.Customer != null && logTask != null)
                {
                    BusinessLayer.Monitorings.IMonitoringAnswer monitoringAnswer = logTask.GetMonitoring();
                    // Only a Completed entry with an attached answer yields a result; any other
                    // status returns null.
                    if (logTask.Status == BusinessLayer.Tasks.TaskStatus.Completed && monitoringAnswer != null)
                    {
                        // Assumes the log's monitoring answer is the business
                        // HistoricalMonitoringAnswer. Any other implementation of the interface
                        // would throw InvalidCastException here.
                        var businessMonitoringAnswer = (BusinessLayer.Monitorings.HistoricalMonitoringAnswer) monitoringAnswer;
                        var bbMonitoringDefinition =
                            new MonitoringDefinition(businessMonitoringAnswer.MonitoringDefinition, _task.Customer);
                        historicalMonitoringAnswer = new HistoricalMonitoringAnswer(businessMonitoringAnswer, bbMonitoringDefinition);
                    }
                }
            });
            
            return historicalMonitoringAnswer;
        }

        /// <summary>
        /// Asynchronně načte odpověď z formuláře pouze pro čtení (pokud má úloha status typu formulář.
        /// </summary>
        public async Task<Forms.ReadOnlyFormAnswer> GetFormAnswerAsync()
        {
            ReadOnlyFormAnswer readOnlyFormAnswer = null;
            
            var logTask = await GetLastChangedTaskLogAsync();

            await CustomTaskScheduler.Schedule(() =>
            {
                // Unlike the monitoring case, no customer is required, because the form definition
                // wrapper is built from the answer alone.
                if (IntType == TaskIntType.LinkedToForm && logTask != null)
                {
                    BusinessLayer.Forms.FormAnswer readOnlyFormAnswerInternal = logTask.GetReadonlyFormAnswer();
                    if (logTask.Status == BusinessLayer.Tasks.TaskStatus.Completed && readOnlyFormAnswerInternal != null)
                    {
                        // The definition comes from the answer itself rather than from the task.
                        readOnlyFormAnswer = new ReadOnlyFormAnswer(readOnlyFormAnswerInternal, new Forms.FormDefinition(readOnlyFormAnswerInternal.FormDefinition));
                    }
                }
            });
            
            return readOnlyFormAnswer;
        }

        #region PRIVATE METHODS
        /// <summary>
        /// Lazily loads the log entry that last changed the task's status. The business log
        /// collection is filtered down to that entry, and its first item is taken.
        /// </summary>
        private async Task<TaskLog> GetLastChangedTaskLogAsync()
        {
            if (!this._loadLastChangedStatusTaskLog)
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    TaskLogCollection collection = this._task.TaskLogs;
                    TaskLogCollectionFilterBuilder filterBuilder = new TaskLogCollectionFilterBuilder();
                    filterBuilder.FilterLastChangedTaskLog();
                    collection.LoadItems(filterBuilder);
                    // With no items, the cached log stays null, so callers fall back to their
                    // defaults.
                    if (collection.Any())
                    {
                        this._lastChangedStatusTaskLog = collection.FirstOrDefault();
                    }
                });

                // Set only after the scheduled load finishes. If that load throws, the flag stays
                // false and the next call retries.
                this._loadLastChangedStatusTaskLog = true;
            }

            return this._lastChangedStatusTaskLog;
        }
        #endregion
    }
}
