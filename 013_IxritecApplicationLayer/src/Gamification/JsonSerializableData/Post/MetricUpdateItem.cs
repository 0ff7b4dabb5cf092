/*
 * Immutable upload entry carrying one named metric's new value for a game; all three values are
 * fixed in the constructor and serialized under their JsonProperty names.
 */
using Newtonsoft.Json;

namespace Ixritec.ApplicationLayer.Gamification.JsonSerializableData.Post
{
	internal class MetricUpdateItem
	{
		[JsonProperty("gameId")]
		internal int GameId { get; }

		[JsonProperty("metricName")]
		internal string MetricName { get; }

		[JsonProperty("value")]
		internal decimal Value { get; }

		internal MetricUpdateItem(int gameId, string metricName, decimal value)
		{
			GameId = gameId;
			MetricName = metricName;
			Value = value;
		}
	}
}
