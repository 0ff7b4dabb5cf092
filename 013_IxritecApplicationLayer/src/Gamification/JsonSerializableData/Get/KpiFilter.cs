/*
 * A node of a KPI filter tree deserialized from JSON. A node with a non-empty Filters list is a
 * group carrying Logic; otherwise it is a leaf made of Operator and Value. Json always returns
 * null for this type.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Ixritec.ApplicationLayer.Gamification.Components;

namespace Ixritec.ApplicationLayer.Gamification.JsonSerializableData.Get
{
    class KpiFilter : IKpiFilter
    {
        [JsonProperty("id")]
        public string Id { get; private set; }

        [JsonProperty("id2")]
        public string Id2 { get; private set; }

        [JsonProperty("operator")]
        public string Operator { get; private set; }

        [JsonProperty("value")]
        public string Value { get; private set; }

        [JsonProperty("logic")]
        internal string Logic { get; private set; }

        [JsonProperty("filters")]
        internal List<KpiFilter> Filters { get; private set; }

        public JRaw Json => null;

        [JsonIgnore]
        public bool IsGroup => Filters != null && Filters.Any();

        [JsonIgnore]
        public bool IsValidLeaf => Operator != null;

        /// <summary>
        /// Requires a non-null Operator before asking KpiOperatorConverter whether that operator
        /// takes a value.
        /// </summary>
        [JsonIgnore]
        public bool IsOperatorWithValue =>
            IsValidLeaf && KpiOperatorConverter.IsOperatorWithValue(Operator);
    }
}
