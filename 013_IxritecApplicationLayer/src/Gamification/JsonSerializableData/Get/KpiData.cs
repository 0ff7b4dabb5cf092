/*
 * Holds a game KPI's KPI definition as deserialized from JSON: calculation data, a filter tree,
 * additional configurations and custom data. Private setters keep them read-only after
 * deserialization.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using Ixritec.ApplicationLayer.Gamification.JsonSerializableData.Config;

namespace Ixritec.ApplicationLayer.Gamification.JsonSerializableData.Get
{
    class KpiData
    {
        [JsonProperty("calculationData")]
        internal KpiCalculationData CalculationData { get; private set; }

        [JsonProperty("filter")]
        internal KpiFilter Filter { get; private set; }

        [JsonProperty("additionalConfigs")]
        internal List<AdditionalConfig> AdditionalConfigs { get; private set; }

        [JsonProperty("data")]
        internal KpiCustomizationData CustomData { get; private set; }
    }
}
