using System;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.BusinessLayer.Activities;

namespace Ixritec.ApplicationLayer.Activities
{
    public abstract class ActivityStep : ActivityStepListItem, IActivityStep
    {
        #region Constructors

        /// <exclude />
        internal ActivityStep(Ixritec.BusinessLayer.Activities.ActivityStepWithCommand activityStepWithCommand)
        {
            _activityStep = activityStepWithCommand;
            // A step with a command is identified by its internal id rendered as text.
            UniqueIdentifier = activityStepWithCommand.ActivityStepInternalId.ToString();
        }

        /// <exclude />
        internal ActivityStep(Ixritec.BusinessLayer.Activities.ActivityStepAssignment activityStepAssignment, Ixritec.BusinessLayer.Activities.ActivityStepWithCommand parentActivityStepWithCommand)
        {
            _activityStep = activityStepAssignment;
            // An assignment is identified by its parent's id, an underscore and its own id, so
            // parent 12 with assignment 7 gives "12_7" and the same assignment under two parents
            // stays distinct.
            UniqueIdentifier = parentActivityStepWithCommand.ActivityStepInternalId + "_" + activityStepAssignment.ActivityStepAssignmentInternalId;
        }

        #endregion

        #region Events

        /// <summary>
        ///  Event is triggered every time the status changes 
        /// </summary>
        public event EventHandler StatusChanged;

        /// <exclude />
        public event EventHandler Unlocked;

        #endregion

        #region Properties

        internal Ixritec.BusinessLayer.Activities.ActivityStep BlActivityStep
        {
            get { return _activityStep; }
        }

        public bool Highlighted
        {
            get { return _activityStep.Highlighted; }
        }

        public bool IsLocked
        {
            get
            {
                bool isLocked = false;

                // Without a locking step the step is never locked.
                if (LockingStep != null)
                {
                    isLocked = LockingStep.Status != ActivityStepStatus.Completed;

                    // A completed locking step unlocks this step. An incomplete NothingToDo
                    // command step only passes the lock on: the lock holds only if that step's own
                    // locking step exists and is not completed.
                    if (isLocked)
                        isLocked = IsLockingStepNothingToDoStepNotLocked();
                }

                return isLocked;
            }
        }

        public bool IsSuggestion
        {
            get { return false; }
        }

        public bool IsRecommendation
        {
            get { return false; }
        }

        public bool IsReadOnly
        {
            get { return _activityStep.IsReadOnly; }
        }

        public override ActivityStepListItemType ListItemType
        {
            get { return ActivityStepListItemType.Item; }
        }

        public abstract ActivityStepType Type { get; }

        /// <summary>
        /// Gets the sequence number of the activity step.
        /// </summary>
        /// <value>The sequence number.</value>
        public int SequenceNumber
        {
            get { return _activityStep.SequenceNumber; }
        }

        public ActivityStepStatus Status
        {
            get
            {
                // Every business-layer status other than Completed collapses to NotCompleted.
                var status = _activityStep.Status == BusinessLayer.Activities.ActivityStepStatus.Completed ? ActivityStepStatus.Completed : ActivityStepStatus.NotCompleted;
                
                return IsMarkedAsTodo && status == ActivityStepStatus.NotCompleted ? ActivityStepStatus.MarkedAsTodo : status;
            }
        }

        public virtual bool CanMarkAsNotCompleted
        {
            // Steps in a locked sequence cannot be reverted, which matches the exception thrown in
            // MarkAsNotCompletedAsync.
            get { return !HasLockedSequence; }
        }

        public virtual Task<bool> CanMarkAsTodoAsync()
        {
            return Task.FromResult(false);
        }

        internal bool HasLockedSequence { get; set; }

        public string UniqueIdentifier { get; }

        /// <exclude />
        internal ActivityStep LockingStep
        {
            get { return _lockingStep; }
            set
            {
                // The old locking step is unsubscribed first so it stops notifying this step once
                // it is replaced.
                if (_lockingStep != null)
                {
                    _lockingStep.StatusChanged -= HandleLockingStepOnStatusChanged;
                }

                _lockingStep = value;

                if (_lockingStep != null)
                {
                    _lockingStep.StatusChanged += HandleLockingStepOnStatusChanged;
                }
            }
        }

        protected virtual bool IsMarkedAsTodo { get; set; }

        #endregion

        #region Methods

        public async Task MarkAsInUseAsync()
        {
            await CustomTaskScheduler.Schedule(() =>
            {
                _activityStep.MarkAsInUse();
            });
        }

        public async Task MarkAsNotCompletedAsync()
        {
            if (HasLockedSequence && Status == ActivityStepStatus.Completed)
            {
                throw new InvalidOperationException("Completed activity step with locked order cannot be marked as not completed.");
            }

            var oldStatus = Status;

            if (oldStatus == ActivityStepStatus.Completed)
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    _activityStep.MarkAsNotCompleted();
                });
            }

            IsMarkedAsTodo = false;

            // Status is read again after the change, so the event fires only on a real transition,
            // for example MarkedAsTodo to NotCompleted, and not when the step was already
            // NotCompleted.
            if (oldStatus != Status)
            {
                RaiseStatusChangedEvent();
            }

            return;
        }

        public abstract Task<string> GetDescriptionAsync();

        public abstract Task<bool> MarkAsCompletedAsync();

        public abstract Task MarkAsTodoAsync();

        internal virtual void InternalDispose()
        {
            if (_lockingStep != null)
            {
                _lockingStep.StatusChanged -= HandleLockingStepOnStatusChanged;
            }
        }

        protected virtual void ExecuteAfterLockStatusChanged()
        {
            return;
        }

        protected async Task MarkAsCompletedOnBlAsync()
        {
            // Completion is refused while the locking step, as judged by IsLocked, is still open.
            if (IsLocked)
                throw new InvalidOperationException("Activity step is locked.");

            var oldStatus = Status;

            await CustomTaskScheduler.Schedule(() =>
            {
                // Completion is recorded against the user of the current application session.
                _activityStep.MarkAsCompleted(ApplicationSessionContext.Instance.CurrentUser.BlUser);
            });

            if (oldStatus != Status)
            {
                IsMarkedAsTodo = false;
                RaiseStatusChangedEvent();
            }
        }

        protected void RaiseStatusChangedEvent()
        {
            var instance = ApplicationSessionContext.Instance;
            // Copying the delegate snapshots the handler list now, so the posted callback invokes
            // the handlers registered at this moment and the null check stays valid.
            var temp = StatusChanged;

            if (temp != null)
            {
                instance.PostInUiContext(() =>
                {
                    temp.Invoke(this, EventArgs.Empty);
                });
            }
        }

        private void HandleLockingStepOnStatusChanged(object sender, EventArgs e)
        {
            // Unlocked is posted to the UI context first, and the subclass hook then runs
            // synchronously on the thread that raised the locking step's event.
            RaiseLockingStepStatusChanged();

            ExecuteAfterLockStatusChanged();

            return;
        }

        internal void RaiseLockingStepStatusChanged()
        {
            var invocationList = Unlocked;
            if (invocationList == null)
                return;

            ApplicationSessionContext.Instance.PostInUiContext(() =>
            {
                invocationList.Invoke(this, EventArgs.Empty);
            });
        }

        private bool IsLockingStepNothingToDoStepNotLocked()
        {
            // The cast targets the application-layer ActivityStepWithCommand type, so any other
            // step subclass yields null.
            var activityStepWithCommand = LockingStep as ActivityStepWithCommand;

            // Returning true keeps the lock in place for any locking step that is not a
            // NothingToDo command step.
            if (activityStepWithCommand == null || activityStepWithCommand.ActivityStepWithCommandType != ActivityStepWithCommandType.NothingToDo)
                return true;

            // This looks two levels up the lock chain only: the NothingToDo step's own locking
            // step decides whether the lock holds.
            return LockingStep.LockingStep != null && LockingStep.LockingStep.Status != ActivityStepStatus.Completed;
        }

        #endregion

        #region Fields

        /// <summary>
        /// Holds either a step with a command or an assignment, depending on which constructor was
        /// used.
        /// </summary>
        private readonly Ixritec.BusinessLayer.Activities.ActivityStep _activityStep;

        private ActivityStep _lockingStep;

        internal static string ActivityStepMarkedAsTodoSettingsPrefix = "ActivityStepMarkedAsTodoSettings";
        internal static string ActivityStepCompletedSettingsPrefix = "ActivityStepCompletedSettings";

        #endregion
    }
}
