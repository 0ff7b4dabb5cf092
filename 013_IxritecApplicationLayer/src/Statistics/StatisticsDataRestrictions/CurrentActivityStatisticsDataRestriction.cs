/*
 * Restricts statistics to the customer activity running in the application session, capturing that
 * activity when constructed and reporting the CurrentActivity restriction type.
 */
using System;
using Ixritec.ApplicationLayer.Activities;

namespace Ixritec.ApplicationLayer.Statistics.StatisticsDataRestrictions
{
    public class CurrentActivityStatisticsDataRestriction : StatisticsDataRestriction
    {
        public CurrentActivityStatisticsDataRestriction()
        {
            // Construction fails with InvalidOperationException when the session has no current
            // customer activity.
            if (ApplicationSessionContext.Instance.CurrentCustomerActivity == null)
            {
                throw new InvalidOperationException("No activity running");
            }

            // Read once here, so later changes to the session's activity do not change Activity.
            Activity = ApplicationSessionContext.Instance.CurrentCustomerActivity;
        }

        internal override StatisticsDataRestrictionType Type
        {
            get { return StatisticsDataRestrictionType.CurrentActivity; }
        }

        public CustomerActivity Activity { get; }
    }
}
