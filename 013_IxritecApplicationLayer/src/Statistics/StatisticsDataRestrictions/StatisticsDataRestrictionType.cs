/*
 * Internal kinds of limit on statistics data: a date range, the current activity, or the current
 * trip.
 */
using Ixritec.BusinessLayer.Activities;

namespace Ixritec.ApplicationLayer.Statistics.StatisticsDataRestrictions
{
    enum StatisticsDataRestrictionType
    {
        DateRange,
        CurrentActivity,
        CurrentTrip

    }
}
