/*
 * One threshold entry from JSON: an operator and a value, both kept as strings, and a points
 * amount.
 */
using Newtonsoft.Json;

namespace Ixritec.ApplicationLayer.Gamification.JsonSerializableData.Get
{
    public class ThresholdData
    {
        [JsonProperty("operator")]
        internal string Operator;
        [JsonProperty("value")]
        internal string Value;
        [JsonProperty("points")]
        internal decimal Points;
    }
}
