/*
 * Data contract for statistics configuration. Each DataMember name maps a serialized key, such as
 * MainDashboard or DayEndSummary, onto a list of strings: one list for all statistics and one per
 * dashboard or summary.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ixritec.ApplicationLayer.Statistics
{
    [DataContract]
    internal class StatisticsConfiguration
    {
        #region Properties

        [DataMember(Name = "Statistics")]
        internal List<string> StatisticsString { get; set; }

        [DataMember(Name = "MainDashboard")]
        internal List<string> MainDashboardString { get; set; }

        [DataMember(Name = "ActivityDashboard")]
        internal List<string> ActivityDashboardString { get; set; }

        [DataMember(Name = "DayEndSummary")]
        internal List<string> DayEndSummaryString { get; set; }

        [DataMember(Name = "ActivityEndSummary")]
        internal List<string> ActivityEndSummaryString { get; set; }

        #endregion Properties
    }
}
