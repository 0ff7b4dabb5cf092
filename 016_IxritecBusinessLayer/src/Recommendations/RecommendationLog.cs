/*
 * Represents the log entry of one recommendation for one activity, keyed by the pair of
 * recommendation and activity ids. The constructor reads the flags, timestamp and deployment id
 * from the first matching log row, then stores the key ids. The related activity and
 * recommendation are loaded only on first access, and the recommendation is built from that
 * activity's customer and user.
 */
using System;
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Infrastructure.Database.PrimaryKeys;

namespace Ixritec.BusinessLayer.Recommendations
{
    public class RecommendationLog
    {
        private const string RecommendationLogStatement =
        @"
         select RecommendationActivityLog.RAL_Addressed as IsAddressed,
                RecommendationActivityLog.RAL_Successful as IsSuccessful,
                RecommendationActivityLog.RAL_DateTime as CreatedDateTime,
                RecommendationActivityLog.AD_ID as ActiveDeploymentInternalId
           from RecommendationActivityLog
           join Recommendation 
             on Recommendation.REC_ID = RecommendationActivityLog.REC_ID
         where RecommendationActivityLog.REC_ID = @recommendationId
           and RecommendationActivityLog.APP_ID = @activityId";

        private Lazy<CustomerActivity> _activity;
        private Lazy<Recommendation> _recommendation;

        internal RecommendationLog(RecommendationLogPrimaryKey primaryKey)
        {
            // Because of the join with Recommendation, a log row whose recommendation row is
            // absent is reported as not found.
            using (var dataReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(
                    RecommendationLogStatement,
                    true,
                    new DbBigIntParameter("recommendationId", primaryKey.RecommendationInternalId),
                    new DbIntParameter("activityId", primaryKey.ActivityInternalId)))
            {
                if (dataReaderRow == null)
                {
                    throw new RecordNotFoundException();
                }
                FillFieldsFromDataReader(dataReaderRow);
            }

            // The ids are set after the fill, which works because the lazy factories read them
            // only when first used, by which time they hold the key values.
            RecommendationInternalId = primaryKey.RecommendationInternalId;
            ActivityInternalId = primaryKey.ActivityInternalId;
        }

        internal long RecommendationInternalId { get; private set; }
        internal int ActivityInternalId { get; private set; }

        public DateTime CreatedDateTime { get; private set; }
        public Recommendation Recommendation => _recommendation.Value;
        public CustomerActivity Activity => _activity.Value;
        public bool IsSuccessful { get; private set; }
        public bool IsAddressed { get; private set; }
        /// <summary>
        /// Kept nullable, unlike the other columns, so a log without a deployment stays distinct
        /// from id 0.
        /// </summary>
        public int? ActiveDeploymentInternalId { get; private set; }

        private void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow)
        {
            _activity = new Lazy<CustomerActivity>(() => new CustomerActivity(ActivityInternalId));
            // Reading Recommendation therefore also loads Activity, since the recommendation needs
            // that activity's customer and user.
            _recommendation = new Lazy<Recommendation>(() => new Recommendation(RecommendationInternalId, Activity.Customer, Activity.User));

            // Null flags read as false, and a null time reads as DateTime.MinValue.
            CreatedDateTime = dataReaderRow.GetDateTimeValue("CreatedDateTime").GetValueOrDefault();
            IsAddressed = dataReaderRow.GetBoolValue("IsAddressed").GetValueOrDefault();
            IsSuccessful = dataReaderRow.GetBoolValue("IsSuccessful").GetValueOrDefault();
            ActiveDeploymentInternalId = dataReaderRow.GetIntValue("ActiveDeploymentInternalId");
        }
    }
}
