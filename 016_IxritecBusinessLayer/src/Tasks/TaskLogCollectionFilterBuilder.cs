/*
 * Collects optional filters for TaskLogCollection queries. FilterLastChangedTaskLog adds its
 * filter at once. FilterOnlyEditable only sets a flag, because its parameter is the task's user,
 * which TaskLogCollection.LoadItems passes to SetParamters just before loading.
 */
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.Tasks
{
    public class TaskLogCollectionFilterBuilder : BusinessObjectCollectionFilterBuilder
    {
        #region Filters statements

        private const string OnlyEditableStatement = @"
         and UserInternalId = @filterUserId";

        private const string FilterLastChangedTaskLogStatement = @"
         and User_tab.USR_ID = (select TaskLog.USR_ID
                                  from TaskLog
                                 where TaskLog.TD_ID = TaskDefinition.TD_ID
                                   and TaskLog.CUS_ID is @customerId
                                  order by TaskLog.TL_Datetime desc, TaskLog.TL_ID desc limit 1)";

        #endregion

        private bool _filterOnlyEditable;

        public void FilterLastChangedTaskLog()
        {
            AddFilter(new Filter(FilterLastChangedTaskLogStatement));
        }    

        internal void FilterOnlyEditable()
        {
            _filterOnlyEditable = true;
        }

        internal void SetParamters(User user)
        {
            if (_filterOnlyEditable)
            {                
                AddFilter(new Filter(OnlyEditableStatement, new DbIntParameter("filterUserId", user.UserInternalId)));
            }
        }
    }
}
