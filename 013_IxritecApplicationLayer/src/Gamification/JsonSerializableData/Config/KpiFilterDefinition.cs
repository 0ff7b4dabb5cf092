/*
 * Describes a KPI filter with an id, read from JSON, with SQL fragments for the plain, context and
 * temporary cases. Context SQL can arrive as the single customDataContext or as the
 * customDataContextV2 list. GetCustomDataContextSqls decides which of the two to return, with the
 * same rule as AdditionalConfigDefinition.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Ixritec.ApplicationLayer.Gamification.JsonSerializableData.Config
{
    internal class KpiFilterDefinition
    {
        [JsonProperty("id")]
        internal string Id { get; private set; }

        [JsonProperty("customData")]
        internal KpiCustomSqlData CustomData { get; private set; }

        [JsonProperty("customDataContext")]
        internal KpiCustomDataContextSql CustomDataContext { get; private set; }

        [JsonProperty("customDataContextV2")]
        internal List<KpiCustomDataContextSql> CustomDataContexts { get; private set; }

        [JsonProperty("customDataTemp")]
        internal KpiCustomSqlData CustomDataTemp { get; private set; }

        /// <summary>
        /// Get the CustomDataContexts but also keep the backwards compatibility
        /// that works with the instances that do not have CustomDataContexts defined.
        /// </summary>
        /// <returns>New/Extended list of customDataContexts</returns>
        public List<KpiCustomDataContextSql> GetCustomDataContextSqls()
        {
            // The V2 list wins whenever it is present, even when empty. Only a missing list falls
            // back to a one-item list holding customDataContext, which may be null.
            List<KpiCustomDataContextSql> customDataContextSqls;
            if (CustomDataContexts == null)
            {
                customDataContextSqls = new List<KpiCustomDataContextSql>();
                customDataContextSqls.Add(CustomDataContext);
            }
            else
            {
                customDataContextSqls = CustomDataContexts;
            }
            return customDataContextSqls;
        }
    }
}
