/*
 * Builds the SQL filter fragments used when loading a task collection: each public method appends
 * an "and …" condition over TaskDefinition, TaskLogStatus and ActiveDeployment columns through the
 * inherited AddFilter, with typed parameters where it binds values. List filters for types,
 * priorities, statuses and sales teams write their values straight into the SQL text by replacing
 * a %…% macro with a comma-joined list. The mandatory, not-mandatory, user and creator filters
 * only set flags when requested, and SetParametersForFilters(user) later turns each set flag into
 * a filter, because the user and creator conditions need the current user's id.
 */
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Forms;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.AdditionalObjects.Tables;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Monitorings;
using Ixritec.BusinessLayer.SalesTeams;
using Ixritec.BusinessLayer.Users;
using Ixritec.BusinessLayer.WorkingDay;

namespace Ixritec.BusinessLayer.Tasks
{
    public class TaskCollectionFilterBuilder : BusinessObjectCollectionFilterBuilder
    {
        /// <summary>
        /// Placeholders inside the statement constants, replaced with comma-joined integer lists
        /// before the filter is added, so these conditions carry no bound parameter for the list.
        /// </summary>
        private const string TaskTypesMacro = "%TaskTypes%";
        private const string TaskPriorityMacro = "%TaskPriority%";
        private const string TaskStatusesMacro = "%TaskStatuses%";
        private const string TaskSalesTeamsMacro = "%TaskSalesTeams%";
        private const string OnlyTasksWithPriorityStatement = @"
         and ((case 
               when (ActiveDeployment.AD_ID is null)
               then TaskDefinition.TD_Priority
               else @highPriority
               end ) 
               in (%TaskPriority%))";
        /// <summary>
        /// Mandatory tasks whose deadline is missing or falls on or before the current date,
        /// compared by date only.
        /// </summary>
        private const string OnlyMandatoryStatement = @"
         and (TaskDefinition.TD_Mandatory = 1
              and (TaskDefinition.TD_Deadline is NULL
                   or date(TaskDefinition.TD_Deadline) <= date(@currentDateTimeTask))
             )";
        /// <summary>
        /// Complement of the mandatory statement: a task that is not mandatory, or whose deadline
        /// is still after today.
        /// </summary>
        private const string OnlyNotMandatoryStatement = @"
         and (TaskDefinition.TD_Mandatory = 0
              or date(TaskDefinition.TD_Deadline) > date(@currentDateTimeTask)
             )";
        private const string OnlyAutomaticTasksStatement = @"
         and TaskDefinition.APP_ID = @activityId
         and TaskDefinition.TD_INTTYPE = @automaticTaskType";
        private const string OnlyStandardTasksStatement = @"
         and TaskDefinition.TD_INTTYPE = @standardTaskType";
        private const string OnlyFilledAtTripTaskStatement = @"
        and TaskLogStatus.TRIP_ID = @filterTripId";
        /// <summary>
        /// A task log with no status is coalesced to 0 in these three conditions, so a task with no
        /// log still passes the not-completed and not-rejected checks. Each statement has its own
        /// parameter name, so several can sit in one query without sharing a name.
        /// </summary>
        private const string OnlyCompletedTaskStatement = @"
        and (Coalesce(TaskLogStatus.TL_Status, 0) = @completedTaskStatusComp)";
        private const string OnlyNotCompletedTaskStatement = @"
        and (Coalesce(TaskLogStatus.TL_Status, 0) <> @completedTaskStatusNotComp)";
        private const string OnlyNotRejectedTaskStatement = @"
        and (Coalesce(TaskLogStatus.TL_Status, 0) <> @completedTaskStatusReject)";
        /// <summary>
        /// Both bounds are inclusive and compared after conversion to local time.
        /// </summary>
        private const string StatusLastChangeIsBetweenStatement = @"
        and (datetime(TaskLogStatus.TL_Datetime,'localtime') >= datetime(@dateFrom,'localtime'))
        and (datetime(TaskLogStatus.TL_Datetime,'localtime') <= datetime(@dateTill,'localtime'))";
        private const string OnlyFilledAtActivityStatement = @"
        and (TaskLogStatus.APP_ID = @activityInternalIdFillAct)";
        private const string OnlyTaskLinkedToSelectedDocument = @"
         and TaskDefinition.TD_Cmd = @taskCmd
         and TaskLogStatus.TL_RefValue = @taskLogRefValue";
        /// <summary>
        /// A null ValidFrom or ValidTill leaves that side open; comparison is by date, so a task
        /// valid till a given day is still valid at any time on that day.
        /// </summary>
        private const string OnlyValidTasksAtStatement = @"
         and (   (date(TaskDefinition.TD_ValidTill) >= date(@validAt))
              or 
                (TaskDefinition.TD_ValidTill is NULL))
         and (   (date(TaskDefinition.TD_ValidFrom) <= date(@validAt))
              or 
                 (TaskDefinition.TD_ValidFrom is NULL))";
        private const string OnlyWithTaskTypesStatement = @"
            and TaskDefinition.TD_Type in (%TaskTypes%)";
        private const string OnlyCustomerStatement = @"
         and CustomerId = @filterCustomerId";
        private const string OnlyWithTaskStatusesStatement = @"
            and coalesce(TaskLogStatus.TL_Status, 0) in (%TaskStatuses%)";
        private const string OnlyWithTaskSalesTeamsStatement = @"
            and TaskDefinition.ST_ID in (%TaskSalesTeams%)";
        /// <summary>
        /// A task passes when it is not limited to a user group or the user belongs to that group,
        /// and it is not assigned to a specific user or is assigned to this one.
        /// </summary>
        private const string OnlyUserStatement = @"
         and (   (TaskDefinition.GRP_IDUSR is NULL)
              or (TaskDefinition.GRP_IDUSR in (select UserGroup.GRP_ID 
                                                 from UserGroup 
                                                where UserGroup.USR_ID = @onlyUserId))) 
         and (   (TaskDefinition.USR_ID is NULL) 
              or (TaskDefinition.USR_ID = @onlyUserId))";
        private const string OnlyCreatorStatement = @"
         and TaskDefinition.TD_Creator = @onlyCreatorId";
        private const string OnlyWithUserGroupStatement = @"
         and TaskDefinition.GRP_IDUSR is not null";
        /// <summary>
        /// Drops a task whose command points, through TD_CmdParam, at a monitoring definition, form
        /// or booking sheet whose enabled flag is 0; tasks with other commands are never excluded
        /// here.
        /// </summary>
        private const string OnlyEnabledTaskStatement = @"
         and (    not exists (select 1 
                             from MonitoringDef 
                             where TaskDefinition.TD_Cmd = @cmdEnabledMonitoring 
                               and MonitoringDef.MTD_ID = TaskDefinition.TD_CmdParam 
                               and MonitoringDef.MTD_Enabled = 0)
              and not exists (select 1 
                             from Form 
                             where TaskDefinition.TD_Cmd = @cmdEnabledForm 
                               and Form.FRM_ID = TaskDefinition.TD_CmdParam 
                               and Form.FRM_Enabled = 0) 
              and not exists (select 1 
                             from BookingSheet 
                             where TaskDefinition.TD_Cmd = @cmdEnabledBookingSheet 
                               and BookingSheet.BS_ID = TaskDefinition.TD_CmdParam 
                               and BookingSheet.BS_Enabled = 0)
             )";

        const string OnlyTaskDeadLineDateEqualStatement = " and date(TaskDefinition.TD_Deadline) = date(@date)";
        const string OnlyTaskDeadLineDateLowerOrEqualStatement = " and date(TaskDefinition.TD_Deadline) <= date(@date)";
        const string OnlyTaskDeadLineDateGreaterOrEqualStatement = " and date(TaskDefinition.TD_Deadline) >= date(@date)";
        const string OnlyTaskLinkedToDocumentStatement = "and TaskDefinition.TD_Cmd = @taskCmd";
        
        /// <summary>
        /// Set by the deferred filter methods and read only by SetParametersForFilters; they are
        /// never cleared, so each call to that method adds the flagged filters again.
        /// </summary>
        private bool _isOnlyMandatoryFilterUsed;
        private bool _isOnlyNotMandatoryFilterUsed;
        private bool _isOnlyUserFilterUsed;
        private bool _isOnlyCreatorFilterUsed;

        /// <summary>
        /// The full-text filter is matched against the task id column; the second overload also
        /// matches the task's user group column.
        /// </summary>
        public void FilterTasksUsingFulltext(string searchText)
        {
            var fullTextSearchTask = new FullTextSearchTask();
            AddFilter(fullTextSearchTask.GetFilter(searchText, "TaskDefinition.TD_ID"));
        }

        public void FilterTasksAndUserGroupUsingFulltext(string searchText)
        {
            var fullTextSearchTask = new FullTextSearchTask();
            AddFilter(fullTextSearchTask.GetFilter(searchText, "TaskDefinition.TD_ID", "TaskDefinition.GRP_IDUSR"));
        }

        /// <summary>
        /// Priorities are cast to their int values and joined into the IN list; for example, High
        /// and Normal become "in (h,n)" with those two enum values.
        /// </summary>
        public void FilterTasksWithPriority(params TaskPriority[] priorities)
        {
            var statement = OnlyTasksWithPriorityStatement.Replace(TaskPriorityMacro,
                string.Join(",", priorities.Select(x => (int)x)));
            AddFilter(new Filter(statement, new DbIntParameter("highPriority", ((int)TaskPriority.High))));
        }

        /// <summary>
        /// Matches tasks whose command is a form answer and whose log reference value is this
        /// answer's id; the monitoring overload below does the same for a monitoring answer.
        /// </summary>
        public void FilterOnlyTaskLinkedToSpecificForm(FormAnswer formAnswer)
        {
            AddFilter(new Filter(OnlyTaskLinkedToSelectedDocument,
                new DbIntParameter("taskLogRefValue", formAnswer.AnswerInternalId),
                new DbIntParameter("taskCmd", (int)TaskCommand.FormAnswer)));
        }

        public void FilterOnlyTaskLinkedToSpecificMonitoring(IMonitoringAnswer answer)
        {
            AddFilter(new Filter(OnlyTaskLinkedToSelectedDocument,
                new DbIntParameter("taskLogRefValue", answer.MonitoringAnswerInternalId),
                new DbIntParameter("taskCmd", (int)TaskCommand.MonitoringAnswer)));
        }

        /// <summary>
        /// Codelist item ids are written into the SQL text in place of %TaskTypes%.
        /// </summary>
        public void FilterOnlyTasksWithTypes(IEnumerable<CodelistItem> types)
        {
            AddFilter(new Filter(OnlyWithTaskTypesStatement.Replace(TaskTypesMacro,
                string.Join(",", types.Select(x => x.CodelistItemInternalId)))));
        }

        /// <summary>
        /// When no date is given the current time comes from CurrentDateTime.Instance at the moment
        /// this method runs, not when the query is executed.
        /// </summary>
        public void FilterOnlyValidTasks(System.DateTime? validAt = null)
        {
            AddFilter(new Filter(OnlyValidTasksAtStatement,
                new DbDateParameter("validAt", validAt ?? CurrentDateTime.Instance.Get())));
        }

        /// <summary>
        /// A task hidden in lists stays visible only when it is assigned to the given activity type
        /// through TaskAppointmentTypeAssignment.
        /// </summary>
        public void FilterOnlyNotHiddenTaskForActivityType(CodelistItem activityType)
        {
            string statement = @"
         and (   TaskDefinition.TD_HiddenInList = 0
              or (
                       TaskDefinition.TD_HiddenInList = 1
                   and exists (select 1 from TaskAppointmentTypeAssignment
                               where TaskDefinition.TD_ID = TaskAppointmentTypeAssignment.TD_ID
                                 and TaskAppointmentTypeAssignment.APP_Type = @appType)
                  )
             )";
            AddFilter(new Filter(statement, new DbIntParameter("appType", activityType.CodelistItemInternalId)));
        }

        /// <summary>
        /// Restricts to automatic tasks that belong to the given activity, using TaskCollection's
        /// internal type code for automatic tasks.
        /// </summary>
        public void FilterOnlyAutomaticTasks(CustomerActivity customerActivity)
        {
            AddFilter(new Filter(OnlyAutomaticTasksStatement,
                new DbIntParameter("activityId", customerActivity.ActivityInternalId),
                new DbIntParameter("automaticTaskType", TaskCollection.IntTypeAutomaticTask)));
        }

        public void FilterOnlyStandardTasks()
        {
            AddFilter(new Filter(OnlyStandardTasksStatement,
                new DbIntParameter("standardTaskType", TaskCollection.IntTypeTask)));
        }

        /// <summary>
        /// Only records the request; the condition is added by SetParametersForFilters. Using both
        /// this and FilterOnlyNotMandatoryTasks adds both conditions.
        /// </summary>
        public void FilterOnlyMandatoryTasks()
        {
            _isOnlyMandatoryFilterUsed = true;
        }

        public void FilterOnlyNotMandatoryTasks()
        {
            _isOnlyNotMandatoryFilterUsed = true;
        }

        public void FilterOnlyCompletedTasks()
        {
            AddFilter(new Filter(OnlyCompletedTaskStatement,
                new DbIntParameter("completedTaskStatusComp", (int)TaskStatus.Completed)));
        }

        public void FilterOnlyNotCompletedTasks()
        {
            AddFilter(new Filter(OnlyNotCompletedTaskStatement,
                new DbIntParameter("completedTaskStatusNotComp", (int)TaskStatus.Completed)));
        }

        public void FilterOnlyNotRejectedTasks()
        {
            AddFilter(new Filter(OnlyNotRejectedTaskStatement,
                new DbIntParameter("completedTaskStatusReject", (int)TaskStatus.Rejected)));
        }

        public void FilterOnlyTasksFilledOnTrip(Trip trip)
        {
            AddFilter(new Filter(OnlyFilledAtTripTaskStatement, new DbIntParameter("filterTripId", trip.TripInternalId)));
        }

        public void FilterOnlyCustomerTasks(Customer customer)
        {
            AddFilter(new Filter(OnlyCustomerStatement, new DbIntParameter("filterCustomerId", customer.CustomerInternalId)));
        }

        public void FilterOnlyTasksFilledOnActivity(Activity activity)
        {
            AddFilter(new Filter(OnlyFilledAtActivityStatement,
                new DbIntParameter("activityInternalIdFillAct", activity.GetActivityInternalId())));
        }

        /// <summary>
        /// A missing lower bound becomes DateTime.MinValue; a missing upper bound, or one equal to
        /// DateTime.MaxValue, becomes MaxValue minus two days, so a call with both null matches
        /// every status change.
        /// </summary>
        public void FilterTasksWhereStatusLastChangeIsBetween(System.DateTime? dateFrom, System.DateTime? dateTill)
        {
            if (dateFrom == null)
            {
                dateFrom = System.DateTime.MinValue;
            }
            if (dateTill == null || dateTill.Value.Equals(System.DateTime.MaxValue))
            {
                dateTill = System.DateTime.MaxValue.AddDays(-2);
            }
            AddFilter(new Filter(StatusLastChangeIsBetweenStatement, new DbDateTimeParameter("@dateFrom", dateFrom),
                new DbDateTimeParameter("@dateTill", dateTill)));
        }

        /// <summary>
        /// Equal and GreaterOrEqual get their own condition; every other operator value falls
        /// through to less-or-equal. Comparison is by date only.
        /// </summary>
        public void FilterTasksWithDeadlineSetTo(System.DateTime deadlineDate, FilterComparisonOperator filterComparisonOperator)
        {
            if (filterComparisonOperator == FilterComparisonOperator.Equal)
            {
                AddFilter(new Filter(OnlyTaskDeadLineDateEqualStatement,
                    new DbDateParameter("date", deadlineDate)));
            }
            else if (filterComparisonOperator == FilterComparisonOperator.GreaterOrEqual)
            {
                AddFilter(new Filter(OnlyTaskDeadLineDateGreaterOrEqualStatement,
                    new DbDateParameter("date", deadlineDate)));
            }
            else
            {
                AddFilter(new Filter(OnlyTaskDeadLineDateLowerOrEqualStatement,
                    new DbDateParameter("date", deadlineDate)));
            }
        }

        /// <summary>
        /// Status values are cast to int and written into the IN list, so they match the coalesced
        /// status where a missing log counts as 0.
        /// </summary>
        public void FilterOnlyTasksWithStatuses(params TaskStatus[] statuses)
        {
            var statement = OnlyWithTaskStatusesStatement.Replace(TaskStatusesMacro,
                string.Join(",", statuses.Select(x => (int)x)));
            AddFilter(new Filter(statement));
        }

        public void FilterOnlyTasksWithSalesTeams(params SalesTeam[] salesTeams)
        {
            var statement = OnlyWithTaskSalesTeamsStatement.Replace(TaskSalesTeamsMacro,
                string.Join(",", salesTeams.Select(x => x.SalesTeamInternalId)));
            AddFilter(new Filter(statement));
        }

        public void FilterOnlyWithEditableTaskLog()
        {
            _isOnlyUserFilterUsed = true;
        }

        /// <summary>
        /// Deferred like the user filter; it later limits tasks to those whose creator is the user
        /// passed to SetParametersForFilters.
        /// </summary>
        public void FilterOnlyNotReadOnly()
        {
            _isOnlyCreatorFilterUsed = true;
        }

        public void FilterOnlyWithUserGroup()
        {
            AddFilter(new Filter(OnlyWithUserGroupStatement));
        }

        public void FilterOnlyEnabledTasks()
        {
            AddFilter(new Filter(OnlyEnabledTaskStatement,
                new DbIntParameter("cmdEnabledMonitoring", (int)TaskCommand.MonitoringAnswer),
                new DbIntParameter("cmdEnabledForm", (int)TaskCommand.FormAnswer),
                new DbIntParameter("cmdEnabledBookingSheet", (int)TaskCommand.BookingSheet)
            ));
        }

        public void FilterOnlyTaskLinkedToForm()
        {
            AddFilter(new Filter(OnlyTaskLinkedToDocumentStatement,
                new DbIntParameter("taskCmd", (int)TaskCommand.FormAnswer)));
        }

        public void FilterOnlyTaskLinkedToMonitoring()
        {
            AddFilter(new Filter(OnlyTaskLinkedToDocumentStatement,
                new DbIntParameter("taskCmd", (int)TaskCommand.MonitoringAnswer)));
        }

        /// <summary>
        /// Combines the monitoring command filter with a full-text search over monitoring
        /// definitions, matched against TD_CmdParam, which holds the definition id for such tasks.
        /// </summary>
        public void FilterOnlyTaskLinkedToMonitoring(string search)
        {
            FilterOnlyTaskLinkedToMonitoring();
            var fullTextSearchMonitoringDefinition = new FullTextSearchMonitoringDefinition();
            AddFilter(fullTextSearchMonitoringDefinition.GetFilter(search, "TaskDefinition.TD_CmdParam"));
        }

        /// <summary>
        /// Must run after the filter methods and before the query is built; otherwise the
        /// mandatory, not-mandatory, user and creator requests have no effect. The user is read
        /// only when the user or creator flag is set.
        /// </summary>
        internal void SetParametersForFilters(User user)
        {
            if (_isOnlyMandatoryFilterUsed)
            {
                AddFilter(new Filter(OnlyMandatoryStatement,
                    new DbIntParameter("cmdMonitoring", (int)TaskCommand.MonitoringAnswer),
                    new DbIntParameter("cmdForm", (int)TaskCommand.FormAnswer),
                    new DbIntParameter("cmdBookingSheet", (int)TaskCommand.BookingSheet)));
            }

            if (_isOnlyNotMandatoryFilterUsed)
            {
                AddFilter(new Filter(OnlyNotMandatoryStatement,
                    new DbIntParameter("cmdMonitoring", (int)TaskCommand.MonitoringAnswer),
                    new DbIntParameter("cmdForm", (int)TaskCommand.FormAnswer),
                    new DbIntParameter("cmdBookingSheet", (int)TaskCommand.BookingSheet)));
            }

            if (_isOnlyUserFilterUsed)
            {
                AddFilter(new Filter(OnlyUserStatement, new DbIntParameter("onlyUserId", user.UserInternalId)));
            }

            if (_isOnlyCreatorFilterUsed)
            {
                AddFilter(new Filter(OnlyCreatorStatement, new DbIntParameter("onlyCreatorId", user.UserInternalId)));
            }
        }
    }
}
