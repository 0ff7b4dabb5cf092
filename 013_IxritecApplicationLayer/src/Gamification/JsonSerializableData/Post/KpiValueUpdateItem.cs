/*
 * Immutable pair of a game KPI id and its new value for upload; JsonProperty lets Json.NET write
 * the internal getters.
 */
using Newtonsoft.Json;

namespace Ixritec.ApplicationLayer.Gamification.JsonSerializableData.Post
{
	internal class KpiValueUpdateItem
	{
		[JsonProperty("gameKpiId")]
		internal int GameKpiId { get; }

		[JsonProperty("value")]
		internal decimal Value { get; }

		internal KpiValueUpdateItem(int gameKpiId, decimal value)
		{
			GameKpiId = gameKpiId;
			Value = value;
		}
	}
}
