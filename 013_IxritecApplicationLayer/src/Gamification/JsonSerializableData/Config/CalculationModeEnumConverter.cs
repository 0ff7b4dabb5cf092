/*
 * Reads CalculationMode like the standard string enum converter, except that a null or empty JSON
 * value becomes CalculationMode.Incremental instead of reaching the base reader.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Ixritec.ApplicationLayer.Gamification.JsonSerializableData.Config
{
    public class CalculationModeEnumConverter : StringEnumConverter
    {
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.Value == null || string.IsNullOrEmpty(reader.Value.ToString()))
            {
                return CalculationMode.Incremental;
            }

            return base.ReadJson(reader, objectType, existingValue, serializer);
        }
    }
}
