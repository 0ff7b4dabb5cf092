/*
 * Holds one game KPI as deserialized from JSON, together with the scoring settings it carries in
 * GameKpiData. Scoring questions such as the cap, per-appointment counting and display points go
 * through GetCalculator. GetCalculator builds a GameKpiDataCalculator from the calculation mode
 * and calculator settings on first use and caches it in the instance. The calculation-mode checks
 * and the threshold accessors read GameKpiData directly instead. Properties have private setters,
 * so ApplyUpdate returns a changed copy rather than altering this KPI.
 */
using Newtonsoft.Json;
using System;
using Ixritec.ApplicationLayer.Gamification.JsonSerializableData.Config;

namespace Ixritec.ApplicationLayer.Gamification.JsonSerializableData.Get
{
    class GameKpi
    {
        /// <summary>
        /// GetCalculator fills this lazily, and it stays null while the KPI has no calculator data.
        /// ApplyUpdate does not carry it over, so each copy builds its own.
        /// </summary>
        GameKpiDataCalculator _calculator;

        [JsonProperty("id")]
        internal int Id { get; private set; }

        [JsonProperty("gameId")]
        internal int GameId { get; private set; }

        [JsonProperty("kpiMappingId")]
        internal int KpiId { get; private set; }

        [JsonProperty("metricName")]
        internal string MetricName { get; private set; }

        [JsonProperty("name")]
        internal string Name { get; private set; }

        [JsonProperty("description")]
        internal string Description { get; private set; }

        [JsonProperty("level")]
        internal int? Level { get; private set; }

        [JsonProperty("mandatory")]
        internal bool Mandatory { get; private set; }

        [JsonProperty("gameKpiData")]
        internal GameKpiData GameKpiData { get; private set; }

        [JsonProperty("builtIn")]
        internal bool BuiltIn { get; private set; }

        [JsonProperty("internal")]
        internal bool Internal { get; private set; }

        [JsonProperty("objectType")]
        internal string ObjectType { get; private set; }

        [JsonProperty("kpiData")]
        internal KpiData KpiData { get; private set; }

        [JsonProperty("kpiValue")]
        internal decimal KpiValue { get; private set; }

        [JsonProperty("kpiValueLastChange")]
        internal DateTime? KpiValueLastChange { get; private set; }

        /// <summary>
        /// This is the only property with a non-private setter. ApplyUpdate sets it to the
        /// timestamp passed in.
        /// </summary>
        [JsonProperty("updated")]
        internal long Updated { get; set; }

        /// <summary>
        /// Unlike the guarded checks below, this dereferences GetCalculator directly, so
        /// GameKpiData.Calculator must be set.
        /// </summary>
        internal int GetDisplayPoints()
        {
            return GetCalculator().GetDisplayPoints();
        }

        /// <summary>
        /// Returns a new GameKpi with every field copied except KpiValue and Updated, and leaves
        /// this instance unchanged. KpiValueLastChange keeps its old value, and the copy shares
        /// GameKpiData and KpiData by reference.
        /// </summary>
        public GameKpi ApplyUpdate(decimal newKpiValue, long timestamp)
        {
            return new GameKpi
            {
                Id = Id,
                GameId = GameId,
                KpiId = KpiId,
                MetricName = MetricName,
                Name = Name,
                Description = Description,
                Level = Level,
                Mandatory = Mandatory,
                GameKpiData = GameKpiData,
                BuiltIn = BuiltIn,
                Internal = Internal,
                ObjectType = ObjectType,
                KpiData = KpiData,
                KpiValue = newKpiValue,
                KpiValueLastChange = KpiValueLastChange,
                Updated = timestamp
            };
        }

        /// <summary>
        /// Null-conditional because GetCalculator returns null when no calculator data was sent;
        /// HasCap and IsOpenQuest use the same guard and treat that case as having no cap.
        /// </summary>
        public bool IsCalculatedPerAppointment() => GetCalculator()?.IsCalculatePerAppointment() ?? false;
        public bool HasCap() => GetCalculator()?.HasCap() ?? false;

        /// <summary>
        /// Reads the mode rather than the calculator, so it works without calculator data but needs
        /// GameKpiData itself to be set.
        /// </summary>
        public bool IsCalculatedPerCustomer() => GameKpiData.CalculationMode == CalculationMode.Customer;

        /// <summary>
        /// True for both threshold modes, including AppointmentThresholds, which Create turns into
        /// a per-appointment calculator.
        /// </summary>
        public bool IsCalculatedWithThresholds()
        {
            var calculationMode = GameKpiData.CalculationMode;
            return calculationMode == CalculationMode.Thresholds || calculationMode == CalculationMode.AppointmentThresholds;
        }

        /// <summary>
        /// This is the exact negation of HasCap, so a KPI without calculator data counts as an open
        /// quest.
        /// </summary>
        public bool IsOpenQuest() => !(GetCalculator()?.HasCap() ?? false);

        /// <summary>
        /// Creates the calculator once from the mode and the calculator data, then reuses it. If
        /// Calculator is null, nothing is cached and null is returned, so a later call tries again.
        /// </summary>
        public GameKpiDataCalculator GetCalculator()
        {
            if (_calculator == null && GameKpiData.Calculator != null)
            {
                _calculator = GameKpiDataCalculator.Create(GameKpiData.CalculationMode, GameKpiData.Calculator);
            }

            return _calculator;
        }

        /// <summary>
        /// Both threshold accessors bypass the built calculator and read the raw calculator data.
        /// </summary>
        public string GetThresholdsAsJson() => GameKpiData.Calculator.GetThresholdsAsJson();

        public string GetThresholdsType() => GameKpiData.Calculator.ThresholdsType;
    }
}
