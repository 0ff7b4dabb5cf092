/*
 * Builds optional filters for UserTaskLogCollection queries. Each public method adds one SQL
 * condition starting with "and", together with its parameters. Priority and task-type filters
 * splice integer lists into the text by replacing a macro, while dates and ids are passed as bound
 * parameters. The date functions with 'localtime' are SQLite's.
 */
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.AdditionalObjects.Tables;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Tasks
{
    public class UserTaskLogCollectionFilterBuilder : BusinessObjectCollectionFilterBuilder
    {
        private const string TaskTypesMacro = "%TaskTypes%";

        #region Filters statements

        /// <summary>
        /// Rows that carry an active deployment id count as high priority, whatever TD_Priority
        /// says.
        /// </summary>
        private const string OnlyTasksWithPriorityStatement = @"
         and ((case 
               when (AD_ID is null)
               then TaskDefinition.TD_Priority
               else @highPriority
               end ) 
               in (%TaskPriority%))"; // Parameter: @highPriority

        private const string TaskPriorityMacro = "%TaskPriority%";

        /// <summary>
        /// Comparing with date() ignores the time of day, so a deadline of today counts as reached.
        /// </summary>
        private const string OnlyMandatoryStatement = @"
         and (TaskDefinition.TD_Mandatory = 1
              and (TaskDefinition.TD_Deadline is NULL
                   or date(TaskDefinition.TD_Deadline) <= date(@currentDateTimeTask))
             )";

        /// <summary>
        /// With TD_Mandatory of 0 or 1, this filter and the mandatory one split rows with no
        /// overlap. A mandatory task whose deadline is after today counts as not mandatory. One
        /// with no deadline matches only the mandatory filter, since date(NULL) &gt; ... is NULL.
        /// </summary>
        private const string OnlyNotMandatoryStatement = @"
         and (TaskDefinition.TD_Mandatory = 0
              or date(TaskDefinition.TD_Deadline) > date(@currentDateTimeTask)
             )";

        private const string OnlyStandardTasksStatement = @"
         and TaskDefinition.TD_INTTYPE = @standardTaskType";
        private const string OnlyCompletedTaskStatement = @"
        and (Coalesce(TaskLog.TL_Status, 0) = @completedTaskStatusComp)";

        /// <summary>
        /// Both sides are converted to local time before comparing, and both bounds are inclusive.
        /// </summary>
        private const string StatusLastChangeIsBetweenStatement = @"
        and (datetime(TaskLog.TL_Datetime,'localtime') >= datetime(@dateFrom,'localtime'))
        and (datetime(TaskLog.TL_Datetime,'localtime') <= datetime(@dateTill,'localtime'))";

        private const string OnlyFilledAtActivityStatement = @"
        and (TaskLog.APP_ID = @activityInternalIdFillAct)";

        private const string OnlyWithTaskTypesStatement = @"
            and TaskDefinition.TD_Type in (%TaskTypes%)";

        private const string OnlyCustomerStatement = @"
         and TaskLog.CUS_ID = @filterCustomerId";

        #endregion Filters statements

        public void FilterTasksUsingFulltext(string searchText)
        {
            var fullTextSearchTask = new FullTextSearchTask();
            // The search is tied to tasks through TaskDefinition.TD_ID, the column handed to
            // FullTextSearchTask.
            AddFilter(fullTextSearchTask.GetFilter(searchText, "TaskDefinition.TD_ID"));
        }

        public void FilterTasksWithPriority(params TaskPriority[] priorities)
        {
            // Priorities are cast to int and joined with commas, so priorities with values 1 and 3
            // turn the macro into "1,3"; the high-priority value is bound separately for rows with
            // a deployment.
            var filterStatement = OnlyTasksWithPriorityStatement.Replace(TaskPriorityMacro, string.Join(",", from x in priorities select (int)x));
            AddFilter(new Filter(filterStatement, new DbIntParameter("highPriority", (int)TaskPriority.High)));
        }

        public void FilterOnlyTasksWithTypes(IEnumerable<CodelistItem> types)
        {
            // Uses each codelist item's internal id as a TD_Type value, joined with commas like
            // the priorities.
            AddFilter(new Filter(OnlyWithTaskTypesStatement.Replace(TaskTypesMacro, string.Join(",", types.Select(x => x.CodelistItemInternalId)))));
        }

        public void FilterOnlyStandardTasks()
        {
            AddFilter(new Filter(OnlyStandardTasksStatement, new DbIntParameter("standardTaskType", TaskCollection.IntTypeTask)));
        }

        public void FilterOnlyMandatoryTasks()
        {
            // Today is taken from CurrentDateTime.Instance.Get() and bound as a date, matching the
            // date() comparison in the statement.
            AddFilter(new Filter(OnlyMandatoryStatement,
                new DbDateParameter("currentDateTimeTask", CurrentDateTime.Instance.Get()),
                new DbIntParameter("cmdMonitoring", (int)TaskCommand.MonitoringAnswer),
                new DbIntParameter("cmdForm", (int)TaskCommand.FormAnswer),
                new DbIntParameter("cmdBookingSheet", (int)TaskCommand.BookingSheet)));
        }

        public void FilterOnlyNotMandatoryTasks()
        {
            AddFilter(new Filter(OnlyNotMandatoryStatement,
                new DbDateParameter("currentDateTimeTask", CurrentDateTime.Instance.Get()),
                new DbIntParameter("cmdMonitoring", (int)TaskCommand.MonitoringAnswer),
                new DbIntParameter("cmdForm", (int)TaskCommand.FormAnswer),
                new DbIntParameter("cmdBookingSheet", (int)TaskCommand.BookingSheet)));
        }

        public void FilterOnlyCompletedTasks()
        {
            // Logs with no status count as status 0 through the statement's coalesce, so they
            // match only if Completed equals 0.
            AddFilter(new Filter(OnlyCompletedTaskStatement, new DbIntParameter("completedTaskStatusComp", (int)TaskStatus.Completed)));
        }

        public void FilterOnlyCustomerTasks(Customer customer)
        {
            AddFilter(new Filter(OnlyCustomerStatement, new DbIntParameter("filterCustomerId", customer.CustomerInternalId)));
        }

        public void FilterOnlyTasksFilledOnActivity(Activity activity)
        {
            AddFilter(new Filter(OnlyFilledAtActivityStatement, new DbIntParameter("activityInternalIdFillAct", activity.GetActivityInternalId())));
        }
        public void FilterTasksWhereStatusLastChangeIsBetween(System.DateTime? dateFrom, System.DateTime? dateTill)
        {
            // An absent start becomes DateTime.MinValue. An absent end, or DateTime.MaxValue
            // itself, becomes two days below DateTime.MaxValue, so only other given bounds reach
            // the query unchanged.
            if (!dateFrom.HasValue)
            {
                dateFrom = System.DateTime.MinValue;
            }
            if ((!dateTill.HasValue) || (dateTill.Value.Equals(System.DateTime.MaxValue)))
            {
                dateTill = System.DateTime.MaxValue.AddDays(-2);
            }
            AddFilter(new Filter(StatusLastChangeIsBetweenStatement, new DbDateTimeParameter("@dateFrom", dateFrom), new DbDateTimeParameter("@dateTill", dateTill)));
        }
    }
}
