/*
 * Adds a calculation mode and a flag for calculation on one specific object to the SQL fragments.
 */
using Newtonsoft.Json;

namespace Ixritec.ApplicationLayer.Gamification.JsonSerializableData.Config
{
    internal class KpiCustomSqlDataRoot : KpiCustomSqlData
    {
        [JsonProperty("calculationMode")]
        internal CalculationMode CalculationMode { get; private set; }

        [JsonProperty("supportsCalculationForSpecificObject")]
        internal bool SupportsCalculationForSpecificObject { get; private set; }
    }
}
