/*
 * Loads one TaskLog row by id into a read-only object that exposes its user, task, status and
 * referenced answer. The constructor runs the query and throws RecordNotFoundException when no row
 * comes back. FillFieldsFromDataReader then copies the columns, resolving the customer at once but
 * deferring user and task to Lazy values built on first access. GetReadonlyFormAnswer and
 * GetMonitoring treat RefValue as the id of a form answer or a monitoring answer, chosen by which
 * definition the task has.
 */
using System;
using System.Runtime.CompilerServices;
using Ixritec.BusinessLayer.Forms;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Monitorings;
using Ixritec.BusinessLayer.Users;
using Ixritec.BusinessLayer.Customers;

namespace Ixritec.BusinessLayer.Tasks
{
    public class UserTaskLog
    {
        private const string TaskLogStatement = @"
         select TaskLog.TL_ID as TaskLogId,
                TaskLog.USR_ID as UserId,
                TaskLog.CUS_ID as CustomerId,
                TaskLog.TL_Datetime as StatusLastChange,
                coalesce(TaskLog.TL_Status, 0) as Status,                
                TaskLog.TL_RefValue as RefValue,
                TaskLog.AD_ID as ActiveDeploymentInternalId,
                TaskLog.TD_ID as DefinitionInternalId
           from TaskLog
        where TaskLog.TL_ID = @taskLogInternalId";
        private Lazy<User> _user;
        private Lazy<Task> _task;

        internal UserTaskLog(int taskLogInternalId)
        {
            TaskLogInternalId = taskLogInternalId;
            using (var dataReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(TaskLogStatement, true, new DbIntParameter("taskLogInternalId", taskLogInternalId)))
            {
                if (dataReaderRow == null)
                {
                    throw new RecordNotFoundException();
                }
                FillFieldsFromDataReader(dataReaderRow);
            }
        }

        public int TaskLogInternalId { get; internal set; }

        public User User => _user.Value;

        public Task Task => _task.Value;

        public TaskStatus Status { get; protected set; }

        public DateTime? StatusLastChange { get; internal set; }

        internal int? RefValue { get; set; }

        /// <summary>
        /// Copy of the status as loaded; Status has a protected setter, so a derived type can
        /// change Status while this keeps the stored value.
        /// </summary>
        internal TaskStatus? StatusDb { get; set; }

        public int? ActiveDeploymentInternalId { get; private set; }

        public FormAnswer GetReadonlyFormAnswer()
        {
            FormAnswer result = null;
            var formDefinition = Task.GetFormDefinition();
            if (formDefinition != null)
            {
                if (RefValue != null)
                {
                    formDefinition.Answers.LoadItems();
                    // Loads every answer of the form definition and then picks the one whose id is
                    // RefValue; the result stays null when the task has no form definition or
                    // RefValue is null.
                    result = formDefinition.Answers.GetFormAnswer((int)RefValue);
                }
            }
            return result;
        }

        public HistoricalMonitoringAnswer GetMonitoring()
        {
            HistoricalMonitoringAnswer result = null;
            if (Task.GetMonitoringDefinition() != null)
            {
                if (RefValue != null)
                {
                    // Answers are loaded for the log's User, which is null when the user id is
                    // missing or no longer exists.
                    var historicalMonitoringAnswerCollection = new HistoricalMonitoringAnswerCollection(User);
                    historicalMonitoringAnswerCollection.LoadItems();
                    result = historicalMonitoringAnswerCollection.GetMonitoringAnswer((int)RefValue);
                }
            }
            return result;
        }

        private void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow)
        {
            TaskLogInternalId = dataReaderRow.GetIntValue("TaskLogId") ?? 0;
            RefValue = dataReaderRow.GetIntValue("RefValue");
            StatusLastChange = dataReaderRow.GetDateTimeValue("StatusLastChange");
            var userId = dataReaderRow.GetIntValue("UserId");
            // Resolved on first access: null when the column is null or User.CheckIfExists rejects
            // the id, so User may be null.
            _user = new Lazy<User>(() => userId != null && User.CheckIfExists((int)userId) ? new User((int)userId) : null);
            Status = (TaskStatus)(dataReaderRow.GetIntValue("Status") ?? 0);
            StatusDb = Status;
            ActiveDeploymentInternalId = dataReaderRow.GetIntValue("ActiveDeploymentInternalId");
            var customerId = dataReaderRow.GetIntValue("CustomerId");
            var customer = customerId != null && Customer.CheckIfExists((int)customerId) ? new Customer((int)customerId) : null;
            var definitionInternalId = dataReaderRow.GetIntValue("DefinitionInternalId") ?? 0;
            // Reading Task forces User first, because the Task is built from _user.Value, the
            // customer resolved above, and a definition id of 0 when the column is null.
            _task = new Lazy<Task>(() => new Task(_user.Value, customer, definitionInternalId));
        }
    }
}
