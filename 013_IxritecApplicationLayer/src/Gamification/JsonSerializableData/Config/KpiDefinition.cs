/*
 * Describes one KPI as read from JSON: the object type it applies to, named calculation types, SQL
 * fragments for the default, context and temporary cases, filter definitions and additional
 * configurations. Unlike the filter and additional config types, it has only the single
 * customDataContext and no V2 list.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Ixritec.ApplicationLayer.Gamification.JsonSerializableData.Config
{
    internal class KpiDefinition
    {
        [JsonProperty("kpiObjectType")]
        internal string ObjectType { get; private set; }

        [JsonProperty("calculationTypes")]
        internal Dictionary<string, KpiCalculationType> CalculationTypes { get; private set; }

        [JsonProperty("customData")]
        internal KpiCustomSqlData CustomData { get; private set; }

        [JsonProperty("customDataContext")]
        internal KpiCustomDataContextSql CustomDataContext { get; private set; }

        [JsonProperty("filters")]
        internal List<KpiFilterDefinition> Filters { get; private set; }

        [JsonProperty("additionalConfigs")]
        internal List<AdditionalConfigDefinition> AdditionalConfigDefinitions { get; private set; }

        [JsonProperty("customDataTemp")]
        internal KpiCustomSqlData CustomDataTemp { get; private set; }
    }
}
