/*
 * Holds the SQL clause fragments of a custom KPI query as read from JSON: select, join, where,
 * group by and having text, plus a SqlParameterType for the value. Three properties nest further
 * instances of the same type. This lets one definition carry separate fragment sets for a base
 * query part, a queryFE variant and an inner query, each shaped as the commented JSON shows.
 */
using Newtonsoft.Json;

namespace Ixritec.ApplicationLayer.Gamification.JsonSerializableData.Config
{
    internal class KpiCustomSqlData
    {
        /// <summary>
        /// The setters are private; Newtonsoft fills them through the JsonProperty attributes.
        /// </summary>
        [JsonProperty("select")]
        internal string Select { get; private set; }

        [JsonProperty("join")]
        internal string Join { get; private set; }

        [JsonProperty("where")]
        internal string Where { get; private set; }

        [JsonProperty("groupBy")]
        internal string GroupBy { get; private set; }

        [JsonProperty("having")]
        internal string Having { get; private set; }

        [JsonProperty("valueType")]
        internal SqlParameterType ValueType { get; private set; }

        /**
         *  "baseQueryPart": {
         *    "select": "...",
         *    "join": "...",
         *    "where": "...",
         *    "groupBy": "...",
         *    ...
         *  },
         */
        [JsonProperty("baseQueryPart")]
        internal KpiCustomSqlData BaseQueryPart { get; private set; }

        /**
         *  "queryFE": {
         *    "select": "...",
         *    "join": "...",
         *    "where": "...",
         *    "groupBy": "...",
         *    ...
         *  },
         */
        [JsonProperty("queryFE")]
        internal KpiCustomSqlData QueryFE { get; private set; }

        /**
         *  "innerQuery": {
         *    "select": "...",
         *    "join": "...",
         *    "where": "...",
         *    "groupBy": "...",
         *    ...
         *  },
         */
        [JsonProperty("innerQuery")]
        internal KpiCustomSqlData InnerQuery { get; private set; }
    }
}
