/*
 * Loads one step-assignment row and turns it into the ActivityStepAssignment subclass that matches
 * which definition column is set. A single query reads the assignment and its step's cost center.
 * Through a left join it also reads any fulfillment row recorded for the given activity, so the
 * result also tells whether the step is already completed for that activity. CreateAssignment then
 * checks the typed id columns in a fixed order and builds the first type it finds. Every subclass
 * receives the shared step, assignment, sequence, fulfillment and cost-center values plus the
 * activity.
 */
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Infrastructure.Database;

namespace Ixritec.BusinessLayer.Activities
{
   /// <summary>
   /// Holds no state; CreateAssignment depends only on its arguments and the current database
   /// context.
   /// </summary>
   internal class ActivityStepAssignmentFactory
   {
      #region Constants
      /// <summary>
      /// The left outer join keeps the assignment even when the activity has no fulfillment for it;
      /// ActivityStepFulfillmentInternalId and BookingSheetOrderHeaderInternalId then come back
      /// NULL. A fulfillment joins when it belongs to the same step and the given activity and
      /// shares any one set id column with the assignment. The inner join to AppointmentStep means
      /// an assignment whose step row is missing yields no row at all.
      /// </summary>
      private const string SelectStatement =
@"
         SELECT AppointmentStepAssignment.ASA_ID as ActivityStepAssignmentInternalId,
                AppointmentStepAssignment.FRM_ID as FormInternalId,
                AppointmentStepAssignment.TD_ID as TaskInternalId,
                AppointmentStepAssignment.ORD_TID as OrderTemplateInternalId,
                AppointmentStepAssignment.MTD_ID as MonitoringInternalId,
                AppointmentStepAssignment.PLG_ID as PlanogramInternalId,
                AppointmentStepAssignment.BS_ID as BookingSheetInternalId,
                AppointmentStepAssignment.SFD_ID as SalesFolderInternalId,
                AppointmentStepAssignment.ASA_SeqNo as SequenceNumber,
                AppointmentStepFulfillment.ASF_ID as ActivityStepFulfillmentInternalId,
                AppointmentStepFulfillment.BSOH_ID as BookingSheetOrderHeaderInternalId,
                AppointmentStep.AS_CostCenter as CostCenter
         FROM AppointmentStepAssignment
         LEFT OUTER JOIN AppointmentStepFulfillment
              ON     AppointmentStepAssignment.AS_ID = AppointmentStepFulfillment.AS_ID
                 AND (   AppointmentStepAssignment.FRM_ID = AppointmentStepFulfillment.FRM_ID
                      OR AppointmentStepAssignment.TD_ID = AppointmentStepFulfillment.TD_ID
                      OR AppointmentStepAssignment.ORD_TID = AppointmentStepFulfillment.ORD_TID
                      OR AppointmentStepAssignment.MTD_ID = AppointmentStepFulfillment.MTD_ID
                      OR AppointmentStepAssignment.PLG_ID = AppointmentStepFulfillment.PLG_ID
                      OR AppointmentStepAssignment.BS_ID = AppointmentStepFulfillment.BS_ID
                      OR AppointmentStepAssignment.SFD_ID = AppointmentStepFulfillment.SFD_ID)
                 AND AppointmentStepFulfillment.APP_ID = @activityInternalId
         JOIN AppointmentStep
               on AppointmentStepAssignment.AS_ID = AppointmentStep.AS_ID
         WHERE AppointmentStepAssignment.ASA_ID = @activityStepAssignmentInternalId";
      #endregion

      #region internal Methods
      /// <summary>
      /// Builds the assignment with id activityStepAssignmentInternalId as seen from the given
      /// activity. activityStepInternalId takes no part in the query and is only passed on to the
      /// constructed object, so the caller must supply the step the assignment actually belongs to.
      /// </summary>
      internal ActivityStepAssignment CreateAssignment(int activityStepInternalId, 
                                                       int activityStepAssignmentInternalId, 
                                                       CustomerActivity activity)
      {
         ActivityStepAssignment assignment;
         // The activity id only narrows the joined fulfillment, while the assignment id selects
         // the row; the row object is disposed when the block ends.
         using (var row = DatabaseContext.Current.Database.ExecuteQueryTopOne(
                 SelectStatement,
                 cacheCommand: true,
                 parameters: new DbParameter[]{
                                new DbIntParameter("activityStepAssignmentInternalId", activityStepAssignmentInternalId),
                                new DbIntParameter("activityInternalId", activity.GetActivityInternalId())}))
         {
            var formInternalId = row.GetIntValue("FormInternalId");
            // AS_CostCenter is read from the step, not the assignment, so all assignments of one
            // step get the same cost center.
            var costCenterInternalId = row.GetIntValue("CostCenter");
            // Null here means no fulfillment exists for this activity, so the step is not yet
            // completed; each subclass receives the value as it is.
            var activityStepFulfillmentInternalId = row.GetIntValue("ActivityStepFulfillmentInternalId");
            // The sequence number is required: reading Value on a null result throws
            // InvalidOperationException.
            var sequenceNumber = row.GetIntValue("SequenceNumber").Value;
		      // The cost center is optional; a missing value yields a null CodelistItem and no
		      // lookup is made.
		      CodelistItem costCenter = costCenterInternalId.HasValue ? CodelistItemCollection.GetCodelistItem(CodelistItemId.CostCenter, costCenterInternalId.Value) : null;
            // The type is chosen by the first set column in the order form, task, order template,
            // monitoring, planogram, booking sheet, sales folder, and later columns are not read
            // once one matches. For example, a row with FRM_ID and TD_ID null and ORD_TID 12
            // becomes an ActivityStepAssignmentOfTypeOrderTemplate for template 12.
            if (formInternalId.HasValue)
            {
               assignment = new ActivityStepAssignmentOfTypeForm(activityStepInternalId,
                                                                 activityStepAssignmentInternalId,
                                                                 sequenceNumber,
                                                                 activityStepFulfillmentInternalId,
                                                                 activity,
                                                                 formInternalId.Value,
                                                                 costCenter);
            }
            else
            {
               var taskInternalId = row.GetIntValue("TaskInternalId");
               if (taskInternalId.HasValue)
               {
                  assignment = new ActivityStepAssignmentOfTypeTask(activityStepInternalId,
                                                                    activityStepAssignmentInternalId,
                                                                    sequenceNumber,
                                                                    activityStepFulfillmentInternalId,
                                                                    activity,
                                                                    taskInternalId.Value,
                                                                    costCenter);
               }
               else
               {
                  var orderTemplateInternalId = row.GetIntValue("OrderTemplateInternalId");
                  if (orderTemplateInternalId.HasValue)
                  {
                     assignment = new ActivityStepAssignmentOfTypeOrderTemplate(activityStepInternalId,
                                                                                activityStepAssignmentInternalId,
                                                                                sequenceNumber,
                                                                                activityStepFulfillmentInternalId,
                                                                                activity,
                                                                                orderTemplateInternalId.Value,
                                                                                costCenter);
                  }
                  else
                  {
                     var monitoringInternalId = row.GetIntValue("MonitoringInternalId");
                     if (monitoringInternalId.HasValue)
                     {
                        assignment = new ActivityStepAssignmentOfTypeMonitoring(activityStepInternalId,
                                                                                activityStepAssignmentInternalId,
                                                                                sequenceNumber,
                                                                                activityStepFulfillmentInternalId,
                                                                                activity,
                                                                                monitoringInternalId.Value,
                                                                                costCenter);
                     }
                     else
                     {
                        var planogramInternalId = row.GetIntValue("PlanogramInternalId");
                        if (planogramInternalId.HasValue)
                        {
                           assignment = new ActivityStepAssignmentOfTypePlanogram(activityStepInternalId,
                                                                                  activityStepAssignmentInternalId,
                                                                                  sequenceNumber,
                                                                                  activityStepFulfillmentInternalId,
                                                                                  activity,
                                                                                  planogramInternalId.Value,
                                                                                  costCenter);
                        }
                        else
                        {
                           var bookingSheetInternalId = row.GetIntValue("BookingSheetInternalId");
                           // The order header id comes from the joined fulfillment and may be
                           // null; it is read before the check but only the booking sheet type
                           // uses it.
                           var bookingSheetOrderHeaderInternalId = row.GetIntValue("BookingSheetOrderHeaderInternalId");
                           if (bookingSheetInternalId.HasValue)
                           {
                              // Only this type also receives the order header id, which its
                              // BookingSheetOrder property later uses to load the order.
                              assignment = new ActivityStepAssignmentOfTypeBookingSheet(activityStepInternalId,
                                                                                        activityStepAssignmentInternalId,
                                                                                        sequenceNumber,
                                                                                        activityStepFulfillmentInternalId,
                                                                                        activity,
                                                                                        bookingSheetInternalId.Value,
                                                                                        bookingSheetOrderHeaderInternalId,
                                                                                        costCenter);
                           }
                           else
                           {
                              var salesFolderInternalId = row.GetIntValue("SalesFolderInternalId");
                              if (salesFolderInternalId.HasValue)
                              {
                                 assignment = new ActivityStepAssignmentOfTypeSalesFolder(activityStepInternalId,
                                                                                          activityStepAssignmentInternalId,
                                                                                          sequenceNumber,
                                                                                          activityStepFulfillmentInternalId,
                                                                                          activity,
                                                                                          salesFolderInternalId.Value,
                                                                                          costCenter);
                              }
                              else
                              {
                                 // A row with none of the seven typed columns set cannot be mapped
                                 // to any assignment type, so it is reported as a missing record.
                                 throw new RecordNotFoundException();
                              }
                           }
                        }
                     }
                  }
               }
            }
         }
         // Every path that does not throw assigns the variable inside the using block, so it is
         // always set here.
         return assignment;
      }
      #endregion
   }
}
