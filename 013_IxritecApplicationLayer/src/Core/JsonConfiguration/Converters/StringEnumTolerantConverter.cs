/*
 * An enum string converter that, for nullable enum targets, turns any read failure into null and
 * logs a notice. For non-nullable targets it rethrows the original exception.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Ixritec.ApplicationLayer.Core.JsonConfiguration.Converters
{
    public class StringEnumTolerantConverter : StringEnumConverter
    {
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue,
            JsonSerializer serializer)
        {
            try
            {
                return base.ReadJson(reader, objectType, existingValue, serializer);
            }
            catch (Exception e)
            {
                if (IsNullableType(objectType))
                {
                    ApplicationSessionContext.Instance.Logger.LogNoticeAsync(e.ToString());
                    return null;
                }

                throw;
            }
        }

        static bool IsNullableType(System.Type t)
        {
            if (t == null)
            {
                throw new ArgumentNullException("t");
            }

            // True only for a closed Nullable<T>, such as a nullable enum; reference types and
            // plain enums return false.
            return t.IsGenericType && t.GetGenericTypeDefinition() == typeof (Nullable<>);
        }
    }
}
