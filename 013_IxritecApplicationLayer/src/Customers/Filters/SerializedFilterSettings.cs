/*
 * Data contracts for the distance, opportunity value and store rating filter settings, each
 * property mapped to a fixed short key. Renaming a DataMember Name changes the serialized key, so
 * data written under the old key would no longer fill that member.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using Ixritec.ApplicationLayer.Core.Filters;

namespace Ixritec.ApplicationLayer.Customers.Filters
{
    [SuppressMessage("Microsoft.Globalization", "CA1303:Literals should not be passed as localized parameters", MessageId = "System.Runtime.Serialization.DataMemberAttribute.set_Name(System.String)", Justification = "Hardcoded is OK. Name in not visible to user"), DataContract]
    internal class SerializedDistanceFilterSettings
    {
        /// <summary>
        /// Both bounds are nullable, so either one can be absent in the serialized data.
        /// </summary>
        [DataMember(Name = "from")]
        internal decimal? From { get; set; }

        [DataMember(Name = "to")]
        internal decimal? To { get; set; }
    }

    [SuppressMessage("Microsoft.Globalization", "CA1303:Literals should not be passed as localized parameters", MessageId = "System.Runtime.Serialization.DataMemberAttribute.set_Name(System.String)", Justification = "Hardcoded is OK. Name in not visible to user"), DataContract]
    internal class SerializedOpportunityValueFilterSettings
    {
        [DataMember(Name = "value")]
        internal decimal? Value { get; set; }

        /// <summary>
        /// Serialized under the key "compare", alongside the value it applies to.
        /// </summary>
        [DataMember(Name = "compare")]
        internal FilterSettingOperator Operator { get; set; }
    }

    [SuppressMessage("Microsoft.Globalization", "CA1303:Literals should not be passed as localized parameters", MessageId = "System.Runtime.Serialization.DataMemberAttribute.set_Name(System.String)", Justification = "Hardcoded is OK. Name in not visible to user"), DataContract]
    internal class SerializedStoreRatingFilterSettings
    {
        [DataMember(Name = "compare")]
        internal FilterSettingOperator Operator { get; set; }

        /// <summary>
        /// Serialized under the key "value", the same key the opportunity value setting uses for
        /// its amount.
        /// </summary>
        [DataMember(Name = "value")]
        internal decimal? Rating { get; set; }
    }
}
