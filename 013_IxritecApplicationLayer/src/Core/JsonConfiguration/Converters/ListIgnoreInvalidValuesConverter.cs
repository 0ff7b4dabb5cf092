/*
 * A read-only JSON converter for lists. It drops each object element that has a property value
 * that does not parse as a name or number of enum T. It keeps the remaining elements and then
 * converts the filtered list to the requested type. CanConvert throws, so the converter only works
 * where it is named directly, such as in a JsonConverter attribute.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Ixritec.ApplicationLayer.Core.JsonConfiguration.Converters
{
    internal class ListIgnoreInvalidValuesConverter<T> : JsonConverter where T : struct
    {
        public override bool CanWrite => false;

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var list = JToken.Load(reader);
            var validList = new List<JToken>();
            foreach (var item in list)
            {
                var skipElement = false;
                // Elements that are not objects, such as plain strings or numbers, are always
                // kept.
                if (item.Type == JTokenType.Object)
                {
                    foreach (var property in item.Children<JProperty>())
                    {
                        T enumResult;
                        // Enum.TryParse is case-sensitive here and also accepts numeric text, so
                        // "5" passes even when T has no such member. For example,
                        // {"A":"Red","B":"Bogus"} is dropped if Bogus is not a member of T.
                        skipElement = skipElement || (item[property.Name] == null || !Enum.TryParse(item[property.Name].ToString(), out enumResult));
                    }
                }

                if (skipElement) continue;

                validList.Add(item);
            }

            return JToken.FromObject(validList).ToObject(objectType);
        }

        public override bool CanConvert(Type objectType)
        {
            throw new NotSupportedException();
        }
    }
}
