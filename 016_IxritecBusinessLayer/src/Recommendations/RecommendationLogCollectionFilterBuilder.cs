/*
 * Builds the optional SQL conditions that narrow a RecommendationLogCollection query: by activity,
 * by time range, by customers, by sales teams, or by full-text search on the recommendation. Each
 * method adds one Filter through AddFilter, and every condition starts with "and", so calling
 * several methods combines them. The activity and date filters pass their values as parameters.
 * The customer and sales team filters write the ids directly into an IN list in place of a macro.
 */
using System;
using System.Linq;
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.AdditionalObjects.Tables;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.SalesTeams;

namespace Ixritec.BusinessLayer.Recommendations
{
    public class RecommendationLogCollectionFilterBuilder : BusinessObjectCollectionFilterBuilder
    {
        private const string RecommendationLogCustomerMacro = "%CustomersMacro%";
        private const string RecommendationLogSalesTeamMacro = "%SalesTeamsMacro%";

        private const string OnlyActivityStatement =
        @"
         and RecommendationActivityLog.APP_ID = @appId";

        private const string OnlyCustomerStatement =
        @"
         and Recommendation.CUS_ID in (%CustomersMacro%)";

        private const string OnlySalesTeamStatement =
        @"
         and Recommendation.ST_ID in (%SalesTeamsMacro%)";

        /// <summary>
        /// Both sides are converted with datetime and 'localtime', so the comparison uses the same
        /// local-time form and includes both ends.
        /// </summary>
        private const string OnlyDateStatement =
        @"
         and (   (datetime(RecommendationActivityLog.RAL_DateTime,'localtime') >= datetime(@dateFrom,'localtime'))
              and(datetime(RecommendationActivityLog.RAL_DateTime,'localtime') <= datetime(@dateTill,'localtime')))";

        public void FilterRecommendationLogsFilledOnActivity(CustomerActivity activity)
        {
            AddFilter(new Filter(OnlyActivityStatement, new DbIntParameter("appId", activity.GetActivityInternalId())));
        }

        public void FilterRecommendationLogsWhereCreatedDateIsBetween(DateTime? dateFrom, DateTime? dateTill)
        {
            // A missing start means no lower bound. A missing or maximal end is replaced by
            // DateTime.MaxValue minus two days. For example, (null, null) becomes MinValue to
            // MaxValue minus two days, which matches every log.
            if (!dateFrom.HasValue)
            {
                dateFrom = DateTime.MinValue;
            }

            if (!dateTill.HasValue || dateTill.Value.Equals(DateTime.MaxValue))
            {
                dateTill = DateTime.MaxValue.AddDays(-2);
            }

            AddFilter(
                new Filter(
                    OnlyDateStatement,
                    new DbDateTimeParameter("@dateFrom", dateFrom),
                    new DbDateTimeParameter("@dateTill", dateTill)));
        }

        public void FilterRecommendationLogsForCustomers(params Customer[] customers)
        {
            // With customers 5 and 9 the condition becomes Recommendation.CUS_ID in (5,9). With no
            // customers the list inside the parentheses is empty.
            AddFilter(new Filter(
                OnlyCustomerStatement.Replace(RecommendationLogCustomerMacro,
                    string.Join(",", customers.Select(x => x.CustomerInternalId))),
                new DbParameter[] { }));
        }

        public void FilterRecommendationLogsForSalesTeams(params SalesTeam[] salesTeams)
        {
            AddFilter(new Filter(
                OnlySalesTeamStatement.Replace(RecommendationLogSalesTeamMacro,
                    string.Join(",", salesTeams.Select(x => x.SalesTeamInternalId))),
                new DbParameter[] { }));
        }

        public void FilterRecommendationLogsUsingFulltext(string searchText)
        {
            var fullTextSearchRecommendation = new FullTextSearchRecommendation();
            AddFilter(fullTextSearchRecommendation.GetFilter(searchText, "Recommendation.REC_ID"));
        }

        public RecommendationLogCollectionFilterBuilder()
        {
        }
    }
}
