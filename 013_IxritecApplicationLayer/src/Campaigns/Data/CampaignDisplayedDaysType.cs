/*
 * Day counts for which a campaign can be displayed. Members carry DataContract string names, and
 * JSON uses the attached StringEnumConverter. Each member's numeric value equals its number of
 * days. There is no 0 member, so the type's default value has no name.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;
using Ixritec.ApplicationLayer.Customers;

namespace Ixritec.ApplicationLayer.Campaigns.Data
{
    [JsonConverter(typeof(StringEnumConverter))]
    [DataContract]
    public enum CampaignDisplayedDaysType
    {
        [EnumMember(Value = "ONE_DAY")]
        OneDay = 1,
        [EnumMember(Value = "TWO_DAYS")]
        TwoDays = 2,
        [EnumMember(Value = "THREE_DAYS")]
        ThreeDays = 3,
        [EnumMember(Value = "FOUR_DAYS")]
        FourDays = 4,
        [EnumMember(Value = "FIVE_DAYS")]
        FiveDays = 5,
        [EnumMember(Value = "SIX_DAYS")]
        SixDays = 6,
        [EnumMember(Value = "SEVEN_DAYS")]
        SevenDays = 7,
        /// <summary>
        /// Values jump from 7 to 14, 21, then 28 to 31. Casting the int 14 gives FourteenDays, but
        /// casting 10 gives an unnamed value.
        /// </summary>
        [EnumMember(Value = "FOURTEEN_DAYS")]
        FourteenDays = 14,
        [EnumMember(Value = "TWENTY_ONE_DAYS")]
        TwentyOneDays = 21,
        [EnumMember(Value = "TWENTY_EIGHT_DAYS")]
        TwentyEightDays = 28,
        [EnumMember(Value = "TWENTY_NINE_DAYS")]
        TwentyNineDays = 29,
        [EnumMember(Value = "THIRTY_DAYS")]
        ThirtyDays = 30,
        [EnumMember(Value = "THIRTY_ONE_DAYS")]
        ThirtyOneDays = 31
    }
}
