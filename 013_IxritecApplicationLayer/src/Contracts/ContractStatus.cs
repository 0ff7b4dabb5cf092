/*
 * Contract lifecycle states with DataContract string names and the attached StringEnumConverter;
 * Draft is 0 and the default.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;
using Ixritec.ApplicationLayer.Customers;

namespace Ixritec.ApplicationLayer.Contracts
{
    [JsonConverter(typeof(StringEnumConverter))]
    [DataContract]
    public enum ContractStatus
    {
        [EnumMember(Value = "DRAFT")]
        Draft,
        [EnumMember(Value = "SUBMITTED")]
        Submitted,
        [EnumMember(Value = "REJECTED")]
        Rejected,
        [EnumMember(Value = "SIGNED")]
        Signed,
        [EnumMember(Value = "ACTIVE")]
        Active,
        /// <summary>
        /// Inactive has no EnumMember attribute, so DataContract serialization does not treat it as
        /// a contract member.
        /// </summary>
        Inactive
    }
}
