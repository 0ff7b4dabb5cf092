/*
 * Time ranges a statistic can cover, from the current trip or activity through calendar periods to
 * a custom range.
 */
namespace Ixritec.ApplicationLayer.Statistics.Filters
{
    public enum StatisticsTimeSet
    {
        CurrentTrip,
        CurrentActivity,
        Today,
        Yesterday,
        ThisWeek,
        LastWeek,
        ThisMonth,
        LastMonth,
        Custom
    }
}
