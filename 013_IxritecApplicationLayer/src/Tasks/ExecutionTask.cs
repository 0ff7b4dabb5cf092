/*
 * Base for tasks that are executed and tracked through an EditableTaskLog. It exposes the log's
 * last status change time and leaves status retrieval and completion to subclasses. By default a
 * task is enabled and has no disabled message. A status change first recalculates gamification for
 * the log, then posts StatusChanged to the UI context.
 */
using System;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Activities;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Gamification;
using Ixritec.ApplicationLayer.Gamification.JsonSerializableData;
using Ixritec.BusinessLayer.Tasks;

namespace Ixritec.ApplicationLayer.Tasks
{
    public abstract class ExecutionTask : Task
    {
        public event EventHandler<TaskStatusChangetEventArgs> StatusChanged;

        public override bool IsExecution
        {
            get { return true; }
        }

        public DateTime? StatusLastChange => EditableTaskLog?.StatusLastChange;

        internal EditableTaskLog EditableTaskLog { get; set; }
        
        internal ExecutionTask(BusinessLayer.Tasks.Task task, EditableTaskLog editableTaskLog, CustomerActivity activity, TaskPresenter taskPresenter,
            Action<Task> removeAction, Func<Task, bool, System.Threading.Tasks.Task> saveFunc) :
            base(task, activity, taskPresenter, removeAction, saveFunc)
        {
            EditableTaskLog = editableTaskLog;
        }

        public virtual Task<bool> GetIsEnabledAsync()
        {
            return System.Threading.Tasks.Task.FromResult(true);
        }

        public virtual Task<string> GetDisabledMessageAsync()
        {
            return System.Threading.Tasks.Task.FromResult<string>(null);
        }

        public abstract TaskStatus GetStatus();
        public abstract void SetAsCompleted();

        /// <summary>
        /// Being async void, the caller continues before the recalculation ends and cannot observe
        /// its failure. The handler snapshot is taken after the await, and a missing log passes a
        /// null id to the recalculation.
        /// </summary>
        protected virtual async void OnStatusChanged(TaskStatusChangetEventArgs e)
        {
            await GamificationManager.Instance.RecalculateObjectAsync(GameObjectType.Task, EditableTaskLog?.TaskLogInternalId);

            var eventCopy = StatusChanged;
            if (eventCopy != null)
            {
                ApplicationSessionContext.Instance.PostInUiContext(() => { eventCopy(this, e); });
            }
        }
    }
}
