/*
 * Describes one user's status on a task assigned to everyone, together with that user's task log.
 * Each answer getter returns a result only when a user is set, the log is completed and the task
 * is of the matching linked kind. It reads the log inside the custom task scheduler and wraps the
 * business answer with its definition. A missing log, answer or customer gives null.
 */
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Forms;
using Ixritec.ApplicationLayer.Monitorings;
using Ixritec.ApplicationLayer.Tasks.Data;
using Ixritec.ApplicationLayer.Users;
using Ixritec.BusinessLayer.Tasks;
using BusinessFormAnswer = Ixritec.BusinessLayer.Forms.FormAnswer;
using BusinessHistoricalMonitoringAnswer = Ixritec.BusinessLayer.Monitorings.HistoricalMonitoringAnswer;

namespace Ixritec.ApplicationLayer.Tasks
{
    public class UserTaskStatus
    {
        private readonly AssignedTaskToEveryone _taskToEveryone;
        private readonly TaskLog _taskLog;

        /// <summary>
        /// taskLog may be null, and the answer getters then return null.
        /// </summary>
        internal UserTaskStatus(AssignedTaskToEveryone taskToEveryone, User user, TaskStatus taskStatus, TaskLog taskLog)
        {
            _taskToEveryone = taskToEveryone;
            _taskLog = taskLog;
            User = user;
            TaskStatus = taskStatus;
        }

        public User User { get; }
        public TaskStatus TaskStatus { get; }

        public async Task<HistoricalMonitoringAnswer> GetMonitoringAnswerAsync()
        {
            HistoricalMonitoringAnswer result = null;
            // Requires an IntType of LinkedToMonitoring; a completed form-linked log gives null
            // here.
            if (_taskToEveryone.IntType == TaskIntType.LinkedToMonitoring && User != null && _taskLog != null && _taskLog.Status == BusinessLayer.Tasks.TaskStatus.Completed)
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    BusinessHistoricalMonitoringAnswer monitoring = _taskLog.GetMonitoring();
                    // The task's customer is also required, because the monitoring definition is
                    // built against it.
                    if (monitoring != null && _taskToEveryone.TaskBl.Customer != null)
                    {
                        var monitoringDefinition = new MonitoringDefinition(monitoring.MonitoringDefinition, _taskToEveryone.TaskBl.Customer);
                        result = new HistoricalMonitoringAnswer(monitoring, monitoringDefinition);
                    }
                });
            }
            return result;
        }

        public async Task<ReadOnlyFormAnswer> GetFormAnswerAsync()
        {
            ReadOnlyFormAnswer result = null;
            // Requires an IntType of LinkedToForm and the same user and completed-log checks as
            // the monitoring getter.
            if (_taskToEveryone.IntType == TaskIntType.LinkedToForm && User != null && _taskLog != null && _taskLog.Status == BusinessLayer.Tasks.TaskStatus.Completed)
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    BusinessFormAnswer formAnswer = _taskLog.GetReadonlyFormAnswer();
                    if (formAnswer != null)
                    {
                        // The form definition comes from the answer itself, so no customer is
                        // needed here.
                        result = new ReadOnlyFormAnswer(formAnswer, new FormDefinition(formAnswer.FormDefinition));
                    }
                });
            }
            return result;
        }
    }
}
