/*
 * Represents one game of a user, read from JSON, with its active and display periods, definition,
 * KPIs and metrics. Metrics are looked up by name through a dictionary built on first use. The
 * current level falls back to 1 and the score to 0 when the metric is absent. ApplyUpdates returns
 * a new UserGame in which KPIs and metrics changed by an update event replace the old ones, and it
 * does not reassign its own fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Ixritec.ApplicationLayer.Gamification.Components;

namespace Ixritec.ApplicationLayer.Gamification.JsonSerializableData.Get
{
    internal class UserGame
    {
        /// <summary>
        /// Built on the first FindMetric call and never rebuilt, so it reflects Metrics as they
        /// were then. ToDictionary throws if two metrics share a name.
        /// </summary>
        [JsonIgnore]
        private Dictionary<string, Metric> _metricsDictionary;

        [JsonProperty("id")]
        internal int Id { get; private set; }

        [JsonProperty("name")]
        internal string Name { get; private set; }

        [JsonProperty("description")]
        internal string Description { get; private set; }

        [JsonProperty("activeFrom")]
        internal DateTime ActiveFrom { get; private set; }

        [JsonProperty("activeTill")]
        internal DateTime ActiveTill { get; private set; }

        [JsonProperty("showFrom")]
        internal DateTime? ShowFrom { get; private set; }

        [JsonProperty("showTill")]
        internal DateTime? ShowTill { get; private set; }

        [JsonProperty("dateCreated")]
        internal DateTime? DateCreated { get; private set; }

        [JsonProperty("definition")]
        internal GameDefinition Definition { get; private set; }

        [JsonProperty("kpis")]
        internal List<GameKpi> Kpis { get; private set; }

        [JsonProperty("metrics")]
        internal List<Metric> Metrics { get; private set; }

        [JsonProperty("isManager")]
        internal bool IsManager { get; private set; }

        [JsonProperty("isTargetMode")]
        internal bool IsTargetMode { get; private set; }

        [JsonProperty("target")]
        internal decimal Target { get; private set; }

        internal Metric FindMetric(string metricName)
        {
            if (_metricsDictionary == null)
            {
                _metricsDictionary = Metrics.ToDictionary(x => x.MetricName, x => x);
            }

            _metricsDictionary.TryGetValue(metricName, out var metric);
            return metric;
        }

        internal GameKpi FindKpi(int? id)
        {
            GameKpi kpi = null;

            if (id != null)
            {
                // Gives null for a null id or an unknown one; when ids repeat, Find returns the
                // first match.
                kpi = Kpis.Find(x => x.Id == id.Value);
            }

            return kpi;
        }

        internal int GetCurrentLevel()
        {
            // Without a Level metric the level is 1. The cast truncates a stored value toward
            // zero, so 2.7 gives 2.
            return (int)(FindMetric(Metric.MetricLevel)?.Value ?? decimal.One);
        }

        internal decimal GetCurrentScore()
        {
            return FindMetric(Metric.MetricScore)?.Value ?? decimal.Zero;
        }

        internal UserGame ApplyUpdates(GamificationUpdateEvent updateEvent)
        {
            // Scalar fields and Definition are shared with the original, and only Kpis and Metrics
            // are rebuilt. The new instance's metric cache starts empty.
            var updatedGame = new UserGame
            {
                Id = Id,
                Name = Name,
                Description = Description,
                ActiveFrom = ActiveFrom,
                ActiveTill = ActiveTill,
                ShowFrom = ShowFrom,
                ShowTill = ShowTill,
                DateCreated = DateCreated,
                Definition = Definition,
                Kpis = Kpis.Select(x =>
                {
                    // KPIs with no changed value in the event are reused unchanged.
                    decimal? kpiValue = updateEvent.GetKpiValueIfChanged(x);

                    return kpiValue != null
                        ? x.ApplyUpdate(kpiValue.Value, updateEvent.Timestamp)
                        : x;
                })
                .ToList(),
                Metrics = new List<Metric>(),
                IsManager = IsManager,
                IsTargetMode = IsTargetMode,
                Target = Target
            };

            // Maps each metric name updated for this game id to its new value.
            var updatedMetrics = updateEvent.GetUpdatedMetricsValues(Id);

            // Metrics named in the update are skipped here and added again below with the event
            // timestamp. Unchanged metrics keep their order and updated ones move to the end: with
            // Score then Level stored and only Score updated, the result is Level, then the new
            // Score.
            foreach (var metric in Metrics)
            {
                if (!updatedMetrics.ContainsKey(metric.MetricName))
                {
                    updatedGame.Metrics.Add(metric);
                }
            }

            foreach (var metricData in updatedMetrics)
            {
                updatedGame.Metrics.Add(new Metric(Id, metricData.Key, metricData.Value, updateEvent.Timestamp));
            }

            return updatedGame;
        }
    }
}
