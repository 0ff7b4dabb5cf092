/*
 * Holds the root SQL definitions for one calculation type of a KPI, one for regular calculation
 * and one under customDataTemp.
 */
using Newtonsoft.Json;

namespace Ixritec.ApplicationLayer.Gamification.JsonSerializableData.Config
{
    internal class KpiCalculationType
    {
        [JsonProperty("customData")]
        internal KpiCustomSqlDataRoot CustomData { get; private set; }

        [JsonProperty("customDataTemp")]
        internal KpiCustomSqlDataRoot CustomDataTemp { get; private set; }
    }
}
