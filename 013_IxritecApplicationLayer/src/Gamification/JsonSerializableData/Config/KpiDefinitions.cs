/*
 * Root of the KPI definition JSON, mapping each definition key to its KpiDefinition.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Ixritec.ApplicationLayer.Gamification.JsonSerializableData.Config
{
    internal class KpiDefinitions
    {
        [JsonProperty("definitions")]
        internal Dictionary<string, KpiDefinition> Definitions { get; private set; }
    }
}
