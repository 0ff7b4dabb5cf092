using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Tasks;
using TaskStatus = Ixritec.ApplicationLayer.Tasks.TaskStatus;

namespace Ixritec.ApplicationLayer.Activities
{
    public class SuggestedActivityStepRelatedToTask : SuggestedActivityStepRelatedToObject
    {
        private readonly IApplicationSettings _activityStepApplicationSettings;
        private readonly string _settingsKey;
        private readonly UnlinkedTask _task;
        private readonly CustomerActivity _activity;
        /// <summary>
        /// Cached copy of the task's completion, set only in the constructor and the mark methods,
        /// so task changes made elsewhere show up in Status only after one of those methods runs.
        /// </summary>
        private bool _isCompleted;

        internal SuggestedActivityStepRelatedToTask(CustomerActivity activity, UnlinkedTask task)
        {
            _task = task;
            _activity = activity;
            _isCompleted = task.GetStatus() == TaskStatus.Completed;
            _activityStepApplicationSettings = ApplicationSessionContext.Instance.ApplicationSettingsFactory
                    .CreateWithGroup(ActivityStep.ActivityStepMarkedAsTodoSettingsPrefix);
            // For activity internal id 12 and task internal id 34 the key is "12_suggested_34"; a
            // null activity id interpolates as empty, giving "_suggested_34". The same text serves
            // as UniqueIdentifier.
            _settingsKey = $"{_activity.ActivityInternalId}_suggested_{_task.TaskBl.TaskInternalId}";
            UniqueIdentifier = _settingsKey;
        }

        /// <summary>
        /// Úloha súvisejúca s krokom.
        /// </summary>
        public UnlinkedTask Task => _task;

        /// <summary>
        /// Typem kroku.
        /// </summary>
        public override ActivityStepType Type => ActivityStepType.SuggestionRelatedToTask;

        /// <summary>
        /// Status kroku.
        /// </summary>
        public override ActivityStepStatus Status => IsMarkedAsTodo
            ? ActivityStepStatus.MarkedAsTodo
            : (_isCompleted ? ActivityStepStatus.Completed : ActivityStepStatus.NotCompleted);

        /// <summary>
        /// Môže označiť step ako ToDo
        /// </summary>
        public override bool CanMarkAsNotCompleted => true;

        public override Task<bool> CanMarkAsTodoAsync()
        {
            return System.Threading.Tasks.Task.FromResult(true);
        }

        /// <summary>
        /// Not cached: every read queries settings and every write updates them, so Status follows
        /// the stored flag directly.
        /// </summary>
        private bool IsMarkedAsTodo
        {
            get { return GetSavedMarkedAsTodoFromSettings(); }
            set { SaveMarkedAsTodoToSettings(value); }
        }

        public override Task<string> GetDescriptionAsync()
        {
            return System.Threading.Tasks.Task.FromResult(_task.Subject);
        }

        /// <summary>
        /// Acts only from NotCompleted or MarkedAsTodo; an already Completed step does nothing and
        /// raises no event. The result is true in both cases.
        /// </summary>
        public override Task<bool> MarkAsCompletedAsync()
        {
            TaskCompletionSource<bool> taskCompletionSource = new TaskCompletionSource<bool>();

            if (Status == ActivityStepStatus.NotCompleted || Status == ActivityStepStatus.MarkedAsTodo)
            {
                _task.SetAsCompleted();
                // The completion flag is re-read from the task rather than assumed, so Status
                // reflects what SetAsCompleted actually did.
                _isCompleted = _task.GetStatus() == TaskStatus.Completed;
                // Must be cleared, since MarkedAsTodo outranks Completed in Status and would
                // otherwise hide the completion.
                IsMarkedAsTodo = false;
                // Raised whenever this branch runs, without comparing old and new status as the
                // other mark methods do.
                RaiseStatusChangedEvent();
            }

            taskCompletionSource.SetResult(true);
            return taskCompletionSource.Task;
        }

        public override System.Threading.Tasks.Task MarkAsNotCompletedAsync()
        {
            if (!CanMarkAsNotCompleted)
            {
                throw new System.InvalidOperationException(nameof(MarkAsNotCompletedAsync));
            }

            TaskCompletionSource<object> taskCompletionSource = new TaskCompletionSource<object>();

            if (Status == ActivityStepStatus.Completed || Status == ActivityStepStatus.MarkedAsTodo)
            {
                // A task already InProgress is left as it is; any other status, including
                // Completed, is reset to not started.
                if (_task.GetStatus() != TaskStatus.InProgress)
                {
                    _task.SetAsNotStarted();
                }

                // Taken after the task change but before _isCompleted is refreshed, so it still
                // holds the status the step reported before this call.
                var oldStatus = Status;
                _isCompleted = _task.GetStatus() == TaskStatus.Completed;
                IsMarkedAsTodo = false;
                // The event fires only when the step status changed.
                if (oldStatus != Status)
                {
                    RaiseStatusChangedEvent();
                }
            }

            taskCompletionSource.SetResult(null);
            return taskCompletionSource.Task;
        }

        public override async System.Threading.Tasks.Task MarkAsTodoAsync()
        {
            // Captured before the flag is saved, so the event fires only when the step was not
            // already MarkedAsTodo.
            var oldStatus = Status;
            if (await CanMarkAsTodoAsync())
            {
                SaveMarkedAsTodoToSettings(true);

                if (oldStatus != Status)
                {
                    RaiseStatusChangedEvent();
                }
            }
        }

        public override string UniqueIdentifier { get; }

        /// <summary>
        /// Any non-blank stored text counts as marked; the text is not parsed, and only its
        /// presence matters.
        /// </summary>
        private bool GetSavedMarkedAsTodoFromSettings()
        {
            var value = _activityStepApplicationSettings.GetSettingAsString(_settingsKey);
            return !string.IsNullOrWhiteSpace(value);
        }

        private void SaveMarkedAsTodoToSettings(bool isMarkedAsTodo)
        {
            if (isMarkedAsTodo)
            {
                // Stores "True", the text of true.ToString(); readers only test that it is
                // non-blank.
                _activityStepApplicationSettings.SetSettingAsString(_settingsKey, true.ToString());
            }
            else
            {
                // Discards only when something is stored, so clearing an unset flag leaves
                // settings untouched.
                if (GetSavedMarkedAsTodoFromSettings())
                {
                    _activityStepApplicationSettings.DiscardSetting(_settingsKey);
                }
            }
        }
    }
}
