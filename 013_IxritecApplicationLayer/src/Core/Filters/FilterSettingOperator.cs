/*
 * Filter comparison operators with DataContract string names and the attached StringEnumConverter;
 * Equal is 0, so default(FilterSettingOperator) is Equal.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;
using Ixritec.ApplicationLayer.Customers;

namespace Ixritec.ApplicationLayer.Core.Filters
{
    [JsonConverter(typeof(StringEnumConverter))]
    [DataContract]
    public enum FilterSettingOperator
    {
        [EnumMember(Value = "EQUALS")]
        Equal = 0,
        [EnumMember(Value = "MORE_EQUALS")]
        HigherOrEqual = 1,
        [EnumMember(Value = "LESS_EQUALS")]
        LowerOrEqual = 2
    }
}
