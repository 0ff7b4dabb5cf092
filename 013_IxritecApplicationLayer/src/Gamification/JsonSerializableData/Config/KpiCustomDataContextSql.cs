/*
 * Adds a context string from JSON to the inherited custom SQL fragments.
 */
using Newtonsoft.Json;

namespace Ixritec.ApplicationLayer.Gamification.JsonSerializableData.Config
{
    internal class KpiCustomDataContextSql : KpiCustomSqlData
    {
        [JsonProperty("context")]
        internal string Context { get; private set; }
    }
}
