/*
 * Campaign period kinds with DataContract string names and the attached StringEnumConverter;
 * InStorePeriod is 0, so it is the default.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;
using Ixritec.ApplicationLayer.Customers;

namespace Ixritec.ApplicationLayer.Campaigns.Data
{
    [JsonConverter(typeof(StringEnumConverter))]
    [DataContract]
    public enum CampaignPeriodType
    {
        [EnumMember(Value = "IN_STORE")]
        InStorePeriod = 0,
        [EnumMember(Value = "WH_BUYING")]
        WHBuyingPeriod = 1,
        [EnumMember(Value = "PLANNING")]
        PlanningPeriod = 2
    }
}
