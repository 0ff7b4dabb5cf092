/*
 * Pairs a statistic's label, copied at construction, with a decimal value. The statistic itself is
 * not kept.
 */
namespace Ixritec.ApplicationLayer.Statistics
{
    public class ConfigurationBuildInStatisticData
    {
        internal ConfigurationBuildInStatisticData(ConfigurationBuildInStatistic statistic, decimal value)
        {
            Label = statistic.Label;
            Value = value;
        }

        public string Label { get; }

        public decimal Value { get; }
    }
}
