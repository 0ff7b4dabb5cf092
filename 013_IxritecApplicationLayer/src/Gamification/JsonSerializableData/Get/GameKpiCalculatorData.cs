/*
 * Holds a game KPI's calculator settings as deserialized from JSON: the type string, points, per,
 * optional floor and cap, and an optional threshold list. GameKpiDataCalculator.Create reads these
 * to choose and configure a calculator. The parsed type and the thresholds JSON are cached on
 * first use.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Ixritec.ApplicationLayer.Gamification.JsonSerializableData.Get
{
    public class GameKpiCalculatorData
    {
        GameKpiCalculatorType? _calculatorType;
        string _thresholdAsJson;

        [JsonProperty("type")]
        internal string Type { get; private set; }

        [JsonProperty("points")]
        internal decimal Points { get; private set; }

        [JsonProperty("per")]
        internal decimal Per { get; private set; }

        [JsonProperty("floor")]
        internal decimal? Floor { get; private set; }

        [JsonProperty("cap")]
        internal decimal? Cap { get; private set; }

        [JsonProperty("thresholdsType")]
        internal string ThresholdsType { get; private set; }

        [JsonProperty("thresholds")]
        internal List<ThresholdData> Thresholds { get; private set; }

        internal GameKpiCalculatorType CalculatorType
        {
            get
            {
                // Type must be one of the strings the converter knows. Otherwise _calculatorType
                // stays null and .Value throws InvalidOperationException.
                if (_calculatorType == null)
                {
                    _calculatorType = GameKpiCalculatorTypeConverter.GetGameKpiCalculatorType(Type);
                }

                return _calculatorType.Value;
            }
        }

        /// <summary>
        /// True only for the comparison types: less, greater and their or-equal forms.
        /// </summary>
        internal bool IsCalculatedPerAppointment()
        {
            return CalculatorType != GameKpiCalculatorType.TypeLinear &&
                   CalculatorType != GameKpiCalculatorType.Thresholds;
        }

        /// <summary>
        /// Per serves as the comparison value for every non-linear type.
        /// </summary>
        internal decimal? Threshold => CalculatorType != GameKpiCalculatorType.TypeLinear ? (decimal?) Per : null;

        internal string GetThresholdsAsJson()
        {
            // Serialized once and then cached. A null Thresholds list serializes as an empty
            // array.
            if (_thresholdAsJson == null)
            {
                _thresholdAsJson = JsonConvert.SerializeObject(GetThresholds());
            }

            return _thresholdAsJson;
        }

        internal List<ThresholdData> GetThresholdsSortedByHighestFirst()
        {
            // Sorts a copy, so Thresholds keeps its order. Entries with equal Points may come out
            // in any order because List.Sort is unstable.
            var list = new List<ThresholdData>(GetThresholds());
            list.Sort((first, second) => second.Points.CompareTo(first.Points));
            return list;
        }

        internal List<ThresholdData> GetThresholds()
        {
            return Thresholds ?? new List<ThresholdData>();
        }
    }
}
