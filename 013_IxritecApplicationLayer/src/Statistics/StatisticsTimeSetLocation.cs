/*
 * Screens where a statistics time range applies: the two dashboards, the statistics module and
 * customer info.
 */
namespace Ixritec.ApplicationLayer.Statistics
{
    public enum StatisticsTimeSetLocation
    {
        MainDashboard,
        ActivityDashboard,
        StatisticsModule,
        CustomerInfoModule
    }
}
