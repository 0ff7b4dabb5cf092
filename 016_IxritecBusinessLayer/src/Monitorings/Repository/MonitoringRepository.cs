/*
 * Marks monitoring answers as answered by the user. It handles either every answer linked to one
 * activity, or one user's answers that have no activity and are not yet marked.
 */
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.Monitorings.Repository
{
    internal class MonitoringRepository
    {
        private const string FinishActivityMonitoringAnswersStatement = @"
         update Monitoringans set 
                MTA_AnsweredByUser = 1
         where app_id = @app_id";

        /// <summary>
        /// Only rows whose flag is NULL or 0 are touched, whereas the activity statement sets the
        /// flag on every row for that app_id.
        /// </summary>
        private const string FinishNonActivityMonitoringAnswersStatement = @"
         update Monitoringans set 
                MTA_AnsweredByUser = 1
         where app_id is null
           and (MTA_AnsweredByUser is null 
                  or MTA_AnsweredByUser = 0)  
             and usr_id = @usr_id";

        internal void FinishActivityMonitoringAnswers(Activity activity)
        {
            // An activity without an internal id runs no update.
            if (activity.ActivityInternalId.HasValue)
            {
                DatabaseContext.Current.Database.ExecuteNonQuery(
                    FinishActivityMonitoringAnswersStatement,
                    true,
                    new DbIntParameter("app_id", activity.ActivityInternalId.Value));
            }
        }

        internal void FinishNonActivityMonitoringAnswers(User user)
        {
            DatabaseContext.Current.Database.ExecuteNonQuery(
                FinishNonActivityMonitoringAnswersStatement, 
                true,
                new DbIntParameter("usr_id", user.UserInternalId));
        }
    }
}
