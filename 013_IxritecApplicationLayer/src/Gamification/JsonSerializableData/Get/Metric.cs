/*
 * One named metric value of a game, with the game id and update timestamp, read from JSON or
 * created by UserGame.ApplyUpdates.
 */
using Newtonsoft.Json;

namespace Ixritec.ApplicationLayer.Gamification.JsonSerializableData.Get
{
    internal class Metric
    {
        /// <summary>
        /// UserGame finds the Score and Level metrics by these exact names, so a metric stored
        /// under any other spelling is not found.
        /// </summary>
        public const string MetricScore = "Score";
        public const string MetricLevel = "Level";
        public const string MetricScoreMandatory = "ScoreMandatory";

        [JsonProperty("gameId")]
        internal int GameId { get; private set; }

        [JsonProperty("metricName")]
        internal string MetricName { get; private set; }

        [JsonProperty("value")]
        internal decimal Value { get; private set; }

        [JsonProperty("updated")]
        internal long Updated { get; private set; }

        internal Metric()
        { }

        internal Metric(int gameId, string metricName, decimal metricValue, long timestamp)
        {
            GameId = gameId;
            MetricName = metricName;
            Value = metricValue;
            Updated = timestamp;
        }
    }
}
