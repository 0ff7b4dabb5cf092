using System;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Forms;
using Ixritec.ApplicationLayer.Recommendations;
using Ixritec.BusinessLayer.Forms;
using FormAnswer = Ixritec.ApplicationLayer.Forms.FormAnswer;
using FormDefinition = Ixritec.ApplicationLayer.Forms.FormDefinition;

namespace Ixritec.ApplicationLayer.Activities
{
    public class ActivityStepRelatedToRecommendation : ActivityStepListItem, IActivityStep
    {
        private readonly IApplicationSettings _activityStepTodoApplicationSettings;
        private readonly IApplicationSettings _activityStepCompletedApplicationSettings;
        /// <summary>
        /// The same key is used in both settings groups and is also exposed as UniqueIdentifier;
        /// for example, activity "A1", step "S2" and recommendation "R3" give "A1_S2_R3".
        /// </summary>
        private readonly string _settingsKey;
        private readonly Recommendation _recommendation;
        private readonly CustomerActivity _activity;
        /// <summary>
        /// Stays null while the recommendation returns no form definition, so each later load asks
        /// again until one is returned.
        /// </summary>
        private FormDefinition _feedbackForm;

        public event EventHandler StatusChanged;

        public ActivityStepRelatedToRecommendation(Recommendation recommendation,CustomerActivity activity,ActivityStepWithChildren activityStep)
        {
            _recommendation = recommendation;
            _activity = activity;
            _activityStepTodoApplicationSettings =
                ApplicationSessionContext.Instance.ApplicationSettingsFactory.CreateWithGroup(ActivityStep.ActivityStepMarkedAsTodoSettingsPrefix);
            _activityStepCompletedApplicationSettings =
                ApplicationSessionContext.Instance.ApplicationSettingsFactory.CreateWithGroup(ActivityStep.ActivityStepCompletedSettingsPrefix);
            _settingsKey = $"{activity.ActivityInternalId}_{activityStep.UniqueIdentifier}_{recommendation.RecommendationBl.RecommendationInternalId}";
            UniqueIdentifier = _settingsKey;
        }

        public Recommendation Recommendation => _recommendation;

        public override ActivityStepListItemType ListItemType => ActivityStepListItemType.Item;

        public ActivityStepType Type => ActivityStepType.RelatedToRecommendation;

        public bool IsSuggestion => false;

        public bool IsRecommendation => true;

        /// <summary>
        /// If both flags are stored, MarkedAsTodo is reported, even though a completed flag is also
        /// present.
        /// </summary>
        public ActivityStepStatus Status
        {
            get
            {
                ActivityStepStatus status = IsCompleted ? ActivityStepStatus.Completed : ActivityStepStatus.NotCompleted;

                if (IsMarkedAsTodo)
                {
                    return ActivityStepStatus.MarkedAsTodo;
                }
                return status;
            }
        }

        public bool CanMarkAsNotCompleted => IsMarkedAsTodo;

        public Task<bool> CanMarkAsTodoAsync()
        {
           return Task.FromResult(true);
        }

        /// <summary>
        /// Not cached: each get reads the settings store, and each set writes to it or discards the
        /// entry.
        /// </summary>
        private bool IsCompleted
        {
            get
            {
                return GetSavedCompletedFromSettings();
            }
            set
            {
                SaveCompletedToSettings(value);
            }
        }

        private bool IsMarkedAsTodo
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

        public Task<string> GetDescriptionAsync()
        {
            return Task.FromResult(_recommendation.Name);
        }

        public async Task<bool> MarkAsCompletedAsync()
        {
            var markAsCompleted = await CheckIfActivityStepCanBeMarkedAsCompletedAsync();
            if (markAsCompleted && Status != ActivityStepStatus.Completed)
            {
                // The log is written only when no feedback form is defined, because in the form
                // case the filled answer stands as the record.
                if (_feedbackForm == null)
                {
                    await _recommendation.SaveRecommendationActivityLogAsync(this._activity);
                }
                IsCompleted = true;
                IsMarkedAsTodo = false;
                RaiseStatusChangedEvent();
            }
            return markAsCompleted;
        }

        public async Task MarkAsNotCompletedAsync()
        {
            if (Status == ActivityStepStatus.MarkedAsTodo)
            {
                IsMarkedAsTodo = false;
                if (Status != ActivityStepStatus.MarkedAsTodo)
                {
                    RaiseStatusChangedEvent();
                }
            }
            else if (Status == ActivityStepStatus.Completed)
            {
                if (!await CheckIfActivityStepCanBeMarkedAsCompletedAsync())
                {
                    IsMarkedAsTodo = false;
                    IsCompleted = false;
                    if (Status != ActivityStepStatus.Completed)
                    {
                        RaiseStatusChangedEvent();
                    }
                }
            }
        }

        public Task MarkAsTodoAsync()
        {
            ActivityStepStatus currentStatus = Status;

            if (!IsCompleted)
            {
                IsMarkedAsTodo = true;
                if (currentStatus != Status)
                    RaiseStatusChangedEvent();
            }
            return Task.CompletedTask;
        }

        public string UniqueIdentifier { get; }

        /// <summary>
        /// Returns null when no feedback form is defined. Otherwise it returns the first answer
        /// matching this activity and recommendation, wrapped as read-only or editable according to
        /// its own flag, or a new editable answer filled from the form for this recommendation when
        /// no answer matches.
        /// </summary>
        public async Task<FormAnswer> GetRecommendationFeedbackFormAnswerAsync()
        {
            
            FormAnswer answer = null;
            await LoadFeedbackFormAsync();
            if (_feedbackForm != null)
            {
                // The lambda assigns the captured answer, and the scheduled work is awaited before
                // the method returns the value.
                await CustomTaskScheduler.Schedule(() => {
                    var formAnswers = _feedbackForm.FormDefinitionBl.Answers;
                    var builder = new FormAnswerCollectionFilterBuilder();
                    builder.FilterFormAnswersFilledOnActivity(_activity.CustomerActivityBl);
                    builder.FilterAnswerByRecommendation(Recommendation.RecommendationBl);
                    formAnswers.LoadItems(builder);
                    if (formAnswers.Count > 0)
                    {
                        var formAnswer = formAnswers.GetFormAnswerAtIndex(0);                        
                        if (formAnswer.IsReadOnly)
                        {
                            answer = new ReadOnlyFormAnswer(formAnswer, _feedbackForm);
                        }
                        else
                        {
                            answer = new EditableFormAnswer(formAnswer, _feedbackForm);
                        }
                    }
                    else
                    {
                        answer = new EditableFormAnswer(_feedbackForm.FormDefinitionBl.Fill(Recommendation.RecommendationBl), _feedbackForm);
                    }
                });
            }

            return answer;
        }

        /// <summary>
        /// Triggers the lazy load, so calling this first also primes the form used by the other
        /// methods.
        /// </summary>
        public async Task<bool> GetRecommendationFeedbackFormIsDefinedAsync()
        {
            await LoadFeedbackFormAsync();
            return _feedbackForm != null;
        }

        private async Task LoadFeedbackFormAsync()
        {
            if (_feedbackForm == null)
            {
                _feedbackForm = await _recommendation.GetFormDefinitionAsync(this._activity);
            }
        }

        /// <summary>
        /// Applies the same activity and recommendation filter as the feedback answer lookup. When
        /// no form is defined it returns true, so completion is always allowed in that case.
        /// </summary>
        private async Task<bool> CheckIfActivityStepCanBeMarkedAsCompletedAsync()
        {
            bool markAsCompleted = true;
            await LoadFeedbackFormAsync();
            if (_feedbackForm != null)
            {
                await CustomTaskScheduler.Schedule(() => {
                    var formAnswers = _feedbackForm.FormDefinitionBl.Answers;
                    var builder = new FormAnswerCollectionFilterBuilder();
                    builder.FilterFormAnswersFilledOnActivity(_activity.CustomerActivityBl);
                    builder.FilterAnswerByRecommendation(Recommendation.RecommendationBl);
                    formAnswers.LoadItems(builder);
                    markAsCompleted = formAnswers.Count > 0;
                });
            }

            return markAsCompleted;
        }

        private bool GetSavedMarkedAsTodoFromSettings()
        {
            // Any non-whitespace value counts as set, although the save methods only ever write
            // Boolean.TrueString.
            return string.IsNullOrWhiteSpace(_activityStepTodoApplicationSettings.GetSettingAsString(_settingsKey)) == false;
        }

        private void SaveMarkedAsTodoToSettings(bool isMarkedAsTodo)
        {
            if (isMarkedAsTodo)
            {
                _activityStepTodoApplicationSettings.SetSettingAsString(_settingsKey, Boolean.TrueString);
                return;
            }
            // Clearing discards the entry only when one exists, so clearing an unset flag touches
            // nothing.
            if (GetSavedMarkedAsTodoFromSettings())
            {
                _activityStepTodoApplicationSettings.DiscardSetting(_settingsKey);
            }
        }

        private bool GetSavedCompletedFromSettings()
        {
            return string.IsNullOrWhiteSpace(_activityStepCompletedApplicationSettings.GetSettingAsString(_settingsKey)) == false;
        }

        private void SaveCompletedToSettings(bool isCompleted)
        {
            if (isCompleted)
            {
                _activityStepCompletedApplicationSettings.SetSettingAsString(_settingsKey, Boolean.TrueString);
                return;
            }
            if (GetSavedCompletedFromSettings())
            {
                _activityStepCompletedApplicationSettings.DiscardSetting(_settingsKey);
            }
        }

        /// <summary>
        /// The handler is copied to a local before the null check and then invoked through
        /// PostInUiContext, with this step as sender and empty arguments.
        /// </summary>
        private void RaiseStatusChangedEvent()
        {
            var context = ApplicationSessionContext.Instance;
            EventHandler handler = this.StatusChanged;
            if (handler != null)
            {
                context.PostInUiContext(() => handler(this, EventArgs.Empty));
            }
        }
    }
}
