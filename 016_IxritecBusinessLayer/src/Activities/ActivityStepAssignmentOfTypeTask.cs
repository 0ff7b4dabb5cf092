/*
 * Links an activity step to a task and ties cost center tracking and step fulfillment to it. Every
 * read of the Task property builds a fresh Task from the activity's user and customer, the task id
 * and the cost center, so callers needing one consistent instance read it once. MarkAsInUse
 * changes cost center tracking only for tasks that have no monitoring, form or booking sheet
 * definition for the activity. MarkAsCompleted first looks for an existing fulfillment row for the
 * same step, activity and task and reuses its id. It generates an id and inserts a row only when
 * the lookup returns no value.
 */
using System;
using System.Linq;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Infrastructure.Database.IdGenerator;
using Ixritec.BusinessLayer.Users;
using Ixritec.BusinessLayer.Tasks;
using Ixritec.BusinessLayer.Codelists;

namespace Ixritec.BusinessLayer.Activities
{
    public class ActivityStepAssignmentOfTypeTask : ActivityStepAssignment
    {
        private const string MarkAsCompletedStatement = @"
         INSERT INTO AppointmentStepFulfillment
                (ASF_ID,
                 AS_ID,
                 APP_ID,
                 ASF_Created,
                 TD_ID)
                values
                (@activityStepFulfillmentInternalId,
                 @activityStepInternalId,
                 @activityInternalId,
                 @dateCreated,
                 @taskInternalId)";

        /// <summary>
        /// Looks up a fulfillment row already written for this step, activity and task;
        /// MarkAsCompleted uses the result to avoid inserting a second one.
        /// </summary>
        private const string FulfillmentIdStatement = @"
         select AppointmentStepFulfillment.ASF_ID
           from AppointmentStepFulfillment
          where AppointmentStepFulfillment.AS_ID = @activityStepInternalId
            and AppointmentStepFulfillment.APP_ID = @activityInternalId
            and AppointmentStepFulfillment.TD_ID = @taskInternalId";

        private readonly CustomerActivity _activity;
        private readonly int _taskInternalId;

        internal ActivityStepAssignmentOfTypeTask(int activityStepInternalId, 
                                                  int activityStepAssignmentInternalId,
                                                  int sequenceNumber,
                                                  int? activityStepFulfillmentInternalId,
                                                  CustomerActivity activity,
                                                  int taskInternalId,
                                                  CodelistItem costCenter) : base(activityStepInternalId,
                                                                                  activityStepAssignmentInternalId,
                                                                                  sequenceNumber,
                                                                                  activityStepFulfillmentInternalId,
                                                                                  costCenter)
        {
            _activity = activity;
            _taskInternalId = taskInternalId;
        }
        /// <summary>
        /// Not cached: each read constructs a new Task.
        /// </summary>
        public Task Task => new Task(_activity.User,
                                     _activity.Customer,
                                     _taskInternalId,
                                     CostCenter);

        public override ActivityStepAssignmentType Type => ActivityStepAssignmentType.Task;

        public override void MarkAsInUse()
        {
            // Read once so that the three definition checks and the cost center below all work on
            // the same Task object.
            Task task = Task;
            // set cost center tracking only if task is not based on monitoring, form or booking sheet template
            if (task.GetMonitoringDefinition(_activity) == null
                && task.GetFormDefinition(_activity) == null
                && task.GetBookingSheetDefinition(_activity) == null)
            {
                // The task's own cost center wins, and the assignment's CostCenter is used only
                // when the task's is null. Example: with task cost center A and assignment cost
                // center B, A is tracked; a task with none tracks B.
                CostCentersContext.Current.CostCenterTracking.ChangeTracking(task.CostCenter ?? CostCenter,
                                                                             _activity);
            }
        }

        public override void MarkAsCompleted(User user)
        {
            // A fulfillment id set by the constructor or by an earlier call makes this throw, even
            // though a matching database row would otherwise be reused.
            if (ActivityStepFulfillmentInternalId.HasValue == true)
            {
                throw new InvalidOperationException("Cannot mark completed activity step as completed.");
            }

            // A result with a value is adopted as this assignment's fulfillment id, and the insert
            // below is skipped.
            ActivityStepFulfillmentInternalId = DatabaseContext.Current.Database.ExecuteScalar<int?>(FulfillmentIdStatement, 
                                                                                                   true,
                                                                                                   new DbIntParameter("activityStepInternalId", ActivityStepInternalId),
                                                                                                   new DbIntParameter("activityInternalId", _activity.GetActivityInternalId()),
                                                                                                   new DbIntParameter("taskInternalId", _taskInternalId));
            // Reached only when the lookup gave no value: generate a device-based id and insert
            // the row with the task id in TD_ID.
            if (ActivityStepFulfillmentInternalId.HasValue == false)
            {
                DatabaseIdGenerator idGenerator = new DatabaseIdGenerator(user.Device);
                ActivityStepFulfillmentInternalId = idGenerator.GenerateTabId(DatabaseTable.ActivityStepFulfillment);

                DatabaseContext.Current.Database.ExecuteNonQuery(MarkAsCompletedStatement, 
                                                                   true,
                                                                   new DbIntParameter("activityStepFulfillmentInternalId", ActivityStepFulfillmentInternalId),
                                                                   new DbIntParameter("activityStepInternalId", ActivityStepInternalId),
                                                                   new DbIntParameter("activityInternalId", _activity.GetActivityInternalId()),
                                                                   new DbDateTimeParameter("dateCreated", CurrentDateTime.Instance.Get()),
                                                                   new DbIntParameter("taskInternalId", _taskInternalId));
            }
        }
    }
}
