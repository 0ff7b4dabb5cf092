/*
 * A configured built-in statistic with an id, label and parameter. Its constructor always sets the
 * built-in type to MonitoringAnswerSum.
 */
namespace Ixritec.ApplicationLayer.Statistics
{
    public class ConfigurationBuildInStatistic: Statistic
    {
        internal ConfigurationBuildInStatistic(string id, string label, string parameter): base(StatisticType.ConfigurationBuildIn)
        {
            Id = id;
            Label = label;
            Parameter = parameter;
            BuildInStatisticType = ConfigurationBuildInStatisticType.MonitoringAnswerSum;
        }

        public ConfigurationBuildInStatisticType BuildInStatisticType { get; }

        public string Id { get; }

        public string Label { get; }

        public string Parameter { get; }

        public override string Key => Id;

        /// <summary>
        /// Equality checks Type, Parameter and Label but not Id, although Key returns Id, so two
        /// instances with different Ids but the same label and parameter compare equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            var equals = false;
            if (obj is ConfigurationBuildInStatistic statistic)
            {
                equals = statistic.Type == Type && 
                         statistic.Parameter == Parameter &&
                         statistic.Label == Label;
            }

            return equals;
        }
    }
}
