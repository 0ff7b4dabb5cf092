/*
 * Reads a JSON property into a List<T> whether the stored value is an array or a single value or
 * object, wrapping a single one in a one-element list. Writing hands the value straight back to
 * the serializer. CanConvert throws, so the converter works only when attached directly to a
 * property, where Json.NET does not ask CanConvert.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Ixritec.ApplicationLayer.Customers.Filters
{
    /// <summary>
    /// Some old filter settings are serialized single objects instead of list of objects, there are converted on deserialize to list. 
    /// </summary>
    public class CustomerListJsonConverterWithHistoricalValuesAsSingleObject<T>
        : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            serializer.Serialize(writer, value);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var result = new List<T>();

            if (reader.TokenType == JsonToken.StartArray)
            {
                var readList = serializer.Deserialize<List<T>>(reader);
                if (readList != null)
                {
                    result.AddRange(readList);
                }
            }
            else if (reader.Value != null || reader.TokenType == JsonToken.StartObject)
            {
                // A JSON null token has no Value and is not StartObject, so it skips both branches
                // and yields an empty list; existingValue is never used.
                result.Add(serializer.Deserialize<T>(reader));
            }

            return result;
        }

        public override bool CanConvert(Type objectType)
        {
            throw new NotSupportedException();
        }
    }
}
