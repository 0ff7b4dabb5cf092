/*
 * Lists the users who may log one task definition and returns a task log object for each of them.
 * The constructor builds the base query. It joins definitions to their user group, and to users
 * whose status row matches the definition. It keeps the assigned user, else a group member, else
 * the task's own user, and orders them by each user's latest status. LoadItems passes the task's
 * user to the filter builder before the base collection runs the query. Load then turns each user
 * id into a log object.
 */
using System.Collections.Generic;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Infrastructure;

namespace Ixritec.BusinessLayer.Tasks
{
    public class TaskLogCollection : BusinessObjectCollection<int, TaskLog>
    {
        private Task _task;

        private const string DataSourceStatement = @"
         TaskDefinition
                  left outer join UserGroup
                    on UserGroup.GRP_ID = TaskDefinition.GRP_IDUSR
                  left outer join User_tab
                  join User_tabST
                    on User_tabST.USR_ID = User_tab.USR_ID
                   and User_tabST.ST_ID = TaskDefinition.ST_ID";

        #region Filters statements

        private const string OnlyTaskStatement = @"
         and TaskDefinition.TD_ID = @taskDefinitionId
         and User_tab.USR_ID = coalesce(TaskDefinition.USR_ID, UserGroup.USR_ID, @userInternalId)";

        #endregion

        #region Data-source order statments

        /// <summary>
        /// The subquery yields the status of the user's newest non-postponed log for this
        /// definition and customer; "is" also matches a null customer id, and ties on timestamp go
        /// to the higher TL_ID.
        /// </summary>
        private const string OrderByStatement = @"(select TaskLog.TL_Status 
                                                  from TaskLog
                                                 where TaskLog.TD_ID = TaskDefinition.TD_ID
                                                   and TaskLog.USR_ID = User_tab.USR_ID
                                                   and TaskLog.CUS_ID is @customerId
                                                   and TaskLog.TL_Postponed = 0
                                              order by TaskLog.TL_Datetime desc, TaskLog.TL_ID desc limit 1)";
        #endregion Data-source order statments


        /// <summary>
        /// One key per user who may log the task: the assigned user, the members of its user group,
        /// or the given user when neither is set; sorted by each user's latest status.
        /// </summary>
        internal TaskLogCollection(Task task)
            : base("User_tab.USR_ID as UserInternalId", DataSourceStatement, OnlyTaskStatement,
                new DbIntParameter("taskDefinitionId", task.TaskInternalId),
                new DbIntParameter("userInternalId", task.User?.UserInternalId),
                new DbIntParameter("customerId", task.Customer?.CustomerInternalId))
        {
            _task = task;
            SetItemsOrder(new SortingDescription(OrderByStatement));
        }

        /// <summary>
        /// Keys are the user ids selected as UserInternalId, so the argument is a user id, not a
        /// TaskLog row id.
        /// </summary>
        public TaskLog GetTaskLog(int taskLogPrimaryKey)
        {
            return GetObjectByInternalId(taskLogPrimaryKey);
        }

        public TaskLog GetTaskLogAtIndex(int index)
        {
            return GetObjectAtIndex(index);
        }

        public IEnumerable<int> LoadItems(TaskLogCollectionFilterBuilder filterBuilder)
        {
            filterBuilder.SetParamters(_task?.User);
            return base.LoadItems(filterBuilder);
        }

        protected override TaskLog Load(int primaryKey)
        {
            // Requires the task to have a user: a key equal to that user's id gives an
            // EditableTaskLog bound to it, and any other key gives a read-only TaskLog.
            return _task.User.UserInternalId != primaryKey ? new TaskLog(_task, primaryKey) : new EditableTaskLog(_task, _task.User);
        }
    }
}
