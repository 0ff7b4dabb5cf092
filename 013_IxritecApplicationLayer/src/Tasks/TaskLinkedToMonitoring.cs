/*
 * Wraps a business-layer task whose completion needs a monitoring answer, and turns business-layer
 * monitoring objects into application-layer answer and definition objects tied to the customer.
 * Every read of the task or its log runs inside CustomTaskScheduler.Schedule. Results reach the UI
 * through the FillMonitoringNeeded or PreviewMonitoringNeeded events, which are posted to the UI
 * context. Status is read from the editable task log, and each change on that log raises the
 * status-changed event and then calls the save callback. A temporary monitoring id set beforehand
 * takes precedence on the next PrepareForCompletionAsync call, which then clears it.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Activities;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Customers;
using Ixritec.ApplicationLayer.Monitorings;
using Ixritec.ApplicationLayer.Monitorings.Data;
using Ixritec.ApplicationLayer.Tasks.Data;
using Ixritec.BusinessLayer.Tasks;

namespace Ixritec.ApplicationLayer.Tasks
{
    public class TaskLinkedToMonitoring : ExecutionTask
    {
        private readonly BusinessLayer.Tasks.Task _task;
        private readonly EditableTaskLog _editableTaskLog;
        private readonly CustomerActivity _activity;
        private readonly Func<Task, bool, System.Threading.Tasks.Task> _saveFunc;
        private readonly Customer _customer;
        /// <summary>
        /// Set by SetTemporaryMonitoringInternalId and used once by PrepareForCompletionAsync,
        /// which clears it whether or not a matching answer was found. It must parse as a Guid, or
        /// the Guid constructor throws inside the scheduled work.
        /// </summary>
        private string _temporaryMonitoringInternalId;

        internal TaskLinkedToMonitoring(BusinessLayer.Tasks.Task task, EditableTaskLog editableTaskLog, Customer customer, CustomerActivity activity, TaskPresenter taskPresenter, Action<Task> removeAction, Func<Task, bool, System.Threading.Tasks.Task> saveFunc) : base(task, editableTaskLog, activity, taskPresenter, removeAction, saveFunc)
        {
            _task = task;
            _editableTaskLog = editableTaskLog;
            _customer = customer;
            _activity = activity;
            _saveFunc = saveFunc;

            // Removing the handler before adding it keeps this handler subscribed at most once.
            // InternalDispose removes it again so the log no longer calls into a disposed task.
            _editableTaskLog.PropertyChanged -= HandleTaskOnPropertyChanged;
            _editableTaskLog.PropertyChanged += HandleTaskOnPropertyChanged;
        }
        public event EventHandler<FillMonitoringNeededEventArgs> FillMonitoringNeeded;
        public event EventHandler<PreviewMonitoringNeededEventArgs> PreviewMonitoringNeeded;

        public override TaskIntType IntType => TaskIntType.LinkedToMonitoring;

        /// <summary>
        /// Returns an editable answer while one can still be filled, a historical answer when the
        /// log holds a read-only one, and null for rejected tasks or when no answer is found.
        /// </summary>
        public async Task<MonitoringAnswer> PrepareForCompletionAsync()
        {
            MonitoringAnswer result = null;

            // GetIsEnabledAsync treats a missing definition as enabled, so this throws only when a
            // definition exists and is disabled.
            if (!await GetIsEnabledAsync())
            {
                throw new InvalidOperationException("Monitoring is disabled");
            }

            if (GetStatus() != TaskStatus.Rejected)
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    // With a pending temporary id, only that answer is looked up. A missing or
                    // read-only answer yields null here and does not fall back to the
                    // activity-based lookup below.
                    if (_temporaryMonitoringInternalId != null)
                    {
                        var temporaryInternalEditableMonitoringAnswer = _editableTaskLog.GetMonitoring(new Guid(_temporaryMonitoringInternalId));

                        if (temporaryInternalEditableMonitoringAnswer != null && !temporaryInternalEditableMonitoringAnswer.IsReadOnly)
                        {
                            var temporaryEditableMonitoringAnswer = temporaryInternalEditableMonitoringAnswer;
                            var monitoringDefinition = new MonitoringDefinition(temporaryEditableMonitoringAnswer.MonitoringDefinition, _customer.BlCustomer);

                            result = new EditableMonitoringAnswer(temporaryEditableMonitoringAnswer, monitoringDefinition, this);
                        }

                        _temporaryMonitoringInternalId = null;
                    }
                    else
                    {
                        // Without an activity the log's default monitoring is used; otherwise the
                        // monitoring bound to that activity's business object.
                        var internalMonitoringAnswer = _activity == null ? _editableTaskLog.GetMonitoring() : _editableTaskLog.GetMonitoring(_activity.CustomerActivityBl);

                        if (internalMonitoringAnswer != null)
                        {
                            // IsReadOnly decides the concrete business type. Read-only answers are
                            // cast to the historical type and all others to the editable type, so
                            // an answer that does not match its flag would make the cast throw.
                            if (internalMonitoringAnswer.IsReadOnly)
                            {
                                var historicalMonitoringAnswer = (BusinessLayer.Monitorings.HistoricalMonitoringAnswer)internalMonitoringAnswer;
                                var monitoringDefinition = new MonitoringDefinition(historicalMonitoringAnswer.MonitoringDefinition, _customer.BlCustomer);

                                result = new HistoricalMonitoringAnswer(historicalMonitoringAnswer, monitoringDefinition);
                            }
                            else
                            {
                                var editableMonitoringAnswer = (BusinessLayer.Monitorings.EditableMonitoringAnswer)internalMonitoringAnswer;
                                var monitoringDefinition = new MonitoringDefinition(editableMonitoringAnswer.MonitoringDefinition, _customer.BlCustomer);

                                result = new EditableMonitoringAnswer(editableMonitoringAnswer, monitoringDefinition, this);
                            }
                        }
                    }
                });
            }
            return result;
        }

        /// <summary>
        /// Picks the event from the answer type: an editable answer raises FillMonitoringNeeded, a
        /// historical one raises PreviewMonitoringNeeded, and a null answer raises nothing.
        /// </summary>
        public override async void SetAsCompleted()
        {
            var monitoringAnswer = await PrepareForCompletionAsync();

            var editableMonitoringAnswer = monitoringAnswer as EditableMonitoringAnswer;

            if (editableMonitoringAnswer != null)
            {
                RaiseFillMonitoringNeeded(editableMonitoringAnswer);
            }
            else
            {
                var historicalMonitoringAnswer = monitoringAnswer as HistoricalMonitoringAnswer;

                if (historicalMonitoringAnswer != null)
                {
                    RaisePreviewMonitoringNeeded(historicalMonitoringAnswer);
                }
            }
        }

        /// <summary>
        /// Reads the definition from the task rather than from the log, scoped to the activity when
        /// there is one. Returns null when the task has no definition.
        /// </summary>
        public async Task<MonitoringDefinition> GetMonitoringAsync()
        {
            BusinessLayer.Monitorings.MonitoringDefinition internalMonitoringDefinition = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                internalMonitoringDefinition = _activity != null ? _task.GetMonitoringDefinition(_activity.CustomerActivityBl) : _task.GetMonitoringDefinition();
            });

            return internalMonitoringDefinition != null ? new MonitoringDefinition(internalMonitoringDefinition, _customer.BlCustomer) : null;
        }

        /// <summary>
        /// Only completed tasks can return an answer. Even then, an answer whose
        /// MonitoringAnswerInternalId has no value yields null.
        /// </summary>
        public async Task<MonitoringAnswer> GetMonitoringAnswerAsync()
        {
            MonitoringAnswer result = null;

            if (GetStatus().Equals(TaskStatus.Completed))
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    var internalMonitoringAnswer = _activity == null ? _editableTaskLog.GetMonitoring() : _editableTaskLog.GetMonitoring(_activity.CustomerActivityBl);

                    if (internalMonitoringAnswer != null)
                    {
                        if (internalMonitoringAnswer.IsReadOnly)
                        {
                            var historicalMonitoringAnswer = (BusinessLayer.Monitorings.HistoricalMonitoringAnswer)internalMonitoringAnswer;

                            if (historicalMonitoringAnswer.MonitoringAnswerInternalId.HasValue)
                            {
                                var monitoringDefinition = new MonitoringDefinition(historicalMonitoringAnswer.MonitoringDefinition, _customer.BlCustomer);

                                result = new HistoricalMonitoringAnswer(historicalMonitoringAnswer, monitoringDefinition);
                            }
                        }
                        else
                        {
                            // An editable answer here requires an activity and throws
                            // InvalidOperationException without one. Read-only answers are
                            // returned whether or not an activity is set.
                            ThrowExceptionIfActivityIsNull();

                            var editableMonitoringAnswer = (BusinessLayer.Monitorings.EditableMonitoringAnswer)internalMonitoringAnswer;

                            if (editableMonitoringAnswer.MonitoringAnswerInternalId.HasValue)
                            {
                                var monitoringDefinition = new MonitoringDefinition(editableMonitoringAnswer.MonitoringDefinition, _customer.BlCustomer);

                                result = new EditableMonitoringAnswer(editableMonitoringAnswer, monitoringDefinition, this);
                            }
                        }
                    }
                });
            }
            
            return result;
        }

        public override TaskStatus GetStatus()
        {
            // The log's status value is cast directly to TaskStatus, so both enums must keep
            // matching values.
            return (TaskStatus)_editableTaskLog.Status;
        }

        public override async System.Threading.Tasks.Task<bool> GetIsEnabledAsync()
        {
            var monitoring = await GetMonitoringAsync();

            // A missing definition counts as enabled.
            return monitoring?.Enabled ?? true;
        }

        public override async Task<string> GetDisabledMessageAsync()
        {
            var monitoring = await GetMonitoringAsync();

            // Null when the task has no monitoring definition.
            return monitoring?.DisabledMessage ?? null;
        }

        internal void SetTemporaryMonitoringInternalId(string temporaryMonitoringInternalId)
        {
            _temporaryMonitoringInternalId = temporaryMonitoringInternalId;
        }

        internal override void InternalDispose()
        {
            base.InternalDispose();
            _editableTaskLog.PropertyChanged -= HandleTaskOnPropertyChanged;
        }

        private void RaiseFillMonitoringNeeded(EditableMonitoringAnswer editableMonitoringAnswer)
        {
            // Copying the delegate first means the null check and the call use the same value even
            // if a subscriber detaches in between. The handler runs on the UI context and receives
            // the answer's SaveAsync as its save callback.
            var handler = FillMonitoringNeeded;

            if (handler != null)
            {
                ApplicationSessionContext.Instance.PostInUiContext(() => handler(this, new FillMonitoringNeededEventArgs(editableMonitoringAnswer, editableMonitoringAnswer.SaveAsync)));
            }
        }

        private void RaisePreviewMonitoringNeeded(HistoricalMonitoringAnswer historicalMonitoringAnswer)
        {
            var handler = PreviewMonitoringNeeded;

            if (handler != null)
            {
                ApplicationSessionContext.Instance.PostInUiContext(() => handler(this, new PreviewMonitoringNeededEventArgs(historicalMonitoringAnswer)));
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
        private async void HandleTaskOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var editableTaskLog = (EditableTaskLog)sender;

            RaiseStatusChangedEvent(new TaskStatusChangetEventArgs((TaskStatus)editableTaskLog.Status));

            if (_saveFunc != null)
            {
                await _saveFunc(this, false);
            }
        }

        private void ThrowExceptionIfActivityIsNull()
        {
            if (_activity is null)
            {
                throw new InvalidOperationException();
            }
        }
    }
}
