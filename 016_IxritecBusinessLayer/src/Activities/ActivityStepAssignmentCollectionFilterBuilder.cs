/*
 * Builds the SQL filter fragments that narrow a query over AppointmentStepAssignment rows. The
 * definition-type filters are added at once as fixed conditions. The completion-status filter is
 * only remembered until SetFilterParamters supplies the activity whose internal id its EXISTS
 * subqueries need. A caller therefore sets the status first and then calls SetFilterParamters
 * before the collected filters are used; without that call the status has no effect.
 */
using System.Collections.Generic;

using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Infrastructure.Database.AdditionalObjects.Tables;

namespace Ixritec.BusinessLayer.Activities
{
   public class ActivityStepAssignmentCollectionFilterBuilder : BusinessObjectCollectionFilterBuilder
   {
      #region Public Methods
      /// <summary>
      /// Only records the status and adds no filter here, because the condition depends on an
      /// activity that is not known yet. A later call replaces an earlier status.
      /// </summary>
      public void FilterActivityStepAssignmentsWithStatus(ActivityStepStatus status)
      {
         _statusForFilterActivityStepAssignmentsWithStatus = status;
      }

      public void FilterActivityStepAssignmentToFormDefinition()
      {
         AddFilter(new Filter(ToFormDefinitionCondition));
      }

      public void FilterActivityStepAssignmentToMonitoringDefinition()
      {
         AddFilter(new Filter(ToMonitoringDefinitionCondition));
      }

      /// <summary>
      /// Adds two filters: the MTD_ID is not null condition, and a full-text monitoring-definition
      /// filter built for the search text with the assignment's MTD_ID column passed to it.
      /// </summary>
      public void FilterActivityStepAssignmentToMonitoringDefinition(string search)
      {
         FilterActivityStepAssignmentToMonitoringDefinition();
         var defFilter = new FullTextSearchMonitoringDefinition();
         AddFilter(defFilter.GetFilter(search, "AppointmentStepAssignment.MTD_ID"));
      }
      #endregion

      /// <summary>
      /// Turns the stored status into a filter bound to the given activity's internal id. Completed
      /// and NotCompleted each add one condition, while no status or any other status value adds
      /// nothing. Every call appends again, so calling it twice adds the same condition twice.
      /// </summary>
      internal void SetFilterParamters(CustomerActivity activity)
      {
         if (_statusForFilterActivityStepAssignmentsWithStatus.HasValue)
         {
            if (_statusForFilterActivityStepAssignmentsWithStatus == ActivityStepStatus.Completed)
            {
               var parameters = new List<DbParameter>()
                                {
                                   new DbIntParameter("appIdCompleted", activity.ActivityInternalId)
                                };
               AddFilter(new Filter(CompletedCondition, parameters.ToArray()));
            }
            else if (_statusForFilterActivityStepAssignmentsWithStatus == ActivityStepStatus.NotCompleted)
            {
               var parameters = new List<DbParameter>()
                                {
                                   new DbIntParameter("appIdNotCompleted", activity.ActivityInternalId)
                                };
               AddFilter(new Filter(NotCompletedCondition, parameters.ToArray()));
            }
         }
      }

      #region Constants
      /// <summary>
      /// Keeps an assignment only when a fulfillment row exists for the same step (AS_ID) and the
      /// same activity and matches on any one of the seven typed id columns. A column that is NULL
      /// on either side never compares equal in SQL, so in practice only the column actually set on
      /// the assignment can match.
      /// </summary>
      private const string CompletedCondition =
@"
         AND EXISTS (select 1 
                     from AppointmentStepFulfillment
                     where     AppointmentStepAssignment.AS_ID = AppointmentStepFulfillment.AS_ID
                           AND (   AppointmentStepAssignment.FRM_ID = AppointmentStepFulfillment.FRM_ID
                                OR AppointmentStepAssignment.TD_ID = AppointmentStepFulfillment.TD_ID
                                OR AppointmentStepAssignment.ORD_TID = AppointmentStepFulfillment.ORD_TID
                                OR AppointmentStepAssignment.MTD_ID = AppointmentStepFulfillment.MTD_ID
                                OR AppointmentStepAssignment.PLG_ID = AppointmentStepFulfillment.PLG_ID
                                OR AppointmentStepAssignment.BS_ID = AppointmentStepFulfillment.BS_ID
                                OR AppointmentStepAssignment.SFD_ID = AppointmentStepFulfillment.SFD_ID)
                           AND AppointmentStepFulfillment.APP_ID = @appIdCompleted)";

      /// <summary>
      /// Exact negation of CompletedCondition, bound through its own parameter name.
      /// </summary>
      private const string NotCompletedCondition =
@"
         AND NOT EXISTS (select 1 
                         from AppointmentStepFulfillment
                         where     AppointmentStepAssignment.AS_ID = AppointmentStepFulfillment.AS_ID
                               AND (   AppointmentStepAssignment.FRM_ID = AppointmentStepFulfillment.FRM_ID
                                    OR AppointmentStepAssignment.TD_ID = AppointmentStepFulfillment.TD_ID
                                    OR AppointmentStepAssignment.ORD_TID = AppointmentStepFulfillment.ORD_TID
                                    OR AppointmentStepAssignment.MTD_ID = AppointmentStepFulfillment.MTD_ID
                                    OR AppointmentStepAssignment.PLG_ID = AppointmentStepFulfillment.PLG_ID
                                    OR AppointmentStepAssignment.BS_ID = AppointmentStepFulfillment.BS_ID
                                    OR AppointmentStepAssignment.SFD_ID = AppointmentStepFulfillment.SFD_ID)
                               AND AppointmentStepFulfillment.APP_ID = @appIdNotCompleted)";

      private const string ToFormDefinitionCondition =
@"
         AND AppointmentStepAssignment.FRM_ID is not null";

      private const string ToMonitoringDefinitionCondition =
@"
         AND AppointmentStepAssignment.MTD_ID is not null";
      #endregion

      #region Fields
      /// <summary>
      /// Null means no status filter was requested.
      /// </summary>
      private ActivityStepStatus? _statusForFilterActivityStepAssignmentsWithStatus;
      #endregion
   }
}
