/*
 * Upload payload that bundles KPI value updates, metric updates and timeline events into one JSON
 * object, with events written under the "timelineEvents" key. The constructor keeps the given list
 * references as they are.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Ixritec.ApplicationLayer.Gamification.JsonSerializableData.Post
{
	internal class GamificationUpdateRequest
	{
		[JsonProperty("kpiValueUpdates")]
		internal readonly List<KpiValueUpdateItem> KpiUpdates;

		[JsonProperty("metricUpdates")]
		internal readonly List<MetricUpdateItem> MetricUpdates;

		[JsonProperty("timelineEvents")]
		public List<GameEventUpdateItem> GameEventUpdates;

		internal GamificationUpdateRequest(
			List<KpiValueUpdateItem> kpiUpdates,
			List<MetricUpdateItem> metricUpdates,
			List<GameEventUpdateItem> gameEventUpdates)
		{
			KpiUpdates = kpiUpdates;
			MetricUpdates = metricUpdates;
			GameEventUpdates = gameEventUpdates;
		}
	}
}
