/*
 * Serves as the assigned-task variant for "everyone". Instead of one status, it hands out a
 * StatusPresenter built over this task to manage the individual states.
 */
using System;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Activities;
using Ixritec.ApplicationLayer.Tasks.Data;

namespace Ixritec.ApplicationLayer.Tasks
{
    public class AssignedTaskToEveryone : AssignedTask
    {
        private readonly BusinessLayer.Tasks.Task _task;
        /// <summary>
        /// Created on the first request and reused after that.
        /// </summary>
        private StatusPresenter _statusPresenter;

        internal AssignedTaskToEveryone(BusinessLayer.Tasks.Task task, CustomerActivity activity, TaskPresenter taskPresenter,
            Action<Task> removeAction, Func<Task, bool, System.Threading.Tasks.Task> saveFunc) : base(task, activity, taskPresenter, removeAction, saveFunc)
        {
            _task = task;
        }

        public override AssignedTaskType AssignedTaskType => AssignedTaskType.Everyone;

        /// <summary>
        /// Získá správce jednotlivých stavů příslušejících dané úloze.
        /// </summary>
        public StatusPresenter GetStatusPresenter()
        {
            // The ?? assignment builds the presenter only once, so every later call returns that
            // same instance and any state it holds.
            return this._statusPresenter ?? (this._statusPresenter = new StatusPresenter(this));
        }
    }
}
