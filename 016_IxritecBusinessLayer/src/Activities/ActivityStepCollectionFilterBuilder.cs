/*
 * Adds an optional completion-status filter to an ActivityStepCollection query.
 * FilterActivityStepsWithStatus stores the chosen status, and SetFilterParamters later turns it
 * into an EXISTS or NOT EXISTS condition bound to the activity's id. Only fulfillment rows whose
 * seven reference columns are all NULL count. Rows carrying any reference id, such as those
 * written by the order template, planogram, sales folder or task assignments, never make a step
 * count as completed.
 */
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Activities
{
    public class ActivityStepCollectionFilterBuilder : BusinessObjectCollectionFilterBuilder
    {
        private const string CompletedCondition = @"
      AND EXISTS (select 1 
                  from AppointmentStepFulfillment
                  where     AppointmentStep.AS_ID = AppointmentStepFulfillment.AS_ID
                        AND AppointmentStepFulfillment.FRM_ID is NULL
                        AND AppointmentStepFulfillment.ORD_TID is NULL
                        AND AppointmentStepFulfillment.TD_ID is NULL
                        AND AppointmentStepFulfillment.MTD_ID is NULL
                        AND AppointmentStepFulfillment.PLG_ID is NULL
                        AND AppointmentStepFulfillment.BS_ID is NULL
                        AND AppointmentStepFulfillment.SFD_ID is NULL
                        AND AppointmentStepFulfillment.APP_ID = @appIdCompleted)";
        
        /// <summary>
        /// The exact negation of CompletedCondition; its own parameter name keeps the two bindings
        /// distinct.
        /// </summary>
        private const string NotCompletedCondition = @"
      AND NOT EXISTS (select 1 
                      from AppointmentStepFulfillment
                      where     AppointmentStep.AS_ID = AppointmentStepFulfillment.AS_ID
                            AND AppointmentStepFulfillment.FRM_ID is NULL
                            AND AppointmentStepFulfillment.ORD_TID is NULL
                            AND AppointmentStepFulfillment.TD_ID is NULL
                            AND AppointmentStepFulfillment.MTD_ID is NULL
                            AND AppointmentStepFulfillment.PLG_ID is NULL
                            AND AppointmentStepFulfillment.BS_ID is NULL
                            AND AppointmentStepFulfillment.SFD_ID is NULL
                            AND AppointmentStepFulfillment.APP_ID = @appIdNotCompleted)";

        /// <summary>
        /// Null means no status filter; each call to FilterActivityStepsWithStatus replaces the
        /// earlier value.
        /// </summary>
        private ActivityStepStatus? _statusForFilterActivityStepsWithStatus = null;
        public void FilterActivityStepsWithStatus(ActivityStepStatus status)
        {
            _statusForFilterActivityStepsWithStatus = status;
        }



        /// <summary>
        /// Called by ActivityStepCollection.LoadItems before the base load. Any status other than
        /// Completed or NotCompleted adds no filter.
        /// </summary>
        internal void SetFilterParamters(CustomerActivity activity)
        {
            if (_statusForFilterActivityStepsWithStatus.HasValue == true)
            {
                if (_statusForFilterActivityStepsWithStatus == ActivityStepStatus.Completed)
                {
                    AddFilter(new Filter(CompletedCondition,
                                         new DbIntParameter("appIdCompleted", activity.ActivityInternalId)));

                }
                else if (_statusForFilterActivityStepsWithStatus == ActivityStepStatus.NotCompleted)
                {
                    
                    AddFilter(new Filter(NotCompletedCondition,
                                         new DbIntParameter("appIdNotCompleted", activity.ActivityInternalId)));
                }
            }
        }
    }

}
