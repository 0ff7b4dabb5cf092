/*
 * Represents a step assignment whose work item is a monitoring definition. To complete the step,
 * it first checks whether a fulfillment row for this step, activity and monitoring already exists
 * in the database, and adopts that row's id if so. Only when none is found does it generate an id
 * and insert a new row. The resulting id is kept on the assignment, and later completion checks
 * read it from there.
 */
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Infrastructure.Database.IdGenerator;
using Ixritec.BusinessLayer.Monitorings;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.Activities
{
   public class ActivityStepAssignmentOfTypeMonitoring : ActivityStepAssignment
   {
      #region Constants
      /// <summary>
      /// Same shape as the form insert, but fills MTD_ID instead of FRM_ID.
      /// </summary>
      private const string MarkAsCompletedStatement =
@"
         INSERT INTO AppointmentStepFulfillment
                (ASF_ID,
                 AS_ID,
                 APP_ID,
                 ASF_Created,
                 MTD_ID)
                values
                (@activityStepFulfillmentInternalId,
                 @activityStepInternalId,
                 @activityInternalId,
                 @dateCreated,
                 @monitoringInternalId)";

      /// <summary>
      /// Looks up an existing fulfillment by step, activity and monitoring id, so MarkAsCompleted
      /// can reuse a row that exists in the database although this object held no fulfillment id.
      /// </summary>
      private const string FulfillmentIdStatement =
@"
         select AppointmentStepFulfillment.ASF_ID
           from AppointmentStepFulfillment
          where AppointmentStepFulfillment.AS_ID = @activityStepInternalId
            and AppointmentStepFulfillment.APP_ID = @activityInternalId
            and AppointmentStepFulfillment.MTD_ID = @monitoringInternalId";
      #endregion

      #region Properties
      /// <summary>
      /// Built on first access from the monitoring id, the activity and the step's cost center,
      /// then cached in _monitoring.
      /// </summary>
      public MonitoringDefinition Monitoring
      {
         get 
         {
            if (_monitoring == null)
            {
               _monitoring = new MonitoringDefinition(_monitoringInternalId, _activity, this.CostCenter);
            }

            return _monitoring;
         }
      }
      #endregion

      #region Constructor
      internal ActivityStepAssignmentOfTypeMonitoring(int activityStepInternalId,
                                                      int activityStepAssignmentInternalId,
                                                      int sequenceNumber,
                                                      int? activityStepFulfillmentInternalId,
                                                      CustomerActivity activity,
                                                      int monitoringInternalId,
                                                      CodelistItem costCenter)
                                          : base(activityStepInternalId,
                                                 activityStepAssignmentInternalId,
                                                 sequenceNumber,
                                                 activityStepFulfillmentInternalId,
                                                 costCenter)
      {
         _activity = activity;
         _monitoringInternalId = monitoringInternalId;
      }
      #endregion

      #region Public Methods
      public override ActivityStepAssignmentType Type
      {
         get { return ActivityStepAssignmentType.Monitoring; }
      }

      public override void MarkAsCompleted(User user)
      {
         // The in-memory id is checked first, so an object that already holds a fulfillment id
         // throws without touching the database.
         if (this.ActivityStepFulfillmentInternalId.HasValue)
         {
            throw new System.InvalidOperationException("Cannot mark completed activity step as completed.");
         }

         // When the lookup yields no value, the id stays null and the insert branch below runs.
         this.ActivityStepFulfillmentInternalId = DatabaseContext.Current.Database.ExecuteScalar<int?>(FulfillmentIdStatement,
                                                                                                       cacheCommand: true,
                                                                                                       parameters: new DbParameter[]{
                                                                                                          new DbIntParameter("activityStepInternalId", this.ActivityStepInternalId),
                                                                                                          new DbIntParameter("activityInternalId", this._activity.GetActivityInternalId()),
                                                                                                          new DbIntParameter("monitoringInternalId", this._monitoringInternalId)});

         // For example, if a row with ASF_ID 40 already exists for this step, activity and
         // monitoring, the id becomes 40 and nothing is inserted; otherwise a new id is generated.
         if (this.ActivityStepFulfillmentInternalId.HasValue == false)
         {
            // Id generation is tied to the user's device, as in the other assignment types.
            var idGenerator = new DatabaseIdGenerator(user.Device);
            this.ActivityStepFulfillmentInternalId = idGenerator.GenerateTabId(Infrastructure.Database.IdGenerator.DatabaseTable.ActivityStepFulfillment);

            // Writes the monitoring id into MTD_ID, the column that the completion filters and the
            // factory join use to match this type.
            DatabaseContext.Current.Database.ExecuteNonQuery(MarkAsCompletedStatement,
                                                             cacheCommand: true,
                                                             parameters: new DbParameter[]{
                                                                new DbIntParameter("activityStepFulfillmentInternalId", this.ActivityStepFulfillmentInternalId),
                                                                new DbIntParameter("activityStepInternalId", this.ActivityStepInternalId),
                                                                new DbIntParameter("activityInternalId", this._activity.GetActivityInternalId()),
                                                                new DbDateTimeParameter("dateCreated", CurrentDateTime.Instance.Get()),
                                                                new DbIntParameter("monitoringInternalId", this._monitoringInternalId)});
         }
      }
      #endregion

      #region Fields
      private readonly CustomerActivity _activity;
      /// <summary>
      /// Used both to build the Monitoring property and as the key of the fulfillment lookup and
      /// insert.
      /// </summary>
      private readonly int _monitoringInternalId;
      private MonitoringDefinition _monitoring;
      #endregion      
   }
}
