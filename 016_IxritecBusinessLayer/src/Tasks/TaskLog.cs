/*
 * Holds one user's latest status record for a task: the first constructor reads the newest
 * non-postponed TaskLog row for task, user and customer, and falls back to NotStarted with no id
 * when there is none. The second constructor copies another log's status, reference and time for a
 * different user, leaving the id empty. The user is loaded lazily and comes back null when that
 * user no longer exists. RefValue ties the log to a form or monitoring answer, which the two
 * getters load on demand.
 */
using System;
using Ixritec.BusinessLayer.Forms;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Monitorings;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.Tasks
{
    public class TaskLog
    {
        /// <summary>
        /// CUS_ID is compared with "is" rather than "=", so a task without a customer passes a null
        /// parameter and matches rows whose CUS_ID is null. Ties on the timestamp are settled by
        /// the highest log id.
        /// </summary>
        private const string TaskLogStatement =
            @"
         select TaskLog.TL_ID as TaskLogId,
                TaskLog.USR_ID as UserId,
                TaskLog.TL_Datetime as StatusLastChange,
                coalesce(TaskLog.TL_Status, 0) as Status,                
                TaskLog.TL_RefValue as RefValue,
                TaskLog.AD_ID as ActiveDeploymentInternalId
           from TaskLog
          where TaskLog.TD_ID = @taskInternalId
            and TaskLog.USR_ID = @userId
            and TaskLog.CUS_ID is @customerId
            and TaskLog.TL_Postponed = 0
           order by TaskLog.TL_Datetime desc, TaskLog.TL_ID desc limit 1";

        private Lazy<User> _user;
        protected Task Task;

        internal TaskLog(Task task, int userInternalId)
        {
            using (var dataReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(TaskLogStatement, true,
                new DbIntParameter("taskInternalId", task.TaskInternalId),
                new DbIntParameter("userId", userInternalId),
                new DbIntParameter("customerId", task.Customer?.CustomerInternalId)))
            {
                // With no matching row, the status is NotStarted and the id, reference, change
                // time and StatusDb all stay null.
                if (dataReaderRow != null)
                {
                    FillFieldsFromDataReader(dataReaderRow);
                }
                else
                {
                    _user = new Lazy<User>(() =>
                    {
                        if (!User.CheckIfExists(userInternalId))
                        {
                            return null;
                        }
                        return new User(userInternalId);
                    });
                    Status = TaskStatus.NotStarted;
                }
                Task = task;
            }
        }

        /// <summary>
        /// Copies status data from an existing log but leaves TaskLogInternalId null.
        /// </summary>
        internal TaskLog(TaskLog taskLog, int userInternalId)
        {
            TaskLogInternalId = null;
            RefValue = taskLog.RefValue;
            StatusLastChange = taskLog.StatusLastChange;
            _user = new Lazy<User>(() =>
                {
                    if (!User.CheckIfExists(userInternalId))
                    {
                        return null;
                    }
                    return new User(userInternalId);
                });
            Status = taskLog.Status;
            StatusDb = Status;
            Task = taskLog.Task;
        }

        public int? TaskLogInternalId { get; internal set; }

        public User User => _user.Value;

        public TaskStatus Status { get; protected set; }

        public DateTime? StatusLastChange { get; internal set; }

        internal int? RefValue { get; set; }

        /// <summary>
        /// The status as read from the database or copied from another log; it stays null when no
        /// row was found.
        /// </summary>
        internal TaskStatus? StatusDb { get; set; }

        internal virtual bool IsReadOnly => true;

        public int? ActiveDeploymentInternalId { get; private set; }

        /// <summary>
        /// Returns null when the task has no form definition or this log has no reference value;
        /// otherwise it loads all answers of the definition and picks the one with the RefValue id.
        /// </summary>
        public FormAnswer GetReadonlyFormAnswer()
        {
            FormAnswer formAnswer = null;
            var formDef = Task.GetFormDefinition();
            if (formDef != null)
            {
                if (RefValue.HasValue)
                {
                    formDef.Answers.LoadItems();
                    formAnswer = formDef.Answers.GetFormAnswer(RefValue.Value);
                }
            }
            return formAnswer;
        }

        public HistoricalMonitoringAnswer GetMonitoring()
        {
            HistoricalMonitoringAnswer monitoringAnswer = null;
            if (Task.GetMonitoringDefinition() != null)
            {
                if (RefValue.HasValue)
                {
                    // The collection is built for this log's user, which is null when that user no
                    // longer exists.
                    var historicalMonitoringAnswerCollection =
                        new HistoricalMonitoringAnswerCollection(User);
                    historicalMonitoringAnswerCollection.LoadItems();
                    monitoringAnswer = historicalMonitoringAnswerCollection.GetMonitoringAnswer(RefValue.Value);
                }
            }
            return monitoringAnswer;
        }

        private void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow)
        {
            TaskLogInternalId = dataReaderRow.GetIntValue("TaskLogId");
            RefValue = dataReaderRow.GetIntValue("RefValue");
            StatusLastChange = dataReaderRow.GetDateTimeValue("StatusLastChange");
            var userId = dataReaderRow.GetIntValue("UserId");
            _user = new Lazy<User>(() =>
            {
                if (userId == null || !User.CheckIfExists(userId.Value))
                {
                    return null;
                }

                return new User(userId.Value);
            });
            // A null status reads as 0, the same value the query's coalesce produces.
            Status = (TaskStatus)dataReaderRow.GetIntValue("Status").GetValueOrDefault();
            StatusDb = Status;
            ActiveDeploymentInternalId = dataReaderRow.GetIntValue("ActiveDeploymentInternalId");
        }
    }
}
