/*
 * Types of SQL parameters in gamification configuration JSON. Newtonsoft's StringEnumConverter
 * reads and writes the EnumMember values instead of the member names, so DateTime travels as
 * "dateTime" and Date as "date".
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Ixritec.ApplicationLayer.Gamification.JsonSerializableData.Config
{
    [JsonConverter(typeof(StringEnumConverter))]
    [DataContract]
    internal enum SqlParameterType
    {
        [EnumMember(Value = "integer")]
        Integer,

        [EnumMember(Value = "decimal")]
        Decimal,

        [EnumMember(Value = "dateTime")]
        DateTime,

        [EnumMember(Value = "date")]
        Date,

        [EnumMember(Value = "string")]
        String,

        [EnumMember(Value = "json")]
        Json
    }
}
