/*
 * Represents an activity step assignment that points at an order template and can record the step
 * as done for one customer activity. The template is loaded on first access and then reused, built
 * with the cost center held by the base assignment. Completion generates a row id from the user's
 * device and writes one row to AppointmentStepFulfillment, with the template id in ORD_TID. The
 * new id is kept in ActivityStepFulfillmentInternalId, which is also what blocks a second
 * completion.
 */
using System;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Infrastructure.Database.IdGenerator;
using Ixritec.BusinessLayer.Users;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Documents.Orders;

namespace Ixritec.BusinessLayer.Activities
{
    public class ActivityStepAssignmentOfTypeOrderTemplate : ActivityStepAssignment
    {
        /// <summary>
        /// Fills only the five listed columns. Because ORD_TID is set, the row fails the
        /// all-columns-NULL test in ActivityStepCollectionFilterBuilder, so it never makes the step
        /// count as Completed under that builder.
        /// </summary>
        private const string MarkAsCompletedStatement = @"
         INSERT INTO AppointmentStepFulfillment
                (ASF_ID,
                 AS_ID,
                 APP_ID,
                 ASF_Created,
                 ORD_TID)
                values
                (@activityStepFulfillmentInternalId,
                 @activityStepInternalId,
                 @activityInternalId,
                 @dateCreated,
                 @orderTemplateInternalId)";

        /// <summary>
        /// Read only at completion time, to supply the activity id for the APP_ID column.
        /// </summary>
        private readonly CustomerActivity _activity;
        /// <summary>
        /// Used both to build the lazily loaded template and as the ORD_TID value of the
        /// fulfillment row.
        /// </summary>
        private readonly int _orderTemplateInternalId;

        private OrderTemplate _orderTemplate;

        /// <summary>
        /// A non-null activityStepFulfillmentInternalId passed here marks the assignment as already
        /// fulfilled, and MarkAsCompleted will then throw.
        /// </summary>
        internal ActivityStepAssignmentOfTypeOrderTemplate(int activityStepInternalId, 
                                                           int activityStepAssignmentInternalId,
                                                           int sequenceNumber,
                                                           int? activityStepFulfillmentInternalId,
                                                           CustomerActivity activity,
                                                           int orderTemplateInternalId,
                                                           CodelistItem costCenter) : base(activityStepInternalId,
                                                                                           activityStepAssignmentInternalId,
                                                                                           sequenceNumber,
                                                                                           activityStepFulfillmentInternalId,
                                                                                           costCenter)
        {
            _activity = activity;
            _orderTemplateInternalId = orderTemplateInternalId;
        }


        public OrderTemplate OrderTemplate
        {
            get
            {
                // Built once per instance; every later read returns the same object.
                if (_orderTemplate == null)
                {
                    _orderTemplate = new OrderTemplate(_orderTemplateInternalId,
                                                       CostCenter);
                }

                return _orderTemplate;
            }
        }

        public override ActivityStepAssignmentType Type => ActivityStepAssignmentType.OrderTemplate;

        /// <summary>
        /// Throws InvalidOperationException when a fulfillment id is already known, so each
        /// instance inserts at most one row.
        /// </summary>
        public override void MarkAsCompleted(User user)
        {
            if (ActivityStepFulfillmentInternalId.HasValue == true)
            {
                throw new InvalidOperationException("Cannot mark completed activity step as completed.");
            }

            DatabaseIdGenerator idGenerator = new DatabaseIdGenerator(user.Device);
            // The id is stored before the insert because the statement takes it as ASF_ID; from
            // here on the guard above rejects any further call on this instance.
            ActivityStepFulfillmentInternalId = idGenerator.GenerateTabId(DatabaseTable.ActivityStepFulfillment);
            DatabaseContext.Current.Database.ExecuteNonQuery(MarkAsCompletedStatement,
                                                               true,
                                                               new DbIntParameter("activityStepFulfillmentInternalId", ActivityStepFulfillmentInternalId),
                                                               new DbIntParameter("activityStepInternalId", ActivityStepInternalId),
                                                               new DbIntParameter("activityInternalId", _activity.GetActivityInternalId()),
                                                               new DbDateTimeParameter("dateCreated", CurrentDateTime.Instance.Get()),
                                                               new DbIntParameter("orderTemplateInternalId", _orderTemplateInternalId));

        }
    }
}
