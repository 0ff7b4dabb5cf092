using System;
using Ixritec.ApplicationLayer.Activities;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Tasks.Data;

namespace Ixritec.ApplicationLayer.Tasks
{
    /// <summary>
    /// Base of the application-layer tasks: wraps a business-layer task and reports its saving to
    /// the owning presenter through the given callback (which may be null).
    /// Two wrappers are equal when they wrap the same stored task for the same customer and user
    /// group.
    /// </summary>
    public abstract class Task
    {
        private readonly CustomerActivity _activity;
        private readonly Func<Task, bool, System.Threading.Tasks.Task> _saveFunc;

        public event EventHandler<Task> WasTransformedToOtherTask;

        internal Task(BusinessLayer.Tasks.Task task, CustomerActivity activity, TaskPresenter taskPresenter,
            Action<Task> removeAction, Func<Task, bool, System.Threading.Tasks.Task> saveFunc)
        {
            TaskBl = task;
            _activity = activity;
            _saveFunc = saveFunc;
        }

        public abstract bool IsExecution { get; }

        public abstract TaskIntType IntType { get; }

        internal BusinessLayer.Tasks.Task TaskBl { get; private set; }

        public int? TaskInternalId => TaskBl.TaskInternalId;

        public string Subject => TaskBl.Subject;

        public DateTime? ValidTill => TaskBl.ValidTill;

        public TaskPriority Priority => (TaskPriority)TaskBl.Priority;

        /// <summary>
        /// True for a task created here and not yet saved.
        /// </summary>
        public bool IsNew { get; internal set; }

        /// <summary>
        /// Stores the status of the task (in the context of the activity when there is one) and
        /// tells the owner that the task was saved.
        /// </summary>
        protected async System.Threading.Tasks.Task SaveStatusAsync()
        {
            await CustomTaskScheduler.Schedule(() =>
            {
                if (_activity != null)
                {
                    TaskBl.SaveStatus(_activity.CustomerActivityBl);
                }
                else
                {
                    TaskBl.SaveStatus();
                }
            });

            var isNew = IsNew;
            IsNew = false;
            if (_saveFunc != null)
            {
                await _saveFunc(this, isNew);
            }
        }

        internal virtual void InternalDispose()
        {
        }

        public override bool Equals(object obj)
        {
            var other = obj as Task;
            if (other == null)
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            // One stored task is listed once per customer and user group it is assigned to.
            return TaskBl.TaskInternalId.HasValue && TaskBl.TaskInternalId == other.TaskBl.TaskInternalId
                && TaskBl.Customer?.CustomerInternalId == other.TaskBl.Customer?.CustomerInternalId
                && TaskBl.UserGroup?.GroupInternalId == other.TaskBl.UserGroup?.GroupInternalId;
        }

        public override int GetHashCode()
        {
            return TaskBl.TaskInternalId.GetHashCode();
        }
    }
}
