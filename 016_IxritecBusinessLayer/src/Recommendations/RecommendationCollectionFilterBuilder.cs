/*
 * Collects optional SQL conditions that narrow RecommendationCollection. Each method adds one
 * fragment starting with and, along with its parameter where needed, through AddFilter. The
 * fragments refer to columns of the collection's Recommendation table, so they fit only that data
 * source. Calling several methods combines their fragments with and.
 */
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Recommendations
{
    public class RecommendationCollectionFilterBuilder : BusinessObjectCollectionFilterBuilder
    {
        /// <summary>
        /// Keeps recommendations whose category and type pair is assigned to the given activity
        /// step.
        /// </summary>
        private const string OnlyRecommendationsRelatedToActivityStepStatement = @"
         and exists(    select 1
                          from AppointmentStepRecommendationAssignment
                         where AppointmentStepRecommendationAssignment.RECC_ID = Recommendation.RECC_ID
                           and AppointmentStepRecommendationAssignment.RECT_ID = Recommendation.RECT_ID
                           and AppointmentStepRecommendationAssignment.AS_ID = @activityStepId)";

        private const string OnlyNotCompletedStatement = @"
         and Recommendation.REC_Status = 1";

        /// <summary>
        /// Status 1 rows always pass. Status 2 rows pass only when the activity log links them to
        /// the given activity, so items that reached status 2 during that activity stay listed for
        /// it.
        /// </summary>
        private const string OnlyNotCompletedOnActivityStatement = @"
         and (    Recommendation.REC_Status = 1 
              or (    Recommendation.REC_Status = 2 
                  and exists (select 1 
                              from RecommendationActivityLog 
                              where RecommendationActivityLog.Rec_Id = Recommendation.Rec_Id
                                and RecommendationActivityLog.App_Id = @activityId)
                  )
             )";

        /// <summary>
        /// The range runs from the start of today to the current local time three days ahead. At
        /// 15:00 on Monday it covers Monday 00:00 to Thursday 15:00. It reads the database clock,
        /// not CurrentDateTime.
        /// </summary>
        private const string OnlyRecommendationsRelevantToActivitiesPlannedToNextThreeDaysStatement = @"
         and exists ( select 1
                        from Appointment
                        join Customer
                          on Customer.CUS_ID = Appointment.CUS_ID
                       where Appointment.APP_Start between date('now', 'localtime') and datetime('now', 'localtime', '+3 day')
                         and Customer.CUS_ID = Recommendation.CUS_ID)";

        /// <summary>
        /// Only null is excluded; an empty string still passes.
        /// </summary>
        private const string OnlyRecommendationWithDocumentUrlStatement = @"
         and Recommendation.REC_DocumentUrl is not null";

        public void FilterRecommendationsRelatedToActivityStep(ActivityStepWithCommand activityStep)
        {
            AddFilter(new Filter(OnlyRecommendationsRelatedToActivityStepStatement, new DbIntParameter("activityStepId", activityStep.ActivityStepInternalId)));
        }

        public void FilterOnlyNotCompletedRecommendations()
        {
            AddFilter(new Filter(OnlyNotCompletedStatement));
        }

        public void FilterOnlyNotCompletedRecommendationsOnActivity(CustomerActivity activity)
        {
            AddFilter(new Filter(OnlyNotCompletedOnActivityStatement, new DbIntParameter("activityId", activity.ActivityInternalId)));
        }

        public void FilterOnlyRecommendationsRelevantToActivitiesPlannedToNextThreeDays()
        {
            AddFilter(new Filter(OnlyRecommendationsRelevantToActivitiesPlannedToNextThreeDaysStatement));
        }

        public void FilterOnlyRecommendationWithDocumentUrl()
        {
            AddFilter(new Filter(OnlyRecommendationWithDocumentUrlStatement));
        }
    }
}
