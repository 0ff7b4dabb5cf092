/*
 * Holds a game KPI's scoring settings from JSON. CalculationMode chooses the calculator kind in
 * GameKpiDataCalculator.Create, and Calculator supplies its numbers. When Calculator is null,
 * GameKpi builds no calculator.
 */
using Newtonsoft.Json;
using Ixritec.ApplicationLayer.Gamification.JsonSerializableData.Config;

namespace Ixritec.ApplicationLayer.Gamification.JsonSerializableData.Get
{
    class GameKpiData
    {
        [JsonProperty("calculator")]
        internal GameKpiCalculatorData Calculator { get; private set; }

        [JsonProperty("color")]
        internal string Color { get; private set; }

        [JsonProperty("denominatorKpi")]
        internal RelatedKpi DenominatorKpi { get; private set; }

        [JsonProperty("parentId")]
        internal int? ParentId { get; private set; }

        [JsonProperty("calculationMode")]
        internal CalculationMode CalculationMode { get; private set; }
    }
}
