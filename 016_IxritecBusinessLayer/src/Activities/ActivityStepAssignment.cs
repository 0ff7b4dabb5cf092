using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Activities
{
    public abstract class ActivityStepAssignment : ActivityStep
    {
        /// <summary>
        /// Prepared statement that updates the activity step fulfillment status for an activity step to not completed (null).
        /// </summary>
        private const string MarkAsNotCompletedStatement = @"
          DELETE FROM AppointmentStepFulfillment
                 WHERE ASF_ID = @activityStepFulfillmentInternalId";

        /// <summary>
        /// Passing a null fulfillment identifier creates the step as not completed, and a value
        /// creates it as completed.
        /// </summary>
        protected ActivityStepAssignment(int activityStepInternalId, int activityStepAssignmentInternalId, int sequenceNumber, int? activityStepFulfillmentInternalId, CodelistItem costCenter)
        {
            CostCenter = costCenter;
            ActivityStepInternalId = activityStepInternalId;
            ActivityStepAssignmentInternalId = activityStepAssignmentInternalId;
            SequenceNumber = sequenceNumber;
            ActivityStepFulfillmentInternalId = activityStepFulfillmentInternalId;
            IsReadOnly = false;
        }

        /// <summary>
        /// Gets the internal identifier of the activity step assignment
        /// </summary>
        public int ActivityStepAssignmentInternalId { get; internal set; }

        /// <summary>
        /// Gets the internal identifier of the activity step
        /// </summary>
        internal int ActivityStepInternalId { get; }

        /// <summary>
        /// Gets the mandatory type of the activity step assignment
        /// </summary>
        public abstract ActivityStepAssignmentType Type { get; }

        /// <summary>
        /// Gets the cost center for the step assignment
        /// </summary>
        public override CodelistItem CostCenter { get; }

        /// <summary>
        /// Changes a completed activity step status to not completed.
        /// </summary>
        public override void MarkAsNotCompleted()
        {
            // Undoing requires an existing fulfillment record, because its identifier selects the
            // database row to delete.
            if (ActivityStepFulfillmentInternalId == null)
            {
                throw new System.InvalidOperationException("Cannot mark not completed activity step as not completed.");
            }

            // Completion is undone by deleting the fulfillment row rather than updating a status
            // column.
            DatabaseContext.Current.Database.ExecuteNonQuery(
                MarkAsNotCompletedStatement, true,
                new DbIntParameter("activityStepFulfillmentInternalId", ActivityStepFulfillmentInternalId));

            // The identifier is cleared only after the delete succeeds. If the query throws, the
            // step still reads as Completed.
            ActivityStepFulfillmentInternalId = null;
        }
    }
}
