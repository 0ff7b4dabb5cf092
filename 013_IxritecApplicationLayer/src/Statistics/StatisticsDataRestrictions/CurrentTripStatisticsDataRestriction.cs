/*
 * Restricts statistics to the trip running in the application session, capturing that trip when
 * constructed and reporting the CurrentTrip restriction type.
 */
using System;
using Ixritec.ApplicationLayer.WorkingDay;

namespace Ixritec.ApplicationLayer.Statistics.StatisticsDataRestrictions
{
    public class CurrentTripStatisticsDataRestriction : StatisticsDataRestriction
    {
        public CurrentTripStatisticsDataRestriction()
        {
            // Construction fails with InvalidOperationException when the session has no current
            // trip.
            if (ApplicationSessionContext.Instance.CurrentTrip == null)
            {
                throw new InvalidOperationException("No trip running");
            }

            Trip = ApplicationSessionContext.Instance.CurrentTrip;
        }

        internal override StatisticsDataRestrictionType Type
        {
            get { return StatisticsDataRestrictionType.CurrentTrip; }
        }

        /// <summary>
        /// Internal, so only code in this assembly can read the captured trip.
        /// </summary>
        internal Trip Trip { get; }
    }
}
