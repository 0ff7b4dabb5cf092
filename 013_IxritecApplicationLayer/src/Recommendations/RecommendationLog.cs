/*
 * Wraps a business-layer recommendation log entry, passing its date and outcome flags straight
 * through and reading related objects inside delegates run by CustomTaskScheduler.Schedule. The
 * recommendation, user and feedback answer are rebuilt as new application-layer wrappers on each
 * call. Finding the feedback answer chains three steps. First it wraps the logged recommendation,
 * then it asks that recommendation for its feedback form for the log's activity, and finally it
 * loads that form's answers for the same activity and recommendation.
 */
using System;
using Ixritec.ApplicationLayer.Activities;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Forms;
using Ixritec.ApplicationLayer.Users;
using Ixritec.BusinessLayer.Forms;
using System.Threading.Tasks;
using CustomerActivity = Ixritec.ApplicationLayer.Activities.CustomerActivity;

namespace Ixritec.ApplicationLayer.Recommendations
{
    public class RecommendationLog
    {
        private readonly BusinessLayer.Recommendations.RecommendationLog _recommendationLog;

        internal RecommendationLog(BusinessLayer.Recommendations.RecommendationLog recommendation)
        {
            _recommendationLog = recommendation;
        }

        public async Task<bool> GetIsHighPriorityAsync()
        {
            // An active deployment id on the log decides the result at once; only otherwise is the
            // recommendation's own flag read through the scheduler.
            var result = _recommendationLog.ActiveDeploymentInternalId != null;

            if (!result)
                result = await GetIsRecommendationHighPriorityAsync();

            return result;
        }

        public async Task<Recommendation> GetRecommendationAsync()
        {
            Recommendation recommendation = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                // Built without an activity step, so calling MarkAsInUseAsync on this wrapper
                // passes a null step.
                recommendation = new Recommendation(_recommendationLog.Recommendation);
            });
            return recommendation;
        }

        internal BusinessLayer.Recommendations.RecommendationLog BlRecommendationLog => _recommendationLog;

        public DateTime CreatedDateTime => _recommendationLog.CreatedDateTime;

        public bool IsAddressed => _recommendationLog.IsAddressed;

        public bool IsSuccessful => _recommendationLog.IsSuccessful;

        public async Task<User> GetUserAsync()
        {
            User user = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                // The log's activity is dereferenced without a check; only a missing user yields
                // null.
                if (_recommendationLog.Activity.User != null)
                    user = new User(_recommendationLog.Activity.User);
            });
            return user;
        }

        public async Task<ReadOnlyFormAnswer> GetRecommendationFeedbackFormAnswerAsync()
        {
            ReadOnlyFormAnswer readOnlyFormAnswer = null;

            var recommendation = await GetRecommendationAsync();
            // The log's own activity is wrapped so that the form lookup sees the activity the log
            // was written for.
            var feedbackForm = await recommendation.GetFormDefinitionAsync(new CustomerActivity(_recommendationLog.Activity));

            if (feedbackForm != null)
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    var formAnswers = feedbackForm.FormDefinitionBl.Answers;
                    var filterAnswers = new FormAnswerCollectionFilterBuilder();
                    filterAnswers.FilterFormAnswersFilledOnActivity(this._recommendationLog.Activity);
                    filterAnswers.FilterAnswerByRecommendation(recommendation.RecommendationBl);
                    // The form definition's answer collection is loaded in place, limited to
                    // answers filled on this activity for this recommendation; the first answer is
                    // returned, and if there are none the result stays null.
                    formAnswers.LoadItems(filterAnswers);

                    if (formAnswers.Count > 0)
                    {
                        var blFormAnswer = formAnswers.GetFormAnswerAtIndex(0);
                        readOnlyFormAnswer = new ReadOnlyFormAnswer(blFormAnswer, feedbackForm);
                    }

                });
            }

            return readOnlyFormAnswer;
        }

        private async Task<bool> GetIsRecommendationHighPriorityAsync()
        {
            var result = false;
            await CustomTaskScheduler.Schedule(() =>
            {
                result = _recommendationLog.Recommendation.IsHighPriority;
            });
            return result;
        }

    }

}
