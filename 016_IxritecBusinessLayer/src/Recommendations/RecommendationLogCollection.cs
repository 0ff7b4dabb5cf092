/*
 * Lists the recommendation log entries for one user's appointments, newest first, and loads each
 * entry by its two-part key. The base collection selects the REC_ID and APP_ID pair from the
 * joined log, recommendation and appointment tables. CreatePrimaryKey turns each result row into a
 * RecommendationLogPrimaryKey, and Load builds a RecommendationLog from that key.
 */
using System.Collections.Generic;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Infrastructure.Database.PrimaryKeys;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.Recommendations
{
    public class RecommendationLogCollection : BusinessObjectCollection<RecommendationLogPrimaryKey, RecommendationLog>
    {
        private const string PrimaryKeyFieldName =
        @"
         RecommendationActivityLog.REC_ID as RecommendationInternalId, RecommendationActivityLog.APP_ID as ActivityInternalId";

        /// <summary>
        /// The Appointment join is what the user filter relies on, since that filter tests
        /// Appointment.USR_ID.
        /// </summary>
        internal const string DataSource =
        @"
                RecommendationActivityLog
           join Recommendation 
             on Recommendation.REC_ID = RecommendationActivityLog.REC_ID
           join Appointment 
              on  Appointment.APP_ID = RecommendationActivityLog.APP_ID";

        private const string OnlyUserStatement =
        @"
         and Appointment.USR_ID = @userId";

        public RecommendationLogCollection(User user) :
            base(
                PrimaryKeyFieldName,
                DataSource,
                OnlyUserStatement,
                new DbIntParameter("userId", user.UserInternalId))
        {
            SetItemsOrder(new SortingDescription("RecommendationActivityLog.RAL_DateTime", SortingDirection.Descending));
        }

        internal override RecommendationLogPrimaryKey CreatePrimaryKey(DbDataReaderData dataReaderData)
        {
            // The column aliases come from PrimaryKeyFieldName, and a null id becomes 0. Note that
            // the activity id is passed first, then the recommendation id.
            return new RecommendationLogPrimaryKey(
                dataReaderData.GetIntValue("ActivityInternalId").GetValueOrDefault(),
                dataReaderData.GetBigIntValue("RecommendationInternalId").GetValueOrDefault());
        }

        public IEnumerable<RecommendationLogPrimaryKey> LoadItems(RecommendationLogCollectionFilterBuilder filterBuilder)
        {
            // The cast selects the base class overload instead of calling this method again.
            return LoadItems((BusinessObjectCollectionFilterBuilder) filterBuilder);
        }

        protected override RecommendationLog Load(RecommendationLogPrimaryKey primaryKey)
        {
            return new RecommendationLog(primaryKey);
        }
    }
}
