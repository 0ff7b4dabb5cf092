/*
 * Root SQL data that can also carry a list of context-specific SQL fragments from
 * customDataContextV2.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Ixritec.ApplicationLayer.Gamification.JsonSerializableData.Config
{
    internal class KpiCustomizationData : KpiCustomSqlDataRoot
    {
        [JsonProperty("customDataContextV2")]
        internal List<KpiCustomDataContextSql> CustomDataContexts;
    }
}
