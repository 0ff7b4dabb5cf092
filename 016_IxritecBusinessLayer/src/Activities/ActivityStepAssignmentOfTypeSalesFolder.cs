/*
 * Links an activity step to a sales folder document and records the step's fulfillment for a
 * customer activity. On first read the document is constructed from its id alone, then cached in
 * the instance. MarkAsCompleted can succeed only once: it throws if a fulfillment id is already
 * known. Otherwise it generates an id through a device-bound DatabaseIdGenerator, stores it in
 * ActivityStepFulfillmentInternalId and inserts a row into AppointmentStepFulfillment carrying the
 * document id in SFD_ID.
 */
using System;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Infrastructure.Database.IdGenerator;
using Ixritec.BusinessLayer.Users;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.SalesFolder;

namespace Ixritec.BusinessLayer.Activities
{
    public class ActivityStepAssignmentOfTypeSalesFolder : ActivityStepAssignment
    {
        /// <summary>
        /// The row carries SFD_ID, so the status conditions in ActivityStepCollectionFilterBuilder,
        /// which need SFD_ID to be NULL, do not count it.
        /// </summary>
        private const string MarkAsCompletedStatement = @"
         INSERT INTO AppointmentStepFulfillment
                (ASF_ID,
                 AS_ID,
                 APP_ID,
                 ASF_Created,
                 SFD_ID)
                values
                (@activityStepFulfillmentInternalId,
                 @activityStepInternalId,
                 @activityInternalId,
                 @dateCreated,
                 @salesFolderDocumentInternalId)";

        /// <summary>
        /// Needed only at completion time, to read the activity id for the APP_ID column.
        /// </summary>
        private readonly CustomerActivity _activity;
        private readonly int _salesFolderDocumentInternalId;

        private SalesFolderDocument _salesFolderDocument;

        /// <summary>
        /// The cost center goes only to the base class. A non-null fulfillment id makes the
        /// assignment count as already completed.
        /// </summary>
        internal ActivityStepAssignmentOfTypeSalesFolder(int activityStepInternalId, 
                                                         int activityStepAssignmentInternalId,
                                                         int sequenceNumber,
                                                         int? activityStepFulfillmentInternalId,
                                                         CustomerActivity activity,
                                                         int salesFolderDocumentInternalId,
                                                         CodelistItem costCenter) : base(activityStepInternalId,
                                                                                         activityStepAssignmentInternalId,
                                                                                         sequenceNumber,
                                                                                         activityStepFulfillmentInternalId,
                                                                                         costCenter)
        {
            _activity = activity;
            _salesFolderDocumentInternalId = salesFolderDocumentInternalId;
        }

        public SalesFolderDocument SalesFolderDocument
        {
            get
            {
                if (_salesFolderDocument == null)
                {
                    // Only the id is passed; neither the activity nor the cost center is involved
                    // in loading the document.
                    _salesFolderDocument = new SalesFolderDocument(_salesFolderDocumentInternalId);
                }

                return _salesFolderDocument;
            }
        }

        public override ActivityStepAssignmentType Type => ActivityStepAssignmentType.SalesFolderDocument;

        /// <summary>
        /// Example: an instance created with a null fulfillment id gets a new id and one inserted
        /// row on the first call; a second call throws InvalidOperationException.
        /// </summary>
        public override void MarkAsCompleted(User user)
        {
            if (ActivityStepFulfillmentInternalId.HasValue == true)
            {
                throw new InvalidOperationException("Cannot mark completed activity step as completed.");
            }

            DatabaseIdGenerator idGenerator = new DatabaseIdGenerator(user.Device);
            // Stored before the insert because it is the ASF_ID parameter, and so that later calls
            // hit the guard above.
            ActivityStepFulfillmentInternalId = idGenerator.GenerateTabId(DatabaseTable.ActivityStepFulfillment);
            DatabaseContext.Current.Database.ExecuteNonQuery(MarkAsCompletedStatement,
                                                               true,
                                                               new DbIntParameter("activityStepFulfillmentInternalId", ActivityStepFulfillmentInternalId),
                                                               new DbIntParameter("activityStepInternalId", ActivityStepInternalId),
                                                               new DbIntParameter("activityInternalId", _activity.GetActivityInternalId()),
                                                               new DbDateTimeParameter("dateCreated", CurrentDateTime.Instance.Get()),
                                                               new DbIntParameter("salesFolderDocumentInternalId", _salesFolderDocumentInternalId));

        }
    }
}
