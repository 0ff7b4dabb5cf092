/*
 * Built-in statistic kinds defined by configuration; the single member sums monitoring answers.
 */
namespace Ixritec.ApplicationLayer.Statistics
{
    public enum ConfigurationBuildInStatisticType
    {
        MonitoringAnswerSum
    }
}
