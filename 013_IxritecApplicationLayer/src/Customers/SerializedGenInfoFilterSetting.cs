/*
 * The data-contract shape of one saved general-info filter: an id, a single value or a value list,
 * and an optional comparison operator, serialized under short member names.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Ixritec.ApplicationLayer.Core.Filters;

namespace Ixritec.ApplicationLayer.Customers
{
    [DataContract]
    internal class SerializedGenInfoFilterSetting
    {
        [DataMember(Name = "id")]
        internal int GenInfoInternalId { get; set; }

        [DataMember(Name = "value")]
        internal string Value { get; set; }

        [DataMember(Name = "values")]
        internal List<string> Values { get; set; }

        [DataMember(Name = "compare")]
        internal FilterSettingOperator? Operator { get; set; }
    }
}
