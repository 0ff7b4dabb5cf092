/*
 * Lists the last-visit age thresholds for customer filtering and the text each one takes in JSON
 * or data contracts through its EnumMember value.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Ixritec.ApplicationLayer.Customers
{
    [JsonConverter(typeof(StringEnumConverter))]
    [DataContract]
    [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
    public enum LastVisitFilterOption
    {
        [EnumMember(Value = "MORE_THAN_3_DAYS_AGO")]
        MoreThan3DaysAgo,

        /// <summary>
        /// The member name says 7 days while its wire text says WEEK; the 14-days member likewise
        /// maps to 2_WEEKS.
        /// </summary>
        [EnumMember(Value = "MORE_THAN_WEEK_AGO")]
        MoreThan7DaysAgo,

        [EnumMember(Value = "MORE_THAN_2_WEEKS_AGO")]
        MoreThan14DaysAgo,

        [EnumMember(Value = "MORE_THAN_MONTH_AGO")]
        MoreThanMonthAgo
    }
}
