/*
 * Represents a step assignment whose work item is a form definition. Completion is recorded by
 * inserting one AppointmentStepFulfillment row that links the step, the activity and the form. The
 * new fulfillment id is kept on the assignment, so further completion attempts on the same object
 * are refused.
 */
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Infrastructure.Database.IdGenerator;
using Ixritec.BusinessLayer.Forms;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Users;
using Ixritec.BusinessLayer.Infrastructure.Database;

namespace Ixritec.BusinessLayer.Activities
{
   public class ActivityStepAssignmentOfTypeForm : ActivityStepAssignment
   {
      #region Constants
      /// <summary>
      /// Fills only the form column among the typed ids, which is the column that
      /// CompletedCondition and the factory join match for this type.
      /// </summary>
      private const string MarkAsCompletedStatement =
@"
         INSERT INTO AppointmentStepFulfillment
                (ASF_ID,
                 AS_ID,
                 APP_ID,
                 ASF_Created,
                 FRM_ID)
                values
                (@activityStepFulfillmentInternalId,
                 @activityStepInternalId,
                 @activityInternalId,
                 @dateCreated,
                 @formInternalId)";
      #endregion

      #region Properties
      /// <summary>
      /// Created on first access with the activity's user and customer and the step's cost center,
      /// then reused.
      /// </summary>
      public FormDefinition Form
      {
         get
         {
            if (_form == null)
            {
               _form = new FormDefinition(_formInternalId, _activity.User, _activity, _activity.Customer, false, this.CostCenter);
            }
            return _form;
         }
      }
      #endregion
 
      #region Constructor
      internal ActivityStepAssignmentOfTypeForm(int activityStepInternalId,
                                                int activityStepAssignmentInternalId, 
                                                int sequenceNumber,
                                                int? activityStepFulfillmentInternalId,
                                                CustomerActivity activity, 
                                                int formInternalId,
                                                CodelistItem costCenter)
                                    : base(activityStepInternalId,
                                           activityStepAssignmentInternalId,
                                           sequenceNumber,
                                           activityStepFulfillmentInternalId,
                                           costCenter)
      {
         _activity = activity;
         _formInternalId = formInternalId;
      }
      #endregion

      #region Public Methods
      public override ActivityStepAssignmentType Type
      {
         get { return ActivityStepAssignmentType.Form; }
      }

      /// <summary>
      /// No existing fulfillment row is looked up in the database; only the id already held on this
      /// object decides whether the step counts as completed.
      /// </summary>
      public override void MarkAsCompleted(User user)
      {
         if (this.ActivityStepFulfillmentInternalId.HasValue)
         {
            // A second call on the same object fails here because the first call set the
            // fulfillment id.
            throw new System.InvalidOperationException("Cannot mark completed activity step as completed.");
         }

         var idGenerator = new DatabaseIdGenerator(user.Device);
         // The id is assigned before the insert so that the same value is written to the row and
         // kept on the object.
         this.ActivityStepFulfillmentInternalId = idGenerator.GenerateTabId(Infrastructure.Database.IdGenerator.DatabaseTable.ActivityStepFulfillment);

         DatabaseContext.Current.Database.ExecuteNonQuery(MarkAsCompletedStatement,
                                                          cacheCommand: true,
                                                          parameters: new DbParameter[]{
                                                             new DbIntParameter("activityStepFulfillmentInternalId", this.ActivityStepFulfillmentInternalId),
                                                             new DbIntParameter("activityStepInternalId", this.ActivityStepInternalId),
                                                             new DbIntParameter("activityInternalId", this._activity.GetActivityInternalId()),
                                                             new DbDateTimeParameter("dateCreated", CurrentDateTime.Instance.Get()),
                                                             new DbIntParameter("formInternalId", this._formInternalId)});
      }
      #endregion

      #region Fields
      private readonly CustomerActivity _activity;
      /// <summary>
      /// Id of the linked form definition, passed to FormDefinition and written to FRM_ID.
      /// </summary>
      private readonly int _formInternalId;
      private FormDefinition _form;
      #endregion      
   }
}
