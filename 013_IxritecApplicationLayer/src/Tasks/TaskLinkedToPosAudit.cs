/*
 * Wraps a business-layer task whose completion opens a PosAudit. SetAsCompleted looks up the audit
 * from the task log on CustomTaskScheduler and raises FillPosAuditNeeded or PreviewPosAuditNeeded,
 * depending on whether the audit is read-only. Status is read from the editable task log, and each
 * change on that log raises the status-changed event and then calls the save callback. Unlike the
 * monitoring task, it runs no enabled check before completion and passes the base no remove
 * action.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Activities;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.PosMaterials.PosAudits;
using Ixritec.ApplicationLayer.Tasks.Data;
using Ixritec.BusinessLayer.Tasks;

namespace Ixritec.ApplicationLayer.Tasks
{
    public class TaskLinkedToPosAudit : ExecutionTask
    {
        private readonly BusinessLayer.Tasks.Task _task;
        private readonly EditableTaskLog _editableTaskLog;
        private readonly CustomerActivity _activity;
        private readonly Func<Task, bool, System.Threading.Tasks.Task> _saveFunc;

        internal TaskLinkedToPosAudit(BusinessLayer.Tasks.Task task, EditableTaskLog editableTaskLog, CustomerActivity activity, TaskPresenter taskPresenter, Func<Task, bool, System.Threading.Tasks.Task> saveFunc) : base(task, editableTaskLog, activity, taskPresenter, null, saveFunc)
        {
            _task = task;
            _editableTaskLog = editableTaskLog;
            _activity = activity;
            _saveFunc = saveFunc;

            // Removing the handler before adding it keeps this handler subscribed at most once.
            // InternalDispose removes it again.
            _editableTaskLog.PropertyChanged -= HandleTaskOnPropertyChanged;
            _editableTaskLog.PropertyChanged += HandleTaskOnPropertyChanged;
        }

        public event EventHandler<FillPosAuditNeededEventArgs> FillPosAuditNeeded;
        public event EventHandler<PreviewPosAuditNeededEventArgs> PreviewPosAuditNeeded;

        public override TaskIntType IntType => TaskIntType.LinkedToPosAudit;

        /// <summary>
        /// Does nothing for rejected tasks. Nothing is raised when no audit is found, and
        /// events are posted to the UI context from inside the scheduled work.
        /// </summary>
        public override async void SetAsCompleted()
        {
            if (GetStatus() != TaskStatus.Rejected)
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    // Without an activity the log's default audit is used; otherwise the audit
                    // bound to that activity's business object.
                    var internalPosAudit = _activity == null ? _editableTaskLog.GetPosAudit() : _editableTaskLog.GetPosAudit(_activity.CustomerActivityBl);

                    if (internalPosAudit == null)
                    {
                        return;
                    }

                    // Read-only audits are cast to FinalPosAudit for preview, and all others to
                    // the business EditablePosAudit for filling. An audit that does not match its
                    // flag makes the cast throw.
                    if (internalPosAudit.IsReadOnly)
                    {
                        RaisePreviewPosAuditNeeded(new PosAudit((BusinessLayer.PosMaterials.PosAudits.FinalPosAudit)internalPosAudit));
                    }
                    else
                    {
                        RaiseFillPosAuditNeeded(new EditablePosAudit((BusinessLayer.PosMaterials.PosAudits.EditablePosAudit)internalPosAudit, null));
                    }
                });
            }
        }

        public override TaskStatus GetStatus()
        {
            // The log's status value is cast directly to TaskStatus, so both enums must keep
            // matching values.
            return (TaskStatus)_editableTaskLog.Status;
        }

        /// <summary>
        /// Returns an audit only for completed tasks, and only when it is read-only. A
        /// still-editable or missing audit yields null.
        /// </summary>
        public async Task<PosAudit> GetPosAuditAsync()
        {
            PosAudit result = null;

            if (GetStatus().Equals(TaskStatus.Completed))
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    var internalPosAudit = _activity == null ? _editableTaskLog.GetPosAudit() : _editableTaskLog.GetPosAudit(_activity.CustomerActivityBl);

                    if (internalPosAudit != null && internalPosAudit.IsReadOnly)
                    {
                        result = new PosAudit((BusinessLayer.PosMaterials.PosAudits.FinalPosAudit)internalPosAudit);
                    }
                });
            }

            return result;
        }

        internal override void InternalDispose()
        {
            base.InternalDispose();
            _editableTaskLog.PropertyChanged -= HandleTaskOnPropertyChanged;
        }

        private void RaiseFillPosAuditNeeded(EditablePosAudit editablePosAudit)
        {
            // Copying the delegate keeps the null check and the call on the same value. The
            // handler gets the audit's SaveAsync as its save callback.
            var handler = FillPosAuditNeeded;

            if (handler != null)
            {
                ApplicationSessionContext.Instance.PostInUiContext(() => handler(this, new FillPosAuditNeededEventArgs(editablePosAudit, editablePosAudit.SaveAsync)));
            }
        }

        private void RaisePreviewPosAuditNeeded(PosAudit posAudit)
        {
            var handler = PreviewPosAuditNeeded;

            if (handler != null)
            {
                ApplicationSessionContext.Instance.PostInUiContext(() => handler(this, new PreviewPosAuditNeededEventArgs(posAudit)));
            }
        }

        private void RaiseStatusChangedEvent(TaskStatusChangetEventArgs taskStatusChangeEventArgs)
        {
            OnStatusChanged(taskStatusChangeEventArgs);
        }

        /// <summary>
        /// Runs for any property change on the log, not just Status. It raises StatusChanged with
        /// the log's current status, then saves this task through the callback with false as its
        /// flag.
        /// </summary>
        private async void HandleTaskOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            var editableTaskLog = (EditableTaskLog)sender;

            RaiseStatusChangedEvent(new TaskStatusChangetEventArgs((TaskStatus)editableTaskLog.Status));

            if (_saveFunc != null)
            {
                await _saveFunc(this, false);
            }
        }
    }
}
