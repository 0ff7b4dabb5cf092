/*
 * Stores the outcome of a recommendation for one appointment, judged from the answers to a
 * RecommendationFeedback form. SaveRecommendationActivityLog decides whether the recommendation
 * was addressed and whether it was successful. It writes the addressed state into the
 * recommendation's status, then updates the log row for that recommendation and appointment if one
 * exists, or inserts it if not. DeleteRecommendationActivityLog removes that log row and sets the
 * status back to not addressed. Every query runs through DatabaseContext.Current.Database and is
 * keyed by the recommendation id and the activity id, which fills the APP_ID columns.
 */
using System;
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Recommendations.Repository
{
    internal class RecommendationRepository
    {
        /// <summary>
        /// The status value is supplied by the caller, so this same statement is also used to set
        /// NotAddressed.
        /// </summary>
        private const string UpdateRecommendationStatusToAddressedStatement =
            @"
         update Recommendation set
                REC_Status = @status
          where REC_ID = @recommendationId";

        /// <summary>
        /// Finds an answer to a stop question: a form row with a stop answer set, whose answer in
        /// this appointment's feedback for the recommendation equals that stop answer. Any such
        /// match counts as addressed, whatever the recommendation type.
        /// </summary>
        private const string CheckIfRecommendationStatusIsAddressedStatement =
            @"
         select 1
           from FormAnswer
           join Form on Form.FRM_ID = FormAnswer.FRM_ID
           join FormRows as StopQuestion
             on StopQuestion.FRM_ID = FormAnswer.FRM_ID
            and StopQuestion.FR_StopAnswer is not null
           join FormAnswerRows as StopAnswer
             on StopAnswer.FA_ID = FormAnswer.FA_ID
            and StopAnswer.FQ_ID = StopQuestion.FQ_ID
          where Form.FRM_AvailableAt = 'RecommendationFeedback'
            and FormAnswer.REC_ID = @recommendationId
            and FormAnswer.APP_ID = @appointmentId
            and StopAnswer.FAR_Ans = StopQuestion.FR_StopAnswer";

        /// <summary>
        /// Finds a feedback answer to a question that the recommendation's type maps to the
        /// requested action. A null condition means any answer to that question counts; otherwise
        /// the answer must equal the condition text.
        /// </summary>
        private const string SelectRecommendationStatusStatement =
            @"
         select 1
           from FormAnswer
           join Form 
             on Form.FRM_ID = FormAnswer.FRM_ID
           join RecommendationTypeFormAssignment
             on RecommendationTypeFormAssignment.RECT_ID = @recommendationTypeId
            and RecommendationTypeFormAssignment.FRM_ID = Form.FRM_ID
           join RecommendationTypeFormRowAction
             on RecommendationTypeFormRowAction.FRM_ID = Form.FRM_ID
            and RecommendationTypeFormRowAction.RTFRA_Action = @addressedType 
           join FormAnswerRows as FormAnswerRows
             on FormAnswerRows.FA_ID = FormAnswer.FA_ID
            and FormAnswerRows.FQ_ID = RecommendationTypeFormRowAction.FQ_ID
         where Form.FRM_AvailableAt = 'RecommendationFeedback'
            and FormAnswer.REC_ID = @recommendationId
            and FormAnswer.APP_ID = @appointmentId      
            and (     RecommendationTypeFormRowAction.RTFRA_Condition is null
                   or FormAnswerRows.FAR_Ans = RecommendationTypeFormRowAction.RTFRA_Condition 
                )";

        /// <summary>
        /// Used only to choose between update and insert; the value it selects is ignored.
        /// </summary>
        private const string CheckIfExistRecommendationActivityLogStatement =
            @"
         select 1
           from RecommendationActivityLog
         where REC_ID = @recommendationId
           and APP_ID = @appointmentId";

        private const string UpdateRecommendationActivityLogStatement = 
            @"
         update RecommendationActivityLog set
                RAL_Addressed = @isAddressed,
                RAL_Successful = @isSuccessful,  
                RAL_DateTime = @currentDateTime,
                AD_ID = @activeDeploymentId
          where REC_ID = @recommendationId
           and APP_ID = @appointmentId";

        /// <summary>
        /// AD_ID takes the recommendation's ActiveDeploymentInternalId at the time of the save.
        /// </summary>
        private const string InsertRecommendationActivityLogStatement =
            @"
         insert into RecommendationActivityLog(
                  REC_ID,
                  APP_ID,
                  RAL_Addressed,
                  RAL_Successful,
                  RAL_DateTime,
                  AD_ID)
                  values (
                  @recommendationId,
                  @appointmentId,
                  @isAddressed,
                  @isSuccessful,
                  @currentDateTime,
                  @activeDeploymentId)";

        private const string DeleteRecommendationActivityLogStatement =
            @"
         delete from RecommendationActivityLog
         where REC_ID = @recommendationId
           and APP_ID = @appointmentId";

        internal void SaveRecommendationActivityLog(Recommendation recommendation, Activity activity)
        {
            // The recommendation counts as addressed if either rule matches. For example, a stop
            // answer given with no Addressed action configured still yields true. Successful needs
            // its own Successful action match and does not depend on addressed, so it can be true
            // while addressed is false.
            var isRecommendationAddressed =
                    GetRecommendationStatus(recommendation, activity, RecommendationFormRowAction.Addressed) ||
                    CheckIfRecommendationStatusIsAddressed(recommendation, activity);

            var isRecommendationSuccessful =
                        GetRecommendationStatus(recommendation, activity, RecommendationFormRowAction.Successful);

            // The status is rewritten on every save, so a later save with no matching answers
            // turns an Addressed recommendation back to NotAddressed.
            DatabaseContext.Current.Database.ExecuteNonQuery(
                UpdateRecommendationStatusToAddressedStatement,
                true,
                new DbBigIntParameter("@recommendationId", recommendation.RecommendationInternalId),
                new DbBigIntParameter("@status", (long)(isRecommendationAddressed
                    ? RecommendationStatus.Addressed
                    : RecommendationStatus.NotAddressed)));

            // Checking for an existing row before choosing update or insert keeps one log row per
            // recommendation and appointment pair. Both paths write the same values, stamped with
            // the time from CurrentDateTime.
            if (CheckIfExistRecommendationActivityLog(recommendation, activity))
            {
                DatabaseContext.Current.Database.ExecuteNonQuery(
                    UpdateRecommendationActivityLogStatement,
                    true,
                    new DbBigIntParameter("recommendationId", recommendation.RecommendationInternalId),
                    new DbIntParameter("appointmentId", activity.ActivityInternalId),
                    new DbBoolParamter("isAddressed", isRecommendationAddressed),
                    new DbBoolParamter("isSuccessful", isRecommendationSuccessful),
                    new DbDateTimeParameter("currentDateTime", CurrentDateTime.Instance.Get()),
                    new DbIntParameter("activeDeploymentId", recommendation.ActiveDeploymentInternalId));
            }
            else
            {
                DatabaseContext.Current.Database.ExecuteNonQuery(
                    InsertRecommendationActivityLogStatement,
                    true,
                    new DbBigIntParameter("recommendationId", recommendation.RecommendationInternalId),
                    new DbIntParameter("appointmentId", activity.ActivityInternalId),
                    new DbBoolParamter("isAddressed", isRecommendationAddressed),
                    new DbBoolParamter("isSuccessful", isRecommendationSuccessful),
                    new DbDateTimeParameter("currentDateTime", CurrentDateTime.Instance.Get()),
                    new DbIntParameter("activeDeploymentId", recommendation.ActiveDeploymentInternalId));
            }
        }

        internal void DeleteRecommendationActivityLog(Recommendation recommendation, Activity activity)
        {
            // The status is reset to NotAddressed after the delete, whatever other appointments
            // have logged for this recommendation.
            DatabaseContext.Current.Database.ExecuteNonQuery(
                DeleteRecommendationActivityLogStatement,
                true,
                new DbBigIntParameter("@recommendationId", recommendation.RecommendationInternalId),
                new DbIntParameter("@appointmentId", activity.ActivityInternalId));

            DatabaseContext.Current.Database.ExecuteNonQuery(
                UpdateRecommendationStatusToAddressedStatement,
                true,
                new DbBigIntParameter("@recommendationId", recommendation.RecommendationInternalId),
                new DbBigIntParameter("@status", (long)RecommendationStatus.NotAddressed));
        }

        /// <summary>
        /// True when at least one log row exists for the pair; only the first row is read.
        /// </summary>
        private bool CheckIfExistRecommendationActivityLog(Recommendation recommendation, Activity activity)
        {
            using (var dataReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(
                    CheckIfExistRecommendationActivityLogStatement,
                    true,
                    new DbBigIntParameter("@recommendationId", recommendation.RecommendationInternalId),
                    new DbIntParameter("@appointmentId", activity.ActivityInternalId)))
            {
                return dataReaderRow != null;
            }
        }

        /// <summary>
        /// Called for both Addressed and Successful on each save. Because of the short-circuit or,
        /// the stop-answer check runs only when the Addressed lookup finds nothing.
        /// </summary>
        private bool GetRecommendationStatus(Recommendation recommendation, Activity activity, RecommendationFormRowAction action)
        {
            var db = DatabaseContext.Current.Database;
            // The converter turns the action into the text stored in RTFRA_Action, which is then
            // compared as a string parameter.
            var recommendationFormRowActionToDbValueConverter = new RecommendationFormRowActionToDbValueConverter();

            using (var dataReaderRow = db.ExecuteQueryTopOne(
                    SelectRecommendationStatusStatement,
                    true,
                    new DbBigIntParameter("@recommendationId", recommendation.RecommendationInternalId),
                    new DbIntParameter("@recommendationTypeId", recommendation.RecommendationTypeInternalId),
                    new DbIntParameter("@appointmentId", activity.ActivityInternalId),
                    new DbStringParameter("@addressedType", recommendationFormRowActionToDbValueConverter.Convert(action), true)))
            {
                // Any matching row is enough; the query selects a constant, so only the presence
                // of a row matters.
                return dataReaderRow != null;
            }
        }

        /// <summary>
        /// Unlike GetRecommendationStatus, this check does not depend on the recommendation type.
        /// </summary>
        private bool CheckIfRecommendationStatusIsAddressed(Recommendation recommendation, Activity activity)
        {
            using (var dataReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(
                    CheckIfRecommendationStatusIsAddressedStatement,
                    true,
                    new DbBigIntParameter("@recommendationId", recommendation.RecommendationInternalId),
                    new DbIntParameter("@appointmentId", activity.ActivityInternalId)))
            {
                return dataReaderRow != null;
            }
        }
    }
}
