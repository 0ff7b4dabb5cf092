/*
 * Wraps a business-layer task that is completed by filling in a form for a customer activity.
 * Completing it finds a form answer, either through a temporary answer id stored by
 * SetTemporaryFormAnswerInternalId or through the task log. It raises a preview event for
 * read-only answers, or prepares an editable answer and raises a fill event with that answer's
 * save callback, both posted to the UI context. Definition and answer lookups run as synchronous
 * actions through CustomTaskScheduler.Schedule and yield null when nothing is found. Task log
 * property changes are relayed as status events followed by the save function, until
 * InternalDispose unsubscribes.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Activities;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Forms;
using Ixritec.ApplicationLayer.Forms.Data;
using Ixritec.ApplicationLayer.Tasks.Data;
using Ixritec.BusinessLayer.Tasks;

namespace Ixritec.ApplicationLayer.Tasks
{
    public class TaskLinkedToForm : ExecutionTask
    {
        private readonly BusinessLayer.Tasks.Task _task;
        private readonly EditableTaskLog _editableTaskLog;
        private readonly CustomerActivity _activity;
        /// <summary>
        /// Invoked with this task and false after each task log property change; when null nothing
        /// is saved.
        /// </summary>
        private readonly Func<ApplicationLayer.Tasks.Task, bool, System.Threading.Tasks.Task> _saveFunc;
        /// <summary>
        /// One-shot answer id: the next non-rejected SetAsCompleted consumes and clears it, whether
        /// or not a form is found for it.
        /// </summary>
        private string _temporaryFormAnswerInternalId;

        public event EventHandler<FillFormNeededEventArgs> FillFormNeeded;

        public event EventHandler<PreviewFormNeededEventArgs> PreviewFormNeeded;

        public override TaskIntType IntType
        {
            get
            {
                return TaskIntType.LinkedToForm;
            }
        }

        internal TaskLinkedToForm(BusinessLayer.Tasks.Task task, EditableTaskLog editableTaskLog, CustomerActivity activity, TaskPresenter taskPresenter, Action<ApplicationLayer.Tasks.Task> removeAction, Func<ApplicationLayer.Tasks.Task, bool, System.Threading.Tasks.Task> saveFunc)
          : base(task, editableTaskLog, activity, taskPresenter, removeAction, saveFunc)
        {
            this._task = task;
            this._editableTaskLog = editableTaskLog;
            this._activity = activity;
            this._saveFunc = saveFunc;

            // Remove-then-add keeps at most one subscription of this handler on the log.
            this._editableTaskLog.PropertyChanged -= new PropertyChangedEventHandler(this.HandleTaskOnPropertyChanged);
            this._editableTaskLog.PropertyChanged += new PropertyChangedEventHandler(this.HandleTaskOnPropertyChanged);
        }

        /// <summary>
        /// Throws InvalidOperationException when the form definition reports Enabled false; a task
        /// without a definition counts as enabled. Rejected tasks open nothing.
        /// </summary>
        public override async void SetAsCompleted()
        {
            if (!await GetIsEnabledAsync())
            {
                throw new InvalidOperationException("Form is disabled");
            }
            EditableFormAnswer editForm = null;
            if (this.GetStatus() != TaskStatus.Rejected)
            {
                await CustomTaskScheduler.Schedule(new Action(() =>
                {
                    // In this branch a read-only or missing form opens nothing; no preview is
                    // raised.
                    if (this._temporaryFormAnswerInternalId != null)
                    {
                        var form = this._editableTaskLog.GetForm(this._temporaryFormAnswerInternalId);
                        if ((form != null) && !form.IsReadOnly)
                        {
                            editForm = new EditableFormAnswer(form, new FormDefinition(form.FormDefinition), this);
                        }
                        this._temporaryFormAnswerInternalId = null;
                    }
                    else
                    {
                        // Without a temporary id the form comes from the task log, scoped to the
                        // activity when there is one.
                        var form = this._activity != null ? this._editableTaskLog.GetForm(this._activity.CustomerActivityBl) : this._editableTaskLog.GetForm();
                        // A missing form opens nothing, as in GetFormAnswerAsync.
                        if (form == null)
                        {
                            return;
                        }
                        if (form.IsReadOnly)
                        {
                            this.RaisePreviewMonitoringNeeded(new ReadOnlyFormAnswer(form, new FormDefinition(form.FormDefinition)));
                        }
                        else
                        {
                            editForm = new EditableFormAnswer(form, new FormDefinition(form.FormDefinition), this);
                        }
                    }
                }));
                // Preparation is awaited outside the scheduled action, which cannot await, and it
                // finishes before the fill event is posted, so handlers receive an answer ready
                // for editing.
                if (editForm != null)
                {
                    await editForm.PrepareForEditAsync();
                    this.RaiseFillFormNeeded(editForm);
                }
            }
        }

        public override TaskStatus GetStatus()
        {
            return (TaskStatus)this._editableTaskLog.Status;
        }

        private void RaiseFillFormNeeded(EditableFormAnswer editableFormAnswer)
        {
            EventHandler<FillFormNeededEventArgs> handler = this.FillFormNeeded;
            // The answer's SaveAsync becomes the handler's save callback; the handler is
            // snapshotted before posting.
            if (handler != null)
                ApplicationSessionContext.Instance.PostInUiContext((Action)(() => handler(this, new FillFormNeededEventArgs(editableFormAnswer, new Func<System.Threading.Tasks.Task>(editableFormAnswer.SaveAsync)))));
        }

        private void RaisePreviewMonitoringNeeded(ReadOnlyFormAnswer readOnlyFormAnswer)
        {
            EventHandler<PreviewFormNeededEventArgs> handler = this.PreviewFormNeeded;
            if (handler != null)
                ApplicationSessionContext.Instance.PostInUiContext((Action)(() => handler(this, new PreviewFormNeededEventArgs(readOnlyFormAnswer))));
        }

        /// <summary>
        /// Any property change raises a status event with the log's current status, then awaits the
        /// save function.
        /// </summary>
        private async void HandleTaskOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            EditableTaskLog taskLog = (EditableTaskLog)sender;
            this.RaiseStatusChangedEvent(new TaskStatusChangetEventArgs((TaskStatus)taskLog.Status));
            if (this._saveFunc != null)
            {
                await this._saveFunc.Invoke(this, false);
            }
        }

        /// <summary>
        /// Returns the task's form definition, scoped to the activity when present, wrapped for
        /// this layer, or null when the task has none.
        /// </summary>
        public async System.Threading.Tasks.Task<Ixritec.ApplicationLayer.Forms.FormDefinition> GetFormAsync()
        {
            BusinessLayer.Forms.FormDefinition formDefinition = null;
            await CustomTaskScheduler.Schedule(new Action(() =>
            {
                if (this._activity != null)
                {
                    formDefinition = this._task.GetFormDefinition(this._activity.CustomerActivityBl);
                }
                else
                {
                    formDefinition = this._task.GetFormDefinition();
                }
            }));
            return (formDefinition != null) ? new Ixritec.ApplicationLayer.Forms.FormDefinition(formDefinition) : null;
        }

        private void RaiseStatusChangedEvent(TaskStatusChangetEventArgs taskStatusChangeEventArgs)
        {
            this.OnStatusChanged(taskStatusChangeEventArgs);
        }

        /// <summary>
        /// Only a Completed task whose form has an answer id yields an answer: read-only forms give
        /// a ReadOnlyFormAnswer, others an EditableFormAnswer bound to this task. Anything else
        /// gives null.
        /// </summary>
        public async System.Threading.Tasks.Task<Ixritec.ApplicationLayer.Forms.FormAnswer> GetFormAnswerAsync()
        {
            Ixritec.ApplicationLayer.Forms.FormAnswer formAnswer = null;
            if (this.GetStatus().Equals(TaskStatus.Completed))
            {
                await CustomTaskScheduler.Schedule(new Action(() =>
                {
                    var form = this._activity != null ? this._editableTaskLog.GetForm(this._activity.CustomerActivityBl) : this._editableTaskLog.GetForm();
                    if (form != null)
                    {
                        if (form.AnswerInternalId.HasValue)
                        {
                            if (form.IsReadOnly)
                            {
                                formAnswer = new ReadOnlyFormAnswer(form, new FormDefinition(form.FormDefinition));
                            }
                            else
                            {
                                formAnswer = new EditableFormAnswer(form, new FormDefinition(form.FormDefinition), this);
                            }
                        }
                    }
                }));
            }
            return formAnswer;
        }

        /// <summary>
        /// Without an activity or a form definition for it, the result is false. Otherwise each
        /// answer filled on the activity, other than the given one, is checked for a link to this
        /// task.
        /// </summary>
        public async Task<Boolean> ExistsAlreadyAnotherAnswerOnCurrentActivityAsync(FormAnswer formAnswer)
        {
            bool result = false;
            await CustomTaskScheduler.Schedule(new Action(() =>
            {
                if (this._activity != null)
                {
                    BusinessLayer.Forms.FormAnswerCollectionFilterBuilder filter = new BusinessLayer.Forms.FormAnswerCollectionFilterBuilder();
                    filter.FilterFormAnswersFilledOnActivity(this._activity.CustomerActivityBl);
                    if (TaskBl.GetFormDefinition(this._activity.CustomerActivityBl) != null)
                    {
                        BusinessLayer.Forms.FormAnswerCollection formAnswerCollection = TaskBl.GetFormDefinition(this._activity.CustomerActivityBl).Answers;
                        formAnswerCollection.LoadItems(filter);
                        // Answers sharing formAnswer's AnswerInternalId are skipped, so only other
                        // answers on the activity count.
                        foreach (BusinessLayer.Forms.FormAnswer answer in formAnswerCollection.Where(x => x.AnswerInternalId != formAnswer.BlFormAnswer.AnswerInternalId))
                        {
                            // The customer's tasks visible to the current user are reloaded for
                            // each answer and narrowed to those linked to that answer.
                            BusinessLayer.Tasks.TaskCollection taskCollection = this._activity.CustomerActivityBl.Customer.GetAllTasks(ApplicationSessionContext.Instance.CurrentUser.BlUser);
                            TaskCollectionFilterBuilder collectionFilterBuilder = new BusinessLayer.Tasks.TaskCollectionFilterBuilder();
                            collectionFilterBuilder.FilterOnlyTaskLinkedToSpecificForm(answer);
                            taskCollection.LoadItems(collectionFilterBuilder);
                            // Example: with answers A (the given one), B and C on the activity, A
                            // is skipped. If the tasks linked to B include this task's
                            // TaskInternalId, result becomes true and stays true through C.
                            result = result || (taskCollection.Any(x => x.TaskInternalId == TaskBl.TaskInternalId));
                        }
                    }
                }
            }));
            return result;
        }

        public override async System.Threading.Tasks.Task<bool> GetIsEnabledAsync()
        {
            // No definition yields true, so the task is treated as enabled.
            return (await GetFormAsync())?.Enabled ?? true;
        }

        public override async System.Threading.Tasks.Task<string> GetDisabledMessageAsync()
        {
            // Null when the task has no form definition.
            return (await GetFormAsync())?.DisabledMessage;
        }

        internal override void InternalDispose()
        {
            base.InternalDispose();
            // Detaches from the log so it no longer calls into this disposed task.
            this._editableTaskLog.PropertyChanged -= new PropertyChangedEventHandler(this.HandleTaskOnPropertyChanged);
        }

        /// <summary>
        /// Only stores the id; it takes effect on the next SetAsCompleted.
        /// </summary>
        internal void SetTemporaryFormAnswerInternalId(string temporaryFormAnswerInternalId)
        {
            this._temporaryFormAnswerInternalId = temporaryFormAnswerInternalId;
        }
    }
}
