/*
 * Records which unfinished editable object was suspended and rebuilds it later. The object can be
 * an order draft, a form or service-request answer, a monitoring answer or a new expense,
 * optionally tied to an activity step, a task or both. The Set methods write identifiers through a
 * SuspendedObjectSettings instance and then record a SuspendedObjectType. The Get methods read
 * those identifiers back, check in the business layer that the stored answer still exists, and ask
 * the order, activity-step and task presenters to rebuild editable objects. Business-layer loading
 * runs inside awaited CustomTaskScheduler.Schedule calls. The type and a repeat counter live in
 * the settings, so a freshly constructed presenter reads the last recorded type back.
 */
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Activities;
using Ixritec.ApplicationLayer.Forms;
using Ixritec.ApplicationLayer.Customers;
using Ixritec.ApplicationLayer.Documents.Orders;
using Ixritec.ApplicationLayer.Monitorings;
using Ixritec.ApplicationLayer.Tasks;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Task = Ixritec.ApplicationLayer.Tasks.Task;


namespace Ixritec.ApplicationLayer.Core.SuspendedObjects
{
    public class SuspendedObjectsPresenter
    {
        /// <summary>
        /// Every suspended identifier, flag, type and counter goes through this object; the
        /// presenter keeps only SuspendedObjectType in memory.
        /// </summary>
        private readonly SuspendedObjectSettings _suspendedObjectSettings;

        internal SuspendedObjectsPresenter(IApplicationSettingsFactory applicationSettingsFactory)
        {
            _suspendedObjectSettings = new SuspendedObjectSettings(applicationSettingsFactory);
            // Restores the type written by an earlier SetSuspendedObjectType; an empty or
            // unparsable stored value becomes None.
            SuspendedObjectType = GetSuspendedObjectType(_suspendedObjectSettings.GetSuspendedObjectType());
        }


        /// <summary>
        /// Changed only through SetSuspendedObjectType, which writes the same value to the settings
        /// at the same time.
        /// </summary>
        public SuspendedObjectType SuspendedObjectType { get; private set; }

        /// <summary>
        /// Rebuilds the suspended order without a customer in hand. The stored customer id locates
        /// the customer, and that customer's orders presenter does the rest. Returns null when the
        /// id does not parse as an int or the presenter returns no draft.
        /// </summary>
        public async Task<EditableOrderDraft> GetSuspendedOrderAsync()
        {
            EditableOrderDraft result = null;

            var customerInternalIdStr = _suspendedObjectSettings.GetSuspendedEditableOrderCustomerInternalId();
            // For example, a missing or empty stored id fails TryParse, so the method returns null
            // without touching the business layer.
            if (int.TryParse(customerInternalIdStr, out var customerInternalId))
            {
                Customer customer = null;
                await CustomTaskScheduler.Schedule(() =>
                {
                    // The whole customer collection is loaded and then searched by internal id,
                    // all inside the one scheduled delegate.
                    var customerCollection = new BusinessLayer.Customers.CustomerCollection();
                    customerCollection.LoadItems();
                    var customerBl = customerCollection.GetCustomerByInternalId(customerInternalId);
                    customer = new Customer(customerBl);
                });

                if (customer != null)
                {
                    var ordersPresenter = await customer.GetOrdersPresenterAsync();
                    result = await GetSuspendedOrderAsync(ordersPresenter);
                }
            }

            return result;
        }

        /// <summary>
        /// Hands every stored order identifier to the given presenter with a null activity step;
        /// the presenter builds the draft from them.
        /// </summary>
        public async Task<EditableOrderDraft> GetSuspendedOrderAsync(OrdersPresenter ordersPresenter)
        {
            var result = await ordersPresenter.GetSuspendedEditableOrderAsync
            (
                _suspendedObjectSettings.GetSuspendedEditableOrderTemporaryInternalId(),
                _suspendedObjectSettings.GetSuspendedEditableOrderInternalId(),
                _suspendedObjectSettings.GetSuspendedEditableOrderIsExternalyPriced(),
                _suspendedObjectSettings.GetSuspendedEditableOrderSourceOrderType(),
                _suspendedObjectSettings.GetSuspendedEditableOrderSourceOrderInternalId(),
                null
            );

            return result;
        }

        /// <summary>
        /// Needs a current customer activity. Returns a pair only when both the draft and the
        /// suspended activity step are found; otherwise it returns null.
        /// </summary>
        public async Task<Tuple<EditableOrderDraft, ActivityStep>> GetSuspendedOrderViaActivityStepAsync()
        {
            Tuple<EditableOrderDraft, ActivityStep> result = null;

            if (ApplicationSessionContext.Instance.CurrentCustomerActivity != null)
            {
                var ordersPresenter = await ApplicationSessionContext.Instance.CurrentCustomerActivity.GetOrdersPresenterAsync();

                // The step is loaded before the order so it can be passed to
                // GetSuspendedEditableOrderAsync together with the stored order identifiers.
                var activityStep = await GetSuspendedActivityStep();

                var editableOrderDraft = await ordersPresenter.GetSuspendedEditableOrderAsync
                (
                _suspendedObjectSettings.GetSuspendedEditableOrderTemporaryInternalId(),
                _suspendedObjectSettings.GetSuspendedEditableOrderInternalId(),
                _suspendedObjectSettings.GetSuspendedEditableOrderIsExternalyPriced(),
                _suspendedObjectSettings.GetSuspendedEditableOrderSourceOrderType(),
                _suspendedObjectSettings.GetSuspendedEditableOrderSourceOrderInternalId(),
                activityStep
                );

                if (editableOrderDraft != null && activityStep != null)
                {
                    result = Tuple.Create(editableOrderDraft, activityStep);
                }

            }

            return result;
        }

        /// <summary>
        /// Rebuilds the suspended form answer from the form-answer temporary id. The answer is kept
        /// only if its definition appears in formDefinitions.
        /// </summary>
        public async Task<EditableFormAnswer> GetSuspendedFormAsync(IEnumerable<FormDefinition> formDefinitions)
        {
            var result = await GetSuspendedFormAnswer
            (
                formDefinitions,
                _suspendedObjectSettings.GetSuspendedEditableFormAnswerTemporaryInternalId()
            );

            return result;
        }

        /// <summary>
        /// Same lookup as GetSuspendedFormAsync, but it reads the service-request temporary id
        /// instead of the form one.
        /// </summary>
        public async Task<EditableFormAnswer> GetSuspendedServiceRequestAsync(IEnumerable<FormDefinition> serviceRequests)
        {
            var result = await GetSuspendedFormAnswer
            (
                serviceRequests,
                _suspendedObjectSettings.GetSuspendedEditableServiceRequestTemporaryInternalId()
            );

            return result;
        }

        /// <summary>
        /// Needs a current customer activity. Returns a pair only when both the form answer and the
        /// suspended activity step are found.
        /// </summary>
        public async Task<Tuple<EditableFormAnswer, ActivityStep>> GetSuspendedFormViaActivityStepAsync()
        {
            Tuple<EditableFormAnswer, ActivityStep> result = null;

            if (ApplicationSessionContext.Instance.CurrentCustomerActivity != null)
            {
                var activityStep = await GetSuspendedActivityStep();

                // A null definitions list makes GetSuspendedFormAnswer wrap the answer's own
                // definition instead of filtering, and the step's cost center reaches the
                // business-layer answer.
                var editableFormAnswer = await GetSuspendedFormAnswer
                (
                     null,
                    _suspendedObjectSettings.GetSuspendedEditableFormAnswerTemporaryInternalId(),
                    activityStep
                );

                if (editableFormAnswer != null && activityStep != null)
                {
                    result = Tuple.Create(editableFormAnswer, activityStep);
                }
            }

            return result;
        }

        /// <summary>
        /// Checks that the stored answer still exists before asking the given task presenter for
        /// the task. Unlike the activity-step variants, this one does not require a current
        /// customer activity.
        /// </summary>
        public async Task<TaskLinkedToForm> GetSuspendedFormViaTaskAsync(TaskPresenter taskPresenter)
        {
            TaskLinkedToForm result = null;

            var temporaryAnswerInternalId = _suspendedObjectSettings.GetSuspendedEditableFormAnswerTemporaryInternalId();

            bool checkIfExistsFormAnswer = false;
            // The flag is assigned inside the scheduled delegate, so it is read only after the
            // await has completed.
            await CustomTaskScheduler.Schedule(() => checkIfExistsFormAnswer = BusinessLayer.Forms.FormAnswer.CheckIfExists(temporaryAnswerInternalId));

            if (checkIfExistsFormAnswer)
            {
                result = await taskPresenter.GetSuspendedTaskLinkedToFormAsync(_suspendedObjectSettings.GetSuspendedTaskInternalId(), temporaryAnswerInternalId, null);
            }

            return result;
        }

        /// <summary>
        /// Combines the task and activity-step cases. The task presenter comes from the current
        /// activity's customer, and a pair is returned only when the answer exists and both the
        /// task and the step are found.
        /// </summary>
        public async Task<Tuple<TaskLinkedToForm, ActivityStep>> GetSuspendedFormViaTaskActivityStepAsync()
        {
            Tuple<TaskLinkedToForm, ActivityStep> result = null;

            if (ApplicationSessionContext.Instance.CurrentCustomerActivity != null)
            {
                var temporaryAnswerInternalId = _suspendedObjectSettings.GetSuspendedEditableFormAnswerTemporaryInternalId();

                bool checkIfExistsFormAnswer = false;
                await CustomTaskScheduler.Schedule(() => checkIfExistsFormAnswer = BusinessLayer.Forms.FormAnswer.CheckIfExists(temporaryAnswerInternalId));


                var activityStep = await GetSuspendedActivityStep();

                if (checkIfExistsFormAnswer)
                {
                    var customer = await ApplicationSessionContext.Instance.CurrentCustomerActivity.GetCustomerAsync();

                    // The step is passed along with the task id and the answer id, so the task
                    // link is rebuilt against that step.
                    var taskLinkedToForm = await customer.TaskPresenter.GetSuspendedTaskLinkedToFormAsync(_suspendedObjectSettings.GetSuspendedTaskInternalId(), temporaryAnswerInternalId, activityStep);

                    if (taskLinkedToForm != null && activityStep != null)
                    {
                        result = Tuple.Create(taskLinkedToForm, activityStep);
                    }
                }

            }

            return result;
        }

        /// <summary>
        /// Returns null when there is no current customer activity or when the stored monitoring
        /// answer no longer exists.
        /// </summary>
        public async Task<EditableMonitoringAnswer> GetSuspendedMonitoringAsync()
        {
            return await GetSuspendedMonitoringAnswer();
        }

        /// <summary>
        /// Monitoring counterpart of GetSuspendedFormViaActivityStepAsync. Returns a pair only when
        /// both the answer and the step are found.
        /// </summary>
        public async Task<Tuple<EditableMonitoringAnswer, ActivityStep>> GetSuspendedMonitoringViaActivityStepAsync()
        {
            Tuple<EditableMonitoringAnswer, ActivityStep> result = null;

            if (ApplicationSessionContext.Instance.CurrentCustomerActivity != null)
            {
                var activityStep = await GetSuspendedActivityStep();

                var editableMonitoringAnswer = await GetSuspendedMonitoringAnswer(activityStep);

                if (editableMonitoringAnswer != null && activityStep != null)
                {
                    result = Tuple.Create(editableMonitoringAnswer, activityStep);
                }
            }

            return result;
        }

        /// <summary>
        /// Unlike GetSuspendedFormViaTaskAsync, this requires a current customer activity even
        /// though the task presenter is supplied by the caller.
        /// </summary>
        public async Task<TaskLinkedToMonitoring> GetSuspendedMonitoringViaTaskAsync(TaskPresenter taskPresenter)
        {
            TaskLinkedToMonitoring result = null;

            if (ApplicationSessionContext.Instance.CurrentCustomerActivity != null)
            {
                var temporaryGuidId = _suspendedObjectSettings.GetSuspendedEditableMonitoringAnswerTemporaryInternalId();

                bool checkIfExistsMonitoringAnswer = false;
                // The stored temporary id must be a Guid string: new Guid throws for null and for
                // any string that is not a Guid.
                await CustomTaskScheduler.Schedule(() => checkIfExistsMonitoringAnswer = BusinessLayer.Monitorings.EditableMonitoringAnswer.CheckIfExists(new Guid(temporaryGuidId)));

                if (checkIfExistsMonitoringAnswer)
                {
                    result = await taskPresenter.GetSuspendedTaskLinkedToMonitoringAsync(_suspendedObjectSettings.GetSuspendedTaskInternalId(), temporaryGuidId, null);
                }
            }

            return result;
        }

        /// <summary>
        /// Monitoring counterpart of GetSuspendedFormViaTaskActivityStepAsync. It uses the
        /// Guid-based existence check and the task presenter of the current activity's customer.
        /// </summary>
        public async Task<Tuple<TaskLinkedToMonitoring, ActivityStep>> GetSuspendedMonitoringViaTaskActivityStepAsync()
        {
            Tuple<TaskLinkedToMonitoring, ActivityStep> result = null;

            if (ApplicationSessionContext.Instance.CurrentCustomerActivity != null)
            {
                var temporaryGuidId = _suspendedObjectSettings.GetSuspendedEditableMonitoringAnswerTemporaryInternalId();

                bool checkIfExistsMonitoringAnswer = false;
                await CustomTaskScheduler.Schedule(() => checkIfExistsMonitoringAnswer = BusinessLayer.Monitorings.EditableMonitoringAnswer.CheckIfExists(new Guid(temporaryGuidId)));

                var activityStep = await GetSuspendedActivityStep();

                if (checkIfExistsMonitoringAnswer)
                {
                    var customer = await ApplicationSessionContext.Instance.CurrentCustomerActivity.GetCustomerAsync();

                    var taskLinkedToMonitoring = await customer.TaskPresenter.GetSuspendedTaskLinkedToMonitoringAsync(_suspendedObjectSettings.GetSuspendedTaskInternalId(), temporaryGuidId, activityStep);

                    if (taskLinkedToMonitoring != null && activityStep != null)
                    {
                        result = Tuple.Create(taskLinkedToMonitoring, activityStep);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// This flag is independent of the type: SetSuspendedObjectType leaves it alone, and only
        /// Clear resets it to false.
        /// </summary>
        public bool GetSuspendedDuringPhotoTaking()
        {
            return _suspendedObjectSettings.GetSuspendedDuringPhotoTaking();
        }

        public bool GetPhotoTakingThroughMonitoring()
        {
            return _suspendedObjectSettings.GetPhotoTakingThroughMonitoring();
        }

        /// <summary>
        /// The counter is maintained by SetSuspendedObjectType, which shows how it grows and
        /// resets, and Clear sets it to 0.
        /// </summary>
        public int GetNumberOfSameSuspendedObject()
        {
            return _suspendedObjectSettings.GetNumberOfSameSuspendedObject();
        }

        /// <summary>
        /// A null draft is still handed to the settings and records type None. Unlike the paired
        /// variants, this does not call Clear, so the photo flags survive.
        /// </summary>
        public void SetSuspendedOrder(EditableOrderDraft editableOrderDraft)
        {
            _suspendedObjectSettings.SetApplicationSettingsForSuspendedOrder(editableOrderDraft);
            SetSuspendedObjectType(editableOrderDraft == null ? SuspendedObjectType.None : SuspendedObjectType.Order);
        }

        public void SetSuspendedOrderViaActivityStep(EditableOrderDraft editableOrderDraft, ActivityStep activityStep)
        {
            // Both parts are required. If either is missing, Clear wipes everything, including the
            // photo flags and the counter.
            if (editableOrderDraft != null && activityStep != null)
            {
                _suspendedObjectSettings.SetApplicationSettingsForSuspendedActivityStep(activityStep);
                _suspendedObjectSettings.SetApplicationSettingsForSuspendedOrder(editableOrderDraft);
                // The type is written last, after the identifiers it refers to have been stored.
                SetSuspendedObjectType(SuspendedObjectType.OrderViaActivityStep);
            }
            else
            {
                Clear();
            }
        }

        /// <summary>
        /// Overload for when only the step's identifier string is at hand. Only null counts as
        /// missing here, whereas the monitoring overloads also reject blank identifiers.
        /// </summary>
        public void SetSuspendedOrderViaActivityStep(EditableOrderDraft editableOrderDraft, string activityStepUniqueIdentifier)
        {
            if (editableOrderDraft != null && activityStepUniqueIdentifier != null)
            {
                _suspendedObjectSettings.SetApplicationSettingsForSuspendedActivityStep(activityStepUniqueIdentifier);
                _suspendedObjectSettings.SetApplicationSettingsForSuspendedOrder(editableOrderDraft);
                SetSuspendedObjectType(SuspendedObjectType.OrderViaActivityStep);
            }
            else
            {
                Clear();
            }
        }

        public void SetSuspendedForm(EditableFormAnswer editableFormAnswer)
        {
            // Answers in preview mode are never suspended: they are treated like a null answer, so
            // null goes to the settings and the type becomes None.
            var answer = editableFormAnswer.PreviewMode == false ? editableFormAnswer : null;
            _suspendedObjectSettings.SetApplicationSettingsForSuspendedForm(answer);

            SetSuspendedObjectType(answer == null ? SuspendedObjectType.None : SuspendedObjectType.Form);
        }

        public void SetSuspendedServiceRequest(EditableFormAnswer editableFormAnswer)
        {
            var answer = editableFormAnswer.PreviewMode == false ? editableFormAnswer : null;
            _suspendedObjectSettings.SetApplicationSettingsForSuspendedServiceRequest(answer);

            SetSuspendedObjectType(answer == null ? SuspendedObjectType.None : SuspendedObjectType.ServiceRequest);
        }

        public void SetSuspendedFormViaActivityStep(EditableFormAnswer editableFormAnswer, ActivityStep activityStep)
        {
            // A preview answer, like a null step, falls into the Clear branch.
            var answer = editableFormAnswer.PreviewMode == false ? editableFormAnswer : null;

            if (answer != null && activityStep != null)
            {
                _suspendedObjectSettings.SetApplicationSettingsForSuspendedActivityStep(activityStep);
                _suspendedObjectSettings.SetApplicationSettingsForSuspendedForm(answer);
                SetSuspendedObjectType(SuspendedObjectType.FormViaActivityStep);
            }
            else
            {
                Clear();
            }
        }

        public void SetSuspendedFormViaTask(EditableFormAnswer editableFormAnswer, TaskLinkedToForm taskLinkedToForm)
        {
            var answer = editableFormAnswer.PreviewMode == false ? editableFormAnswer : null;

            if (answer != null && taskLinkedToForm != null)
            {
                _suspendedObjectSettings.SetApplicationSettingsForSuspendedTask(taskLinkedToForm);
                _suspendedObjectSettings.SetApplicationSettingsForSuspendedForm(answer);
                SetSuspendedObjectType(SuspendedObjectType.FormViaTask);
            }
            else
            {
                Clear();
            }
        }

        public void SetSuspendedFormViaTaskActivityStep(EditableFormAnswer editableFormAnswer, TaskLinkedToForm taskLinkedToForm, ActivityStep activityStep)
        {
            var answer = editableFormAnswer.PreviewMode == false ? editableFormAnswer : null;

            // Only the answer and the task link are checked; the activity step is stored as given.
            if (answer != null && taskLinkedToForm != null)
            {
                _suspendedObjectSettings.SetApplicationSettingsForSuspendedTask(taskLinkedToForm);
                _suspendedObjectSettings.SetApplicationSettingsForSuspendedForm(answer);
                _suspendedObjectSettings.SetApplicationSettingsForSuspendedActivityStep(activityStep);
                SetSuspendedObjectType(SuspendedObjectType.FormViaTaskActivityStep);
            }
            else
            {
                Clear();
            }
        }

        public void SetSuspendedMonitoring(EditableMonitoringAnswer editableMonitoringAnswer)
        {
            var answer = editableMonitoringAnswer.PreviewMode == false ? editableMonitoringAnswer : null;
            _suspendedObjectSettings.SetApplicationSettingsForSuspendedMonitoring(answer);
            SetSuspendedObjectType(answer == null ? SuspendedObjectType.None : SuspendedObjectType.Monitoring);
        }

        public void SetSuspendedMonitoringViaActivityStep(EditableMonitoringAnswer editableMonitoringAnswer, ActivityStep activityStep)
        {
            // A null step yields a null identifier, which the string overload turns into a Clear.
            SetSuspendedMonitoringViaActivityStep(editableMonitoringAnswer, activityStep?.UniqueIdentifier);
        }

        public void SetSuspendedMonitoringViaActivityStep(EditableMonitoringAnswer editableMonitoringAnswer, string activityStepIdentifier)
        {
            var answer = editableMonitoringAnswer.PreviewMode == false ? editableMonitoringAnswer : null;

            // A blank or whitespace identifier counts as missing, as does a preview answer; either
            // leads to Clear.
            if (answer != null && !string.IsNullOrWhiteSpace(activityStepIdentifier))
            {
                _suspendedObjectSettings.SetApplicationSettingsForSuspendedActivityStep(activityStepIdentifier);
                _suspendedObjectSettings.SetApplicationSettingsForSuspendedMonitoring(answer);
                SetSuspendedObjectType(SuspendedObjectType.MonitoringViaActivityStep);
            }
            else
            {
                Clear();
            }
        }

        public void SetSuspendedMonitoringViaTask(EditableMonitoringAnswer editableMonitoringAnswer, TaskLinkedToMonitoring taskLinkedToMonitoring)
        {
            // The null-conditional access gives a null task id for a null task link, so the int?
            // overload clears.
            SetSuspendedMonitoringViaTask(editableMonitoringAnswer, taskLinkedToMonitoring?.TaskBl.TaskInternalId);
        }

        public void SetSuspendedMonitoringViaTask(EditableMonitoringAnswer editableMonitoringAnswer, int? taskInternalId)
        {
            var answer = editableMonitoringAnswer.PreviewMode == false ? editableMonitoringAnswer : null;

            // For example, with a non-preview answer and task id 7, the task id and the answer are
            // stored and the type becomes MonitoringViaTask. With a null id, everything is
            // cleared.
            if (answer != null && taskInternalId.HasValue)
            {
                _suspendedObjectSettings.SetApplicationSettingsForSuspendedTask(taskInternalId);
                _suspendedObjectSettings.SetApplicationSettingsForSuspendedMonitoring(answer);
                SetSuspendedObjectType(SuspendedObjectType.MonitoringViaTask);
            }
            else
            {
                Clear();
            }
        }

        public void SetSuspendedMonitoringViaTaskActivityStep(EditableMonitoringAnswer editableMonitoringAnswer, TaskLinkedToMonitoring taskLinkedToMonitoring, ActivityStep activityStep)
        {
            SetSuspendedMonitoringViaTaskActivityStep(editableMonitoringAnswer, taskLinkedToMonitoring?.TaskBl.TaskInternalId, activityStep?.UniqueIdentifier);
        }

        /// <summary>
        /// All three parts must be present: a non-preview answer, a task id and a non-blank step
        /// identifier. Anything less ends in Clear.
        /// </summary>
        public void SetSuspendedMonitoringViaTaskActivityStep(EditableMonitoringAnswer editableMonitoringAnswer, int? taskInternalId, string activityStepInternalId)
        {
            var answer = editableMonitoringAnswer.PreviewMode == false ? editableMonitoringAnswer : null;

            if (answer != null && taskInternalId.HasValue && !string.IsNullOrWhiteSpace(activityStepInternalId))
            {
                _suspendedObjectSettings.SetApplicationSettingsForSuspendedTask(taskInternalId);
                _suspendedObjectSettings.SetApplicationSettingsForSuspendedMonitoring(answer);
                _suspendedObjectSettings.SetApplicationSettingsForSuspendedActivityStep(activityStepInternalId);
                SetSuspendedObjectType(SuspendedObjectType.MonitoringViaTaskActivityStep);
            }
            else
            {
                Clear();
            }
        }

        /// <summary>
        /// Records only the type; no expense data is stored here. The counter rules of
        /// SetSuspendedObjectType still apply.
        /// </summary>
        public void SetSuspendedNewExpense()
        {
            SetSuspendedObjectType(SuspendedObjectType.NewExpense);
        }
        /// <summary>
        /// Sets the flag without changing the type or the counter.
        /// </summary>
        public void SetSuspendedDuringPhotoTaking(bool wasSuspended)
        {
            _suspendedObjectSettings.SetApplicationSettingsForSuspendedDuringPhotoTaking(wasSuspended);
        }

        public void SetPhotoTakingThroughMonitoring(bool wasDoneThroughMonitoring)
        {
            _suspendedObjectSettings.SetApplicationSettingsForPhotoTakingThroughMonitoring(wasDoneThroughMonitoring);
        }

        /// <summary>
        /// Resets the type first, which also sets the counter to 0, then empties every identifier
        /// slot and flag. The casts choose the ActivityStep and domain Task overloads of setters
        /// that also accept a string, an int? or a task link.
        /// </summary>
        public void Clear()
        {
            SetSuspendedObjectType(SuspendedObjectType.None);

            _suspendedObjectSettings.SetApplicationSettingsForSuspendedActivityStep((ActivityStep)null);
            _suspendedObjectSettings.SetApplicationSettingsForSuspendedOrder(null);
            _suspendedObjectSettings.SetApplicationSettingsForSuspendedForm(null);
            _suspendedObjectSettings.SetApplicationSettingsForSuspendedServiceRequest(null);
            _suspendedObjectSettings.SetApplicationSettingsForSuspendedMonitoring(null);
            _suspendedObjectSettings.SetApplicationSettingsForSuspendedTask((Task)null);
            _suspendedObjectSettings.SetApplicationSettingsForPhotoTakingThroughMonitoring(false);
            _suspendedObjectSettings.SetApplicationSettingsForSuspendedDuringPhotoTaking(false);
            _suspendedObjectSettings.SetApplicationSettingsForNumberOfSameSuspendedObject(0);
        }


        /// <summary>
        /// Enum.TryParse is case-sensitive on names and also accepts numeric strings. For example,
        /// "Order" parses to Order, while "order" leaves None.
        /// </summary>
        private SuspendedObjectType GetSuspendedObjectType(string objectType)
        {
            var result = SuspendedObjectType.None;

            if (!string.IsNullOrEmpty(objectType) && Enum.TryParse(objectType, out SuspendedObjectType suspendedObjectType))
            {
                result = suspendedObjectType;
            }

            return result;
        }

        /// <summary>
        /// Callers must first check that CurrentCustomerActivity is non-null, because this helper
        /// dereferences it directly. The stored identification is resolved through the activity's
        /// steps presenter.
        /// </summary>
        private async Task<ActivityStep> GetSuspendedActivityStep()
        {
            var activityStepIdentification = _suspendedObjectSettings.GetActivityStepIdentification();
            var result = await
                (await ApplicationSessionContext.Instance.CurrentCustomerActivity.GetActivityStepsPresenterAsync())
                .GetActivityStepAsync(activityStepIdentification);

            return result;
        }

        /// <summary>
        /// Runs the existence check and the construction in one scheduled delegate, then awaits
        /// PrepareForEditAsync outside it, only when an answer was built. With formDefinitions
        /// null, the answer's own definition is wrapped. Otherwise the first definition with the
        /// same FormDefinitionInternalId is used, and no match gives null.
        /// </summary>
        private async Task<EditableFormAnswer> GetSuspendedFormAnswer(IEnumerable<FormDefinition> formDefinitions, string temporaryAnswerInternalId, ActivityStep activityStep = null)
        {
            EditableFormAnswer result = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                if (BusinessLayer.Forms.FormAnswer.CheckIfExists(temporaryAnswerInternalId))
                {
                    // The step's cost center is passed to the business-layer answer, or null when
                    // there is no step.
                    var formAnswerBl = new BusinessLayer.Forms.FormAnswer(temporaryAnswerInternalId, activityStep?.BlActivityStep.CostCenter);

                    var formDefinition = formDefinitions == null
                                       ? new FormDefinition(formAnswerBl.FormDefinition)
                                       : formDefinitions.FirstOrDefault(x => x.FormDefinitionBl.FormDefinitionInternalId.Equals(formAnswerBl.FormDefinition.FormDefinitionInternalId));

                    if (formDefinition != null)
                    {
                        result = new EditableFormAnswer(formAnswerBl, formDefinition);
                    }
                }
            });

            if (result != null)
            {
                await result.PrepareForEditAsync();
            }

            return result;
        }

        /// <summary>
        /// Returns null without a current customer activity or when the stored Guid has no answer.
        /// The definition is built for the current activity's customer. Unlike the form helper,
        /// this does not call PrepareForEditAsync.
        /// </summary>
        private async Task<EditableMonitoringAnswer> GetSuspendedMonitoringAnswer(ActivityStep activityStep = null)
        {
            EditableMonitoringAnswer result = null;

            if (ApplicationSessionContext.Instance.CurrentCustomerActivity != null)
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    var temporaryAnswerGuid = new Guid(_suspendedObjectSettings.GetSuspendedEditableMonitoringAnswerTemporaryInternalId());

                    if (BusinessLayer.Monitorings.EditableMonitoringAnswer.CheckIfExists(temporaryAnswerGuid))
                    {
                        var monitoringAnswerBl = new BusinessLayer.Monitorings.EditableMonitoringAnswer(temporaryAnswerGuid, activityStep?.BlActivityStep.CostCenter);
                        var monitoringDefinition = new MonitoringDefinition(monitoringAnswerBl.MonitoringDefinition, ApplicationSessionContext.Instance.CurrentCustomerActivity.CustomerActivityBl.Customer);
                        result = new EditableMonitoringAnswer(monitoringAnswerBl, monitoringDefinition);
                    }
                });
            }

            return result;
        }

        /// <summary>
        /// Keeps a counter of repeated suspensions next to the type. The previous type is read from
        /// the settings, not from the property, so the comparison still works for a newly
        /// constructed presenter.
        /// </summary>
        private void SetSuspendedObjectType(SuspendedObjectType suspendedObjectType)
        {
           SuspendedObjectType previousSuspendedObjectType = GetSuspendedObjectType(_suspendedObjectSettings.GetPreviousSuspendedObjectType());
            // Example: None then Order gives 1, and Order again gives 2. A switch to Form gives 0
            // because the type changed, a further Form gives 1 (0 + 1), and any None gives 0.
            if (previousSuspendedObjectType == SuspendedObjectType.None && suspendedObjectType != SuspendedObjectType.None)
            {
                _suspendedObjectSettings.SetApplicationSettingsForNumberOfSameSuspendedObject(1);
            }
            else if (suspendedObjectType == previousSuspendedObjectType && suspendedObjectType != SuspendedObjectType.None)
            {
                _suspendedObjectSettings.SetApplicationSettingsForNumberOfSameSuspendedObject(_suspendedObjectSettings.GetNumberOfSameSuspendedObject() + 1);
            }
            else
            {
                _suspendedObjectSettings.SetApplicationSettingsForNumberOfSameSuspendedObject(0);                
            }

            SuspendedObjectType = suspendedObjectType;

            // The current and previous types both receive the new value, so the next call compares
            // against this one.
            _suspendedObjectSettings.SetApplicationSettingsForSuspendedObjectType(suspendedObjectType);
            _suspendedObjectSettings.SetApplicationSettingsForPreviousSuspendedObjectType(suspendedObjectType);
        }
    }
}
