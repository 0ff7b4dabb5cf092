/*
 * Holds one extra KPI filter read from JSON: id, value and the "data" payload kept as unparsed
 * JSON text through JRaw. Id2 and Operator are always null and IsOperatorWithValue always false.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Ixritec.ApplicationLayer.Gamification.JsonSerializableData;

namespace Ixritec.ApplicationLayer.Gamification.JsonSerializableData.Get
{
	internal class AdditionalConfig : IKpiFilter
	{
		[JsonProperty("id")]
		public string Id { get; private set; }

		public string Id2 => null;

		[JsonProperty("value")]
		public string Value { get; private set; }

		[JsonProperty("data")]
		public JRaw Json { get; private set; }

		public string Operator => null;

		public bool IsOperatorWithValue => false;
	}
}
