/*
 * Execution task of the Unlinked kind whose status setters write straight to the editable task
 * log. Each setter does nothing when the status is already the target or is Rejected. Otherwise it
 * sets the new status, and if the task has an internal id it saves the status and raises the
 * status-changed event after the save.
 */
using System;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Activities;
using Ixritec.BusinessLayer.Tasks;

namespace Ixritec.ApplicationLayer.Tasks
{
    public class UnlinkedTask : ExecutionTask
    {
        /// <summary>
        /// Kept to read TaskInternalId; without an id a status change only updates the log.
        /// </summary>
        private readonly Ixritec.BusinessLayer.Tasks.Task _task;

        public UnlinkedTask(Ixritec.BusinessLayer.Tasks.Task task, EditableTaskLog editableTaskLog, CustomerActivity activity, TaskPresenter taskPresenter, Action<Task> removeAction, Func<Task, bool, System.Threading.Tasks.Task> saveFunc)
            : base(task, editableTaskLog, activity, taskPresenter, removeAction, saveFunc)
        {
            _task = task;
        }

        public override Data.TaskIntType IntType => Data.TaskIntType.Unlinked;

        public override void SetAsCompleted()
        {
            switch (GetStatus())
            {
                // Completed and Rejected are left as they are, so a rejected task cannot be
                // completed here.
                case TaskStatus.Completed: break;
                case TaskStatus.Rejected: break;
                default:
                    EditableTaskLog.SetStatus(BusinessLayer.Tasks.TaskStatus.Completed);
                    if (_task.TaskInternalId.HasValue)
                    {
                        SaveAfterStatusChanged(TaskStatus.Completed);
                    }
                    break;
            }
        }

        public void SetAsInProgress()
        {
            switch (GetStatus())
            {
                // Rejected stays Rejected here as well.
                case TaskStatus.InProgress: break;
                case TaskStatus.Rejected: break;
                default:
                    EditableTaskLog.SetStatus(BusinessLayer.Tasks.TaskStatus.InProgress);
                    if (_task.TaskInternalId.HasValue)
                    {
                        SaveAfterStatusChanged(TaskStatus.InProgress);
                    }
                    break;
            }
        }

        public void SetAsNotStarted()
        {
            switch (GetStatus())
            {
                // Rejected stays Rejected here as well.
                case TaskStatus.NotStarted: break;
                case TaskStatus.Rejected: break;
                default:
                    EditableTaskLog.SetStatus(BusinessLayer.Tasks.TaskStatus.NotStarted);
                    if (_task.TaskInternalId.HasValue)
                    {
                        SaveAfterStatusChanged(TaskStatus.NotStarted);
                    }
                    break;
            }
        }

        /// <summary>
        /// Declared async void, so the setters return before the save finishes. The status-changed
        /// event fires only after SaveStatusAsync completes.
        /// </summary>
        private async void SaveAfterStatusChanged(TaskStatus taskStatus)
        {
            await SaveStatusAsync();
            OnStatusChanged(new TaskStatusChangetEventArgs(taskStatus));
        }

        /// <summary>
        /// Casts the log's business-layer status to the application TaskStatus enum, so the numeric
        /// values of the two enums must match.
        /// </summary>
        public override TaskStatus GetStatus()
        {
            return (TaskStatus)EditableTaskLog.Status;
        }
    }
}
