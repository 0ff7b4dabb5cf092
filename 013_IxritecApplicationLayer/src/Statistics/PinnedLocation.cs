/*
 * Places a statistic can be pinned: the main or activity dashboard, or a day-end or activity-end
 * summary.
 */
namespace Ixritec.ApplicationLayer.Statistics
{
    public enum PinnedLocation
    {
        MainDashboard,
        ActivityDashboard,
        DayEndSummary,
        ActivityEndSummary
    }
}
