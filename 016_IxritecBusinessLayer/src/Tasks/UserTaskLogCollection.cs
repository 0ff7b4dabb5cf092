/*
 * Lists one user's current task logs. The base query joins logs to their definitions and users,
 * and keeps only that user's newest non-postponed log for each definition, with ties on timestamp
 * going to the higher TL_ID. Keys are TaskLog.TL_ID values, and results are ordered by the
 * definition's TD_ValidFrom, newest first. Each key becomes a UserTaskLog that queries its own
 * row.
 */
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.AdditionalObjects.Tables;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.Tasks
{
    public class UserTaskLogCollection : BusinessObjectCollection<int, UserTaskLog>
    {
        private const string DataSourceStatement = @"
         TaskLog
         join TaskDefinition 
            on TaskLog.TD_ID = TaskDefinition.TD_ID
         join User_tab 
            on User_tab.USR_ID = TaskLog.USR_ID";

        #region Filters statements

        private const string OnlyNewestTaskLogForTaskDefinition = @"
         and TaskLog.USR_ID = @userId 
         and TL_ID = (select subTaskLog.TL_ID 
                        from TaskLog as subTaskLog
                      where subTaskLog.TD_ID = TaskDefinition.TD_ID
                        and subTaskLog.USR_ID = TaskLog.USR_ID
                        and ((subTaskLog.CUS_ID = @customerId) or (@cutomerId is null))
                        and subTaskLog.TL_Postponed = 0
                      order by subTaskLog.TL_Datetime desc, subTaskLog.TL_Id desc limit 1)";

        #endregion Filters statements

        internal UserTaskLogCollection(User user) : base("TaskLog.TL_ID as TaskLogID", DataSourceStatement, OnlyNewestTaskLogForTaskDefinition, new DbIntParameter("userId",user.UserInternalId))
        {
            SetItemsOrder(new List<SortingDescription> { new SortingDescription("TaskDefinition.TD_ValidFrom", SortingDirection.Descending) });
        }

        public UserTaskLog GetTaskLog(int taskLogPrimaryKey)
        {
            return GetObjectByInternalId(taskLogPrimaryKey);
        }

        public UserTaskLog GetTaskLogAtIndex(int index)
        {
            return GetObjectAtIndex(index);
        }

        public IEnumerable<int> LoadItems(UserTaskLogCollectionFilterBuilder filterBuilder)
        {
            return base.LoadItems(filterBuilder);
        }

        protected override UserTaskLog Load(int primaryKey)
        {
            // Each loaded item runs its own single-row query and throws RecordNotFoundException if
            // the row no longer exists.
            return new UserTaskLog(primaryKey);
        }
    }
}
