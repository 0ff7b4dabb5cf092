/*
 * Saves and restores a set of string settings that describe one suspended object. The object can
 * be an order draft, a form answer, a service request, a monitoring answer, a task or an activity
 * step. Each setter writes one or more values under fixed keys, or removes those keys when it is
 * given null. Getters return the stored strings unchanged, except that the two flags and the
 * counter are converted back to bool and int. All reads and writes go through a single settings
 * store, which the constructor creates once; no call order is enforced.
 */
using Ixritec.ApplicationLayer.Activities;
using Ixritec.ApplicationLayer.Documents.Orders;
using Ixritec.ApplicationLayer.Forms;
using Ixritec.ApplicationLayer.Monitorings;
using Ixritec.ApplicationLayer.Tasks;
using Ixritec.BusinessLayer.Documents.Orders;
using System;
using System.Globalization;
using FinalOrder = Ixritec.BusinessLayer.Documents.Orders.FinalOrder;
using OrderDraft = Ixritec.BusinessLayer.Documents.Orders.OrderDraft;
using OrderTemplate = Ixritec.BusinessLayer.Documents.Orders.OrderTemplate;

namespace Ixritec.ApplicationLayer.Core.SuspendedObjects
{
    internal class SuspendedObjectSettings
    {
        /// <summary>
        /// Holds the name of the SuspendedObjectType enum value written by
        /// SetApplicationSettingsForSuspendedObjectType; GetSuspendedObjectType returns that name
        /// as a string, not as the enum.
        /// </summary>
        private const string SuspendedObjectType = "SuspendedObjectType";

        private const string SuspendedEditableOrderInternalId = "SuspendedEditableOrderInternalId";
        private const string SuspendedEditableOrderTemporaryInternalId = "SuspendedEditableOrderTemporaryInternalId";
        private const string SuspendedEditableOrderIsExternalyPriced = "SuspendedEditableOrderIsExternalyPriced";
        private const string SuspendedEditableOrderSourceOrderType = "SuspendedEditableOrderSourceOrderType";
        private const string SuspendedEditableOrderSourceOrderInternalId = "SuspendedEditableOrderSourceOrderInternalId";
        private const string SuspendedEditableOrderCustomerInternalId = "SuspendedEditableOrderCustomerInternalId";
        /// <summary>
        /// These three markers are the only non-empty values stored under the source-order-type
        /// key. They are internal so callers can compare them with the result of
        /// GetSuspendedEditableOrderSourceOrderType.
        /// </summary>
        internal const string SuspendedEditableOrderSourceOrderFinal = "SourceOrderFinal";
        internal const string SuspendedEditableOrderSourceOrderTemplate = "SourceOrderTemplate";
        internal const string SuspendedEditableOrderSourceOrderDraft = "SourceOrderDraft";

        private const string SuspendedActivityStepIdentification = "SuspendedActivityStepIdentification";
        private const string SuspendedTaskInternalId = "SuspendedTaskInternalId";
        private const string SuspendedEditableFormAnswerTemporaryInternalId = "SuspendedEditableFormAnswerTemporaryInternalId";
        private const string SuspendedEditableServiceRequestTemporaryInternalId = "SuspendedEditableServiceRequestTemporaryInternalId";
        private const string SuspendedEditableMonitoringAnswerTemporaryInternalId = "SuspendedEditableMonitoringAnswerTemporaryInternalId";

        private const string SuspendedDuringPhotoTaking = "SuspendedDuringPhotoTaking";

        private const string PhotoTakingThroughMonitoring = "PhotoTakingThroughMonitoring";

        private const string PreviousSuspendedObjectType = "PreviousSuspendedObjectType";
        private const string NumberOfSameSuspendedObject = "NumberOfSameSuspendedObject";

        /// <summary>
        /// The boolean setters write these lowercase strings, and the boolean getters accept only
        /// an exact, case-sensitive match with "true".
        /// </summary>
        private const string True = "true";
        private const string False = "false";

        /// <summary>
        /// Every key in this class is read from and written to this one store, which the
        /// constructor creates once from the factory.
        /// </summary>
        private readonly IApplicationSettings _applicationSettings;

        internal SuspendedObjectSettings(IApplicationSettingsFactory applicationSettingsFactory)
        {
            _applicationSettings = applicationSettingsFactory.Create();
        }

        internal string GetSuspendedObjectType()
        {
            return _applicationSettings.GetSettingAsString(SuspendedObjectType);
        }

        internal string GetActivityStepIdentification()
        {
            return _applicationSettings.GetSettingAsString(SuspendedActivityStepIdentification);
        }

        internal string GetSuspendedEditableOrderTemporaryInternalId()
        {
            return _applicationSettings.GetSettingAsString(SuspendedEditableOrderTemporaryInternalId);
        }

        internal string GetSuspendedEditableOrderInternalId()
        {
            return _applicationSettings.GetSettingAsString(SuspendedEditableOrderInternalId);
        }

        /// <summary>
        /// Returns the text of bool.ToString, which is "True" or "False" with a capital letter,
        /// unlike the lowercase True and False constants.
        /// </summary>
        internal string GetSuspendedEditableOrderIsExternalyPriced()
        {
            return _applicationSettings.GetSettingAsString(SuspendedEditableOrderIsExternalyPriced);
        }

        /// <summary>
        /// Returns one of the three marker constants or an empty string; see the ternary chain in
        /// SetApplicationSettingsForSuspendedOrder.
        /// </summary>
        internal string GetSuspendedEditableOrderSourceOrderType()
        {
            return _applicationSettings.GetSettingAsString(SuspendedEditableOrderSourceOrderType);
        }

        internal string GetSuspendedEditableOrderSourceOrderInternalId()
        {
            return _applicationSettings.GetSettingAsString(SuspendedEditableOrderSourceOrderInternalId);
        }

        internal string GetSuspendedEditableOrderCustomerInternalId()
        {
            return _applicationSettings.GetSettingAsString(SuspendedEditableOrderCustomerInternalId);
        }

        internal string GetSuspendedEditableFormAnswerTemporaryInternalId()
        {
            return _applicationSettings.GetSettingAsString(SuspendedEditableFormAnswerTemporaryInternalId);
        }

        internal string GetSuspendedEditableServiceRequestTemporaryInternalId()
        {
            return _applicationSettings.GetSettingAsString(SuspendedEditableServiceRequestTemporaryInternalId);
        }

        internal string GetSuspendedEditableMonitoringAnswerTemporaryInternalId()
        {
            return _applicationSettings.GetSettingAsString(SuspendedEditableMonitoringAnswerTemporaryInternalId);
        }

        internal string GetSuspendedTaskInternalId()
        {
            return _applicationSettings.GetSettingAsString(SuspendedTaskInternalId);
        }

        /// <summary>
        /// A null setting reads as false, and so does any text other than exactly "true"; for
        /// example "True" gives false.
        /// </summary>
        internal bool GetSuspendedDuringPhotoTaking()
        {
            var value = _applicationSettings.GetSettingAsString(SuspendedDuringPhotoTaking);
            if (value == null)
            {
                return false;
            }

            return value.Equals(True);
        }

        internal bool GetPhotoTakingThroughMonitoring()
        {
            var value = _applicationSettings.GetSettingAsString(PhotoTakingThroughMonitoring);
            if (value == null)
            {
                return false;
            }

            return value.Equals(True);
        }

        internal string GetPreviousSuspendedObjectType()
        {
            return _applicationSettings.GetSettingAsString(PreviousSuspendedObjectType);
        }

        /// <summary>
        /// Falls back to 0 whenever there is no usable number. For example, "3" gives 3, while
        /// null, "", "abc", or a value too large for an int (such as "99999999999") all give 0
        /// because TryParse fails.
        /// </summary>
        internal int GetNumberOfSameSuspendedObject()
        {
            var numberOfSameSuspendedObject = 0;
            var numberOfSameSuspendedObjectFromSettings = _applicationSettings.GetSettingAsString(NumberOfSameSuspendedObject);
            if (!string.IsNullOrEmpty(numberOfSameSuspendedObjectFromSettings) && int.TryParse(numberOfSameSuspendedObjectFromSettings, out var result))
            {
                numberOfSameSuspendedObject = result;
            }

            return numberOfSameSuspendedObject;
        }

        /// <summary>
        /// Stores the enum member name, for example the text that ToString produces for the value;
        /// an undefined numeric value would be stored as its digits.
        /// </summary>
        internal void SetApplicationSettingsForSuspendedObjectType(SuspendedObjectType suspendedObjectType)
        {
            _applicationSettings.SetSettingAsString(SuspendedObjectType, suspendedObjectType.ToString());
        }

        /// <summary>
        /// A null step passes a null id to the overload below, which removes the key.
        /// </summary>
        internal void SetApplicationSettingsForSuspendedActivityStep(ActivityStep activityStep)
        {
            SetApplicationSettingsForSuspendedActivityStep(activityStep?.UniqueIdentifier);
        }

        internal void SetApplicationSettingsForSuspendedActivityStep(string activityStepInternalId)
        {
            // Null, empty or whitespace-only ids remove the key instead of storing a blank value.
            if (!string.IsNullOrWhiteSpace(activityStepInternalId))
            {
                _applicationSettings.SetSettingAsString(SuspendedActivityStepIdentification, activityStepInternalId);
            }
            else
            {
                _applicationSettings.DiscardSetting(SuspendedActivityStepIdentification);
            }
        }

        internal void SetApplicationSettingsForSuspendedTask(Task task)
        {
            // A null task yields a null id through the null-conditional operator, which removes
            // the key.
            SetApplicationSettingsForSuspendedTask(task?.TaskBl.TaskInternalId);
        }

        internal void SetApplicationSettingsForSuspendedTask(int? taskInternalId)
        {
            if (taskInternalId.HasValue)
            {
                // Formats with the invariant culture so the stored digits and minus sign do not
                // depend on the device culture.
                _applicationSettings.SetSettingAsString(SuspendedTaskInternalId, taskInternalId.Value.ToString(CultureInfo.InvariantCulture));
            }
            else
            {
                _applicationSettings.DiscardSetting(SuspendedTaskInternalId);
            }
        }

        /// <summary>
        /// Writes all six order keys together, or removes all six when the draft is null, so the
        /// values are never left partly from an earlier draft.
        /// </summary>
        internal void SetApplicationSettingsForSuspendedOrder(EditableOrderDraft editableOrderDraft)
        {
            if (editableOrderDraft != null)
            {
                _applicationSettings.SetSettingAsString(SuspendedEditableOrderTemporaryInternalId, editableOrderDraft.BlOrderDraft.TemporaryOrderInternalId);
                // Stores an empty string when the draft has no OrderInternalId yet.
                _applicationSettings.SetSettingAsString(SuspendedEditableOrderInternalId, editableOrderDraft.BlOrderDraft.OrderInternalId != null ? editableOrderDraft.BlOrderDraft.OrderInternalId.ToString() : string.Empty);
                // bool.ToString stores "True" or "False" here, not the lowercase constants.
                _applicationSettings.SetSettingAsString(SuspendedEditableOrderIsExternalyPriced, editableOrderDraft.BlOrderDraft.IsExternalyPriced.ToString());
                // Checks are made in order: a template gives SourceOrderTemplate, then a final
                // order gives SourceOrderFinal, then a draft gives SourceOrderDraft only if its
                // OrderInternalId has a value. Anything else gives an empty string, including a
                // null source, a draft without an id or another order type.
                _applicationSettings.SetSettingAsString(SuspendedEditableOrderSourceOrderType, editableOrderDraft.SourceOrder is OrderTemplate ? SuspendedEditableOrderSourceOrderTemplate : editableOrderDraft.SourceOrder is FinalOrder ? SuspendedEditableOrderSourceOrderFinal : editableOrderDraft.SourceOrder is OrderDraft && editableOrderDraft.SourceOrder.OrderInternalId.HasValue ? SuspendedEditableOrderSourceOrderDraft : string.Empty);
                // Any non-null source stores its id text. A source whose nullable OrderInternalId
                // has no value stores an empty string, because Nullable ToString returns "" in
                // that case.
                _applicationSettings.SetSettingAsString(SuspendedEditableOrderSourceOrderInternalId, editableOrderDraft.SourceOrder != null ? editableOrderDraft.SourceOrder.OrderInternalId.ToString() : string.Empty);
                // Stores an empty string when the draft has no customer.
                _applicationSettings.SetSettingAsString(SuspendedEditableOrderCustomerInternalId, editableOrderDraft.Customer != null ? editableOrderDraft.Customer.CustomerInternalId.ToString() : string.Empty);
            }
            else
            {
                _applicationSettings.DiscardSetting(SuspendedEditableOrderTemporaryInternalId);
                _applicationSettings.DiscardSetting(SuspendedEditableOrderInternalId);
                _applicationSettings.DiscardSetting(SuspendedEditableOrderIsExternalyPriced);
                _applicationSettings.DiscardSetting(SuspendedEditableOrderSourceOrderType);
                _applicationSettings.DiscardSetting(SuspendedEditableOrderSourceOrderInternalId);
                _applicationSettings.DiscardSetting(SuspendedEditableOrderCustomerInternalId);
            }
        }

        /// <summary>
        /// Stores the answer's TemporaryAnswerInternalId; the service request setter below stores
        /// the same kind of id, but under a separate key.
        /// </summary>
        internal void SetApplicationSettingsForSuspendedForm(EditableFormAnswer editableFormAnswer)
        {
            if (editableFormAnswer != null)
            {
                _applicationSettings.SetSettingAsString(SuspendedEditableFormAnswerTemporaryInternalId, editableFormAnswer.BlFormAnswer.TemporaryAnswerInternalId);
            }
            else
            {
                _applicationSettings.DiscardSetting(SuspendedEditableFormAnswerTemporaryInternalId);
            }
        }

        /// <summary>
        /// Takes the same EditableFormAnswer type as the form setter, but keeps its id under its
        /// own key, so a suspended form and a suspended service request are tracked separately.
        /// </summary>
        internal void SetApplicationSettingsForSuspendedServiceRequest(EditableFormAnswer editableFormAnswer)
        {
            if (editableFormAnswer != null)
            {
                _applicationSettings.SetSettingAsString(SuspendedEditableServiceRequestTemporaryInternalId, editableFormAnswer.BlFormAnswer.TemporaryAnswerInternalId);
            }
            else
            {
                _applicationSettings.DiscardSetting(SuspendedEditableServiceRequestTemporaryInternalId);
            }
        }

        internal void SetApplicationSettingsForSuspendedMonitoring(EditableMonitoringAnswer editableMonitoringAnswer)
        {
            if (editableMonitoringAnswer != null)
            {
                // The temporary id is converted with ToString before it is stored, because the
                // store holds only strings.
                _applicationSettings.SetSettingAsString(SuspendedEditableMonitoringAnswerTemporaryInternalId, editableMonitoringAnswer.BlEditableMonitoringAnswer.TemporaryAnswerInternalId.ToString());
            }
            else
            {
                _applicationSettings.DiscardSetting(SuspendedEditableMonitoringAnswerTemporaryInternalId);
            }
        }

        /// <summary>
        /// Writes the lowercase "true" or "false" that GetSuspendedDuringPhotoTaking compares
        /// against.
        /// </summary>
        internal void SetApplicationSettingsForSuspendedDuringPhotoTaking(bool wasSuspended)
        {
            _applicationSettings.SetSettingAsString(SuspendedDuringPhotoTaking, wasSuspended ? True : False);
        }

        /// <summary>
        /// Writes the lowercase "true" or "false" that GetPhotoTakingThroughMonitoring compares
        /// against.
        /// </summary>
        internal void SetApplicationSettingsForPhotoTakingThroughMonitoring(bool wasDoneThroughMonitoring)
        {
            _applicationSettings.SetSettingAsString(PhotoTakingThroughMonitoring, wasDoneThroughMonitoring ? True : False);
        }

        /// <summary>
        /// Stored under its own key and not linked to the current type or the counter in this
        /// class; any comparison between them is left to callers.
        /// </summary>
        internal void SetApplicationSettingsForPreviousSuspendedObjectType(SuspendedObjectType objectType)
        {
            _applicationSettings.SetSettingAsString(PreviousSuspendedObjectType, objectType.ToString());
        }

        /// <summary>
        /// Written as plain integer text so GetNumberOfSameSuspendedObject can parse it back with
        /// int.TryParse; for example 2 is stored as "2".
        /// </summary>
        internal void SetApplicationSettingsForNumberOfSameSuspendedObject(int numberOfSameSuspendedObject)
        {
            _applicationSettings.SetSettingAsString(NumberOfSameSuspendedObject, numberOfSameSuspendedObject.ToString());
        }
    }
}
