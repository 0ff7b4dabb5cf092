/*
 * A read-only JSON converter that rewrites every object property name, at any depth, to start with
 * an uppercase letter. It then converts the token to the requested type. For List<object> targets
 * the items stay JObjects, and ListItemConfiguration looks up their Type and Value keys
 * case-sensitively, so this capitalising is what lets camelCase JSON match.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Ixritec.ApplicationLayer.Core.JsonConfiguration.Converters
{
    internal class MixedDataConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }

        public override bool CanWrite => false;

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var jToken = JToken.Load(reader);

            return ConvertToken(jToken).ToObject(objectType);
        }

        private JToken ConvertToken(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Array:
                    var convertedItems = new List<JToken>();
                    foreach (var item in token)
                    {
                        var convertedItem = item;
                        // Scalar items are kept as they are; only objects and nested arrays are
                        // rewritten.
                        if (item.Type == JTokenType.Object || item.Type == JTokenType.Array)
                        {
                            convertedItem = ConvertToken(item);
                        }
                        convertedItems.Add(convertedItem);
                    }
                    // The converted items become a new JArray.
                    return JToken.FromObject(convertedItems);
                case JTokenType.Object:
                    return ConvertObjectToken(token);
            }

            return token;
        }

        public JToken ConvertObjectToken(JToken token)
        {
            var obj = new JObject();
            foreach (var tok in token.Children<JProperty>())
            {
                // If two names differ only in their first letter's case, for example "value" and
                // "Value", JObject.Add throws on the duplicate name.
                obj.Add(FirstCharCapitalize(tok.Name), ConvertToken(tok.Value));
            }
            return obj;
        }

        public override bool CanConvert(Type objectType)
        {
            // Accepts any type, so the properties it handles are set only by where it is attached.
            return true;
        }

        private string FirstCharCapitalize(string input)
        {
            if (string.IsNullOrEmpty(input))
                return string.Empty;

            // ToUpper uses the current culture; for example, "title" becomes "Title".
            return input[0].ToString().ToUpper() + input.Substring(1);
        }

    }
}
