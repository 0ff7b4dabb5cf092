/*
 * Builds SQL condition fragments that narrow a query over monitoring answers, which the fragments
 * refer to by the alias MonitoringAns. Each public method adds one Filter through the inherited
 * AddFilter, so a caller combines restrictions by calling several methods on the same builder.
 * Every fragment starts with "and", so each is joined onto a condition that is already there. When
 * a list of customers, sales teams or question types comes out empty, the method adds the
 * always-false "1 = 2" instead of dropping the restriction, so the query returns no rows.
 */
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.AdditionalObjects.Tables;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.SalesTeams;
using Ixritec.BusinessLayer.Users;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixritec.BusinessLayer.Monitorings
{
    public class HistoricalMonitoringAnswerCollectionFilterBuilder :
        BusinessObjectCollectionFilterBuilder
    {
        #region Filter - Only Permited records

        private const string OnlyUserStatement = @"
         and MonitoringAns.USR_ID = @usrId";

        /// <summary>
        /// Keeps only answers whose USR_ID equals the given user's internal id, passed as a bound
        /// integer parameter.
        /// </summary>
        public void FilterMonitoringAnswersFilledBy(User user)
        {
            AddFilter(new Filter(OnlyUserStatement, new DbIntParameter("usrId", user.UserInternalId)));
        }

        #endregion Filter - Only Permited records

        #region Filter - Only From Activity

        private const string OnlyActivityStatement = @"
         and MonitoringAns.APP_ID = @appId";

        /// <summary>
        /// Keeps only answers whose APP_ID matches the internal id of the given activity.
        /// </summary>
        public void FilterMonitoringAnswersFilledOn(CustomerActivity activity)
        {
            AddFilter(new Filter(OnlyActivityStatement, new DbIntParameter("appId", activity.GetActivityInternalId())));
        }

        #endregion Filter - Only From Activity

        #region Filter - Date range

        /// <summary>
        /// Both sides go through SQLite's datetime(...,'localtime'), so stored and requested times
        /// are compared on the same local basis, and both bounds are inclusive.
        /// </summary>
        private const string OnlyDateStatement = @"
         and (   (datetime(MonitoringAns.MTA_DateTime,'localtime') >= datetime(@dateFrom,'localtime'))
              and(datetime(MonitoringAns.MTA_DateTime,'localtime') <= datetime(@dateTill,'localtime')))";

        public void FilterMonitoringAnswersWhereAnsweredDateIsBetween(DateTime? dateFrom, DateTime? dateTill)
        {
            // A missing lower bound becomes DateTime.MinValue, so the range is open below.
            if (dateFrom == null)
            {
                dateFrom = DateTime.MinValue;
            }

            // A missing upper bound, or one equal to DateTime.MaxValue, is replaced by a value two
            // days below DateTime.MaxValue.
            if (dateTill == null || dateTill == DateTime.MaxValue)
            {
                dateTill = DateTime.MaxValue.AddDays(-2);
            }

            AddFilter(new Filter(OnlyDateStatement, new DbDateTimeParameter("@dateFrom", dateFrom), new DbDateTimeParameter("@dateTill", dateTill)));
        }

        #endregion Filter - Date range

        #region Filter - Customers

        private const string OnlyCustomersStatement = @"
         and MonitoringAns.CUS_ID in (@customerId)";

        public void FilterMonitoringAnswersFilledForCustomers(IEnumerable<Customer> customers)
        {
            // Joins the ids with a trailing comma, e.g. ids 5, 7 and 9 give "5,7,9,".
            string customersIds = customers.Aggregate("", (current, customer) => current + (customer.CustomerInternalId + ","));
            if (customersIds != string.Empty)
            {
                // The trailing comma is removed ("5,7,9") and the list is written straight into
                // the IN clause by text replacement rather than bound as a parameter.
                AddFilter(new Filter(OnlyCustomersStatement.Replace("@customerId", customersIds.Remove(customersIds.Length - 1))));
            }
            else
            {
                // No customers means no answer may match.
                AddFilter(new Filter(" and (1 = 2) "));
            }
        }

        #endregion Filter - Customers

        #region Filter - SalesTeams

        /// <summary>
        /// Matches answers whose monitoring definition belongs to one of the given sales teams,
        /// through a subquery on MonitoringDef.
        /// </summary>
        private const string OnlySalesTeamsStatement = @"
         and MonitoringAns.MTD_ID in (select MonitoringDef.MTD_ID
                                        from MonitoringDef
                                       where MonitoringDef.ST_ID in (@stId))";

        public void FilterMonitoringAnswersFilledForSalesTeams(IEnumerable<SalesTeam> salesTeams)
        {
            // Builds the same comma-joined id list as the customer filter, e.g. teams 2 and 4 give
            // "2,4,", trimmed to "2,4" before substitution.
            string salesTeamIds = salesTeams.Aggregate("", (current, salesTeam) => current + (salesTeam.SalesTeamInternalId + ","));
            if (salesTeamIds != string.Empty)
            {
                AddFilter(new Filter(OnlySalesTeamsStatement.Replace("@stId", salesTeamIds.Remove(salesTeamIds.Length - 1))));
            }
            else
            {
                AddFilter(new Filter(" and (1 = 2) "));
            }
        }

        #endregion Filter - SalesTeams

        #region Filter - With questions of types

        /// <summary>
        /// Keeps an answer if its definition has at least one row whose MTDR_AnsType is in the list
        /// that replaces the macro.
        /// </summary>
        private const string OnlyMonitoringsWithQuestionsStatement = @"
         and exists (select 1 
                       from MonitoringDefRow
                      where MonitoringDefRow.MTD_ID = MonitoringAns.MTD_ID
                        and MonitoringDefRow.MTDR_AnsType in (%MACROQUESTIONTYPE%)  
                    )";

        private const string MacroQuestionTypeStatement = @"%MACROQUESTIONTYPE%";

        /// <summary>
        /// Both type sequences may be null and are then skipped. Their enum values are cast to int
        /// and merged into one list, e.g. types 1 and 3 give "1,3".
        /// </summary>
        public void FilterMonintoringAnswersWithQuestions(IEnumerable<MonitoringQuestionDataType> monitoringQuestionDataTypes, IEnumerable<MonitoringCategoryQuestionDataType> monitoringCategoryQuestionDataTypes)
        {
            string types = string.Empty;
            if (monitoringQuestionDataTypes != null)
            {
                foreach (MonitoringQuestionDataType typeItem in monitoringQuestionDataTypes)
                {
                    types += (((int)typeItem) + ",");
                }
            }
            if (monitoringCategoryQuestionDataTypes != null)
            {
                foreach (MonitoringCategoryQuestionDataType typeItem in monitoringCategoryQuestionDataTypes)
                {
                    types += (((int)typeItem) + ",");
                }
            }
            if (types != string.Empty)
            {
                AddFilter(new Filter(OnlyMonitoringsWithQuestionsStatement.Replace(MacroQuestionTypeStatement, types.Remove(types.Length - 1))));
            }
            else
            {
                // Reached when both sequences are null or empty, so the filter matches nothing.
                AddFilter(new Filter(" and (1 = 2) "));
            }
        }
        #endregion  Filter - With questions of types

        #region Filter - Only Digital Merchandising monitorings in process

        private const string OnlyDigitalMerchandisingMonitoringsInProcessStatement = @"
         and MonitoringAns.MTA_DigitallyProcessed is not null ";

        public void FilterDigitalMerchandisingMonitoringInProcessOnly()
        {
            AddFilter(new Filter(OnlyDigitalMerchandisingMonitoringsInProcessStatement));
        }

        #endregion Filter - Only Digital Merchandising monitorings in process

        #region Filter - Fulltext Search

        /// <summary>
        /// The fragment comes from FullTextSearchMonitoringDefinition, which receives the search
        /// text and the column name MonitoringAns.MTD_ID.
        /// </summary>
        public void FilterMonitoringsUsingFulltext(string searchText)
        {
            FullTextSearchMonitoringDefinition fullTextSearchMonitoringDefinition = new FullTextSearchMonitoringDefinition();
            AddFilter(fullTextSearchMonitoringDefinition.GetFilter(searchText, "MonitoringAns.MTD_ID"));
        }

        #endregion Filter - Fulltext Search
    }
}
