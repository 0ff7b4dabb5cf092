/*
 * Base for activity steps that point at another object, adding a to-do flag kept in application
 * settings, validity-date reminders and an enabled hook. The flag lives in a settings group fixed
 * by ActivityStepMarkedAsTodoSettingsPrefix, under a key combining the activity's internal id with
 * the step's UniqueIdentifier, rather than in the business layer. Subclasses supply
 * GetValidityDateAsync and may override GetIsEnabledAsync, which gates CanMarkAsTodoAsync and
 * therefore MarkAsTodoAsync.
 */
using System;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core;
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Configurations;

namespace Ixritec.ApplicationLayer.Activities
{
    public abstract class ActivityStepRelatedToObject : ActivityStep
    {
        private readonly IApplicationSettings _activityStepApplicationSettings;
        private readonly string _settingsKey;

        protected ActivityStepRelatedToObject(Ixritec.BusinessLayer.Activities.ActivityStepAssignment activityStepAssignment, Ixritec.BusinessLayer.Activities.ActivityStepWithCommand parentActivityStepWithCommand, CustomerActivity activity) : base(activityStepAssignment, parentActivityStepWithCommand)
        {
            // CustomerActivity is assigned first because the settings key below reads its
            // ActivityInternalId.
            CustomerActivity = activity;
            _activityStepApplicationSettings = ApplicationSessionContext.Instance.ApplicationSettingsFactory.CreateWithGroup(ActivityStepMarkedAsTodoSettingsPrefix);
            // For example activity id 42 and identifier "X7" give the key "42_X7"; steps differing
            // in either part get separate entries.
            _settingsKey = string.Format("{0}_{1}", CustomerActivity.ActivityInternalId, this.UniqueIdentifier);
        }

        #region Public properties

        protected CustomerActivity CustomerActivity { get; }

        /// <summary>
        /// Reads and writes go straight to the settings store on every access, with no in-memory
        /// copy.
        /// </summary>
        protected override bool IsMarkedAsTodo
        {
            get
            {
                return GetSavedMarkedAsTodoFromSettings();
            }

            set
            {
                SaveMarkedAsTodoToSettings(value);
            }
        }
        #endregion

        #region Public methods

        public override async Task<bool> CanMarkAsTodoAsync()
        {
            // The enabled check runs only for a not-completed, unlocked step, skipping the
            // subclass's asynchronous lookup otherwise.
            var result = this.Status == ActivityStepStatus.NotCompleted && this.IsLocked == false;

            if (result == true)
            {
                result = await GetIsEnabledAsync();
            }

            return result;
        }

        public override bool CanMarkAsNotCompleted
        {
            get
            {
                // Only a step currently flagged as to-do, outside any locked sequence, can be
                // moved back.
                return HasLockedSequence == false && IsMarkedAsTodo == true;
            }
        }

        /// <summary>
        /// Only he who has some validity date can show it
        /// </summary>
        public async Task<bool> GetIsValidityDateDisplayedAsync()
        {
            bool result = false;
            // get setting how long reminder is be displayed
            var validityReminderType = await ApplicationSessionContext.Instance.CurrentUser.Configuration.GetActivityStepValidityReminderAsync();
            var validityDate = await GetValidityDateAsync();

            // can be some reminder type and exist some date
            if (validityReminderType != ActivityStepValidityReminderType.Off && validityDate.HasValue)
            {
                // always show
                if (validityReminderType == ActivityStepValidityReminderType.ShowAlways)
                {
                    result = true;
                }
                else
                {
                    // get setting how long -> in number of days
                    int daysBackReminderType = (int)validityReminderType;
                    // Reminder values other than Off and ShowAlways are used as a day count: with
                    // a validity date on the 10th and a value of 3, the reminder period starts on
                    // the 7th, and because only dates are compared it shows from the start of that
                    // day.
                    DateTime reminderPeriodStart = validityDate.Value.Date.AddDays(-daysBackReminderType);
                    // if the current date has passed the beginning of the reminder period => show
                    result = reminderPeriodStart <= DateTime.Now.Date;
                }
            }

            return result;
        }

        public async Task<ActivityStepValidDateColorPalette> GetValidityDateColorAsync()
        {
            // get settings 
            var validityReminderType = await ApplicationSessionContext.Instance.CurrentUser.Configuration.GetActivityStepValidityReminderAsync();
            // Orange is the default for every reminder type except ShowAlways, which gets Gray;
            // the validity date itself is not consulted.
            ActivityStepValidDateColorPalette resultColorPallete = ActivityStepValidDateColorPalette.Orange;

            if (validityReminderType == ActivityStepValidityReminderType.ShowAlways)
            {
                resultColorPallete = ActivityStepValidDateColorPalette.Gray;
            }

            return resultColorPallete;
        }

        public override async Task MarkAsTodoAsync()
        {
            // Status is captured before saving so the event fires only when setting the flag
            // changes what Status reports.
            var oldStatus = Status;

            if (await CanMarkAsTodoAsync() == true)
            {
                // When updating we don't have to check validity of locked sequences because we're already want to show it
                SaveMarkedAsTodoToSettings(true);

                if (oldStatus != this.Status)
                {
                    RaiseStatusChangedEvent();
                }
            }
        }

        public virtual Task<bool> GetIsEnabledAsync()
        {
            return Task.FromResult(true);
        }

        public virtual Task<string> GetDisabledMessageAsync()
        {
            return Task.FromResult<string>(null);
        }

        #endregion

        #region Abstract methods

        /// <summary>
        /// DateTime in local format (not UTC)
        /// </summary>
        public abstract Task<System.DateTime?> GetValidityDateAsync();
        #endregion

        #region Private methods

        /// <summary>
        /// Any non-blank stored value counts as marked; the stored text itself is not parsed.
        /// </summary>
        private bool GetSavedMarkedAsTodoFromSettings()
        {
            // Load setting from application (e.g. local settings)
            return !string.IsNullOrWhiteSpace(_activityStepApplicationSettings.GetSettingAsString(_settingsKey));
        }

        private void SaveMarkedAsTodoToSettings(bool isMarkedAsTodo)
        {
            if (isMarkedAsTodo)
            {
                _activityStepApplicationSettings.SetSettingAsString(_settingsKey, true.ToString());
            }
            else
            {
                // Discarding happens only when a value exists, so clearing an unmarked step does
                // not touch the store.
                if (GetSavedMarkedAsTodoFromSettings())
                {
                    _activityStepApplicationSettings.DiscardSetting(_settingsKey);
                }
            }
        }

        #endregion
    }
}
