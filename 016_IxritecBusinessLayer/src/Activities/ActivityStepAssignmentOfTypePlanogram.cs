/*
 * Links an activity step to a planogram and records its fulfillment for a customer activity. The
 * planogram is created on first read from its id and the owning activity, then cached. MarkAsInUse
 * hands the base assignment's cost center and the activity to the shared cost center tracking,
 * with no further condition. MarkAsCompleted generates a fulfillment id from the user's device and
 * keeps it in ActivityStepFulfillmentInternalId. It then inserts a row into
 * AppointmentStepFulfillment with the planogram id in PLG_ID. A fulfillment id that is already
 * known makes it throw instead.
 */
using System;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Infrastructure.Database.IdGenerator;
using Ixritec.BusinessLayer.Users;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Planograms;

namespace Ixritec.BusinessLayer.Activities
{
    public class ActivityStepAssignmentOfTypePlanogram : ActivityStepAssignment
    {
        /// <summary>
        /// Sets PLG_ID, so under ActivityStepCollectionFilterBuilder's conditions, which require
        /// PLG_ID to be NULL, this row does not mark the step as completed.
        /// </summary>
        private const string MarkAsCompletedStatement = @"
         INSERT INTO AppointmentStepFulfillment
                (ASF_ID,
                 AS_ID,
                 APP_ID,
                 ASF_Created,
                 PLG_ID)
                values
                (@activityStepFulfillmentInternalId,
                 @activityStepInternalId,
                 @activityInternalId,
                 @dateCreated,
                 @planogramInternalId)";

        /// <summary>
        /// Used to build the planogram, as the tracking target in MarkAsInUse and as the source of
        /// the APP_ID value.
        /// </summary>
        private readonly CustomerActivity _activity;
        private readonly int _planogramInternalId;
        private readonly CodelistItem _costCenter;
        private Planogram _planogram;

        /// <summary>
        /// Passing a fulfillment id means the step was already fulfilled; MarkAsCompleted then
        /// refuses to run.
        /// </summary>
        internal ActivityStepAssignmentOfTypePlanogram(int activityStepInternalId,
                                                       int activityStepAssignmentInternalId,
                                                       int sequenceNumber,
                                                       int? activityStepFulfillmentInternalId,
                                                       CustomerActivity activity,
                                                       int planogramInternalId,
                                                       CodelistItem costCenter) : base(activityStepInternalId,
                                                                                       activityStepAssignmentInternalId,
                                                                                       sequenceNumber,
                                                                                       activityStepFulfillmentInternalId,
                                                                                       costCenter)
        {
            _activity = activity;
            _planogramInternalId = planogramInternalId;
            _costCenter = costCenter;
        }

        public Planogram Planogram
        {
            get  
            {
                if (_planogram == null)
                {
                    // Unlike the order template and task assignments, the planogram receives the
                    // activity rather than a cost center.
                    _planogram = new Planogram(_planogramInternalId,
                                               _activity);
                }

                return _planogram;
            }
        }

        public override ActivityStepAssignmentType Type => ActivityStepAssignmentType.Planogram;

        /// <summary>
        /// Passes this assignment's cost center and the activity to ChangeTracking on every call,
        /// whatever the planogram contains.
        /// </summary>
        public override void MarkAsInUse()
        {
            CostCentersContext.Current.CostCenterTracking.ChangeTracking(CostCenter,
                                                                         _activity);
        }

        public override void MarkAsCompleted(User user)
        {
            // A second call on the same instance lands here, because the previous call stored the
            // generated id.
            if (ActivityStepFulfillmentInternalId.HasValue == true)
            {
                throw new InvalidOperationException("Cannot mark completed activity step as completed.");
            }

            DatabaseIdGenerator idGenerator = new DatabaseIdGenerator(user.Device);
            // Assigned before the insert because it is the ASF_ID value; once set, the guard above
            // blocks repeat calls.
            ActivityStepFulfillmentInternalId = idGenerator.GenerateTabId(DatabaseTable.ActivityStepFulfillment);
            DatabaseContext.Current.Database.ExecuteNonQuery(MarkAsCompletedStatement,
                                                               true,
                                                               new DbIntParameter("activityStepFulfillmentInternalId", ActivityStepFulfillmentInternalId),
                                                               new DbIntParameter("activityStepInternalId", ActivityStepInternalId),
                                                               new DbIntParameter("activityInternalId", _activity.GetActivityInternalId()),
                                                               new DbDateTimeParameter("dateCreated", CurrentDateTime.Instance.Get()),
                                                               new DbIntParameter("planogramInternalId", _planogramInternalId));

        }
    }
}
