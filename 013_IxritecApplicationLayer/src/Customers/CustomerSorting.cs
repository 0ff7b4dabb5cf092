/*
 * Lists the customer sort orders and fixes the text each one takes in JSON and data contracts:
 * Newtonsoft's StringEnumConverter and the DataContract attributes both read the EnumMember
 * values, so the wire text differs from the member name.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Ixritec.ApplicationLayer.Customers
{
    [JsonConverter(typeof(StringEnumConverter))]
    [DataContract]
    [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Enum that contains all available sorting options")]
    public enum CustomerSorting
    {
        /// <summary>
        /// The explicit 0 starts the numbering and each later member counts up by one, so inserting
        /// or reordering members shifts every later integer value.
        /// </summary>
        [EnumMember(Value = "Name")]
        CustomerNameAscending = 0,

        /// <summary>
        /// Descending name order is written as "Name_Fake"; the id, city and zip descending members
        /// follow the same suffix pattern.
        /// </summary>
        [EnumMember(Value = "Name_Fake")]
        CustomerNameDescending,

        [EnumMember(Value = "RealId")]
        CustomerIdAscending,

        [EnumMember(Value = "RealId_Fake")]
        CustomerIdDescending,

        [EnumMember(Value = "LastVisit_Oldest_First")]
        CustomerLastVisitAscending,

        [EnumMember(Value = "LastVisit_Recent_First")]
        CustomerLastVisitDescending,

        [EnumMember(Value = "City")]
        CustomerCityAscending,

        [EnumMember(Value = "City_Fake")]
        CustomerCityDescending,

        [EnumMember(Value = "Zip")]
        CustomerZipAscending,

        [EnumMember(Value = "Zip_Fake")]
        CustomerZipDescending,

        /// <summary>
        /// Here the pattern is reversed: the ascending member carries the "_Fake" suffix and the
        /// descending member below gets the plain "Visit_Priority" text.
        /// </summary>
        [EnumMember(Value = "Visit_Priority_Fake")]
        CustomerVisitPriorityAscending,

        [EnumMember(Value = "Visit_Priority")]
        CustomerVisitPriorityDescending,

        [EnumMember(Value = "StoreRating_Lowest_First")]
        StoreRatingAscending,

        [EnumMember(Value = "StoreRating_Highest_First")]
        StoreRatingDescending,

        [EnumMember(Value = "Distance")]
        Distance,

        /// <summary>
        /// Written as "GamificationPoints", not as the member name.
        /// </summary>
        [EnumMember(Value = "GamificationPoints")]
        AvailablePoints,

        [EnumMember(Value = "OpportunityValue_Lowest_First")]
        OpportunityValueAscending,

        [EnumMember(Value = "OpportunityValue_Highest_First")]
        OpportunityValueDescending
    }
}
