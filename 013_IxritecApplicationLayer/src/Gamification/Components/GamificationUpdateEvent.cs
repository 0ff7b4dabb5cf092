/*
 * Collects the outcome of one gamification update: new KPI values keyed by KPI id, new metric
 * values keyed by game id and then metric name, and a list of GameEvent records. Calculators write
 * into it through the Update, Set and Increase methods. They read pending values back through the
 * Get methods, which prefer a pending value over what the game or KPI already stores.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using Ixritec.ApplicationLayer.Gamification.JsonSerializableData.Get;

namespace Ixritec.ApplicationLayer.Gamification.Components
{
    internal class GamificationUpdateEvent
    {
        internal List<GameEvent> GameEvents { get; }

        /// <summary>
        /// Last write wins per KPI id.
        /// </summary>
        private readonly Dictionary<int, decimal> _kpiValueUpdates;

        private readonly Dictionary<int, Dictionary<string, decimal>> _gameMetricUpdates;

        internal long Timestamp { get; }

        internal GamificationUpdateEvent()
        {
            // Stored as UTC ticks, while each GameEvent's Timestamp uses local DateTime.Now.
            Timestamp = DateTime.UtcNow.Ticks;

            _kpiValueUpdates = new Dictionary<int, decimal>();
            _gameMetricUpdates = new Dictionary<int, Dictionary<string, decimal>>();
            GameEvents = new List<GameEvent>();
        }

        internal void UpdateKpiValue(int id, decimal kpiValue)
        {
            _kpiValueUpdates[id] = kpiValue;
        }

        /// <summary>
        /// Adds a LevelUp event every time, but the Level metric is recorded only if it differs
        /// from the game's stored metric.
        /// </summary>
        internal void IncreaseLevel(UserGame game, int newLevel)
        {
            var levelUpEvent = new GameEvent()
            {
                Guid = Guid.NewGuid(),
                Type = GameEventType.LevelUp,
                Timestamp = DateTime.Now,
                RefValue1 = newLevel,
                GameId = game.Id
            };

            GameEvents.Add(levelUpEvent);
            UpdateMetricValue(game, "Level", newLevel);
        }

        /// <summary>
        /// Each score is recorded only when it differs from the stored metric or that metric
        /// doesn't exist yet.
        /// </summary>
        internal void SetTotalScores(UserGame game, decimal totalScore, decimal totalMandatoryScore)
        {
            UpdateMetricValue(game, "Score", totalScore);
            UpdateMetricValue(game, "ScoreMandatory", totalMandatoryScore);
        }

        /// <summary>
        /// Unlike UpdateMetricValue, this always writes the new value. Earned points are the new
        /// value minus the pending or stored value, or minus 0 if neither exists. For example,
        /// stored 10 and new 15 give a PointsEarned event with RefValue2 "5", plus a QuestCompleted
        /// event if the KPI has a cap. An equal or lower value writes the metric but adds no event.
        /// </summary>
        internal void UpdateQuestPoints(UserGame game, GameKpi gameKpi, decimal newValue)
        {
            var currentMetricValue = GetCurrentMetricValue(game, gameKpi);
            var earnedPoints = decimal.Subtract(newValue, currentMetricValue);

            if (!_gameMetricUpdates.TryGetValue(game.Id, out var gameEntry))
            {
                gameEntry = new Dictionary<string, decimal>();
                _gameMetricUpdates[game.Id] = gameEntry;
            }
            gameEntry[gameKpi.MetricName] = newValue;

            if (earnedPoints > decimal.Zero)
            {
                var earnedScoreEvent = new GameEvent()
                {
                    Guid = Guid.NewGuid(),
                    Type = GameEventType.PointsEarned,
                    Timestamp = DateTime.Now,
                    RefValue1 = gameKpi.Id,
                    RefValue2 = earnedPoints.ToString(CultureInfo.InvariantCulture),
                    GameId = game.Id
                };

                GameEvents.Add(earnedScoreEvent);
                
                if (gameKpi.HasCap())
                {
                    var completedEvent = new GameEvent()
                    {
                        Guid = Guid.NewGuid(),
                        Type = GameEventType.QuestCompleted,
                        Timestamp = DateTime.Now,
                        RefValue1 = gameKpi.Id,
                        GameId = game.Id
                    };

                    GameEvents.Add(completedEvent);
                }
            }
        }

        /// <summary>
        /// RefValue2 pairs progress and target, e.g. "1,234.5/2,000" in a culture with comma
        /// grouping; the GameId comes from the KPI.
        /// </summary>
        internal void UpdateProgressAtCustomer(GameKpi gameKpi, decimal newValue, decimal target, int customerId)
        {
            var kpiEvent = new GameEvent()
            {
                Guid = Guid.NewGuid(),
                Type = GameEventType.ProgressIncreased,
                Timestamp = DateTime.Now,
                RefValue1 = gameKpi.Id,
                RefValue2 = ConvertToTwoDecimalPlaces(newValue) + "/" + ConvertToTwoDecimalPlaces(target),
                RefValue3 = customerId,
                GameId = gameKpi.GameId
            };
            GameEvents.Add(kpiEvent);
        }
        
        /// <summary>
        /// Uses the same format as progress events, with maxCustomerCount widened to decimal; 2 of
        /// 3 customers gives "2/3".
        /// </summary>
        internal void UpdateNumberOfCompletedCustomers(GameKpi gameKpi, decimal newValue, int maxCustomerCount, int customerId)
        {
            var kpiEvent = new GameEvent()
            {
                Guid = Guid.NewGuid(),
                Type = GameEventType.CustomerCompletionIncreased,
                Timestamp = DateTime.Now,
                RefValue1 = gameKpi.Id,
                RefValue2 = ConvertToTwoDecimalPlaces(newValue) + "/" + ConvertToTwoDecimalPlaces(maxCustomerCount),
                RefValue3 = customerId,
                GameId = gameKpi.GameId
            };
            GameEvents.Add(kpiEvent);
        }

        /// <summary>
        /// Returns the pending value first, else the KPI's stored KpiValue.
        /// </summary>
        internal decimal GetCurrentKpiValue(GameKpi kpi)
        {
            return _kpiValueUpdates.TryGetValue(kpi.Id, out var result) ? result : kpi.KpiValue;
        }

        /// <summary>
        /// Falls back to the game's stored metric, and then to zero.
        /// </summary>
        internal decimal GetCurrentMetricValue(UserGame game, GameKpi gameKpi)
        {
            if (_gameMetricUpdates.ContainsKey(game.Id) && _gameMetricUpdates[game.Id].ContainsKey(gameKpi.MetricName))
            {
                return _gameMetricUpdates[game.Id][gameKpi.MetricName];
            }

            return game.FindMetric(gameKpi.MetricName)?.Value ?? decimal.Zero;
        }

        /// <summary>
        /// Null means no pending change, not a zero value.
        /// </summary>
        internal decimal? GetKpiValueIfChanged(GameKpi gameKpi)
        {
            decimal? result = null;
            if (_kpiValueUpdates.ContainsKey(gameKpi.Id))
            {
                result = _kpiValueUpdates[gameKpi.Id];
            }
            return result;
        }

        /// <summary>
        /// Null when the KPI's game has no pending value under the KPI's metric name.
        /// </summary>
        internal decimal? GetMetricIfChanged(GameKpi gameKpi)
        {
            decimal? result = null;
            if (_gameMetricUpdates.TryGetValue(gameKpi.GameId, out var gameEntry))
            {
                if (gameEntry.TryGetValue(gameKpi.MetricName, out var value))
                {
                    result = value;
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the event's own inner dictionary when one exists, so changes by the caller land
        /// in the event; otherwise returns a new empty dictionary that isn't stored here.
        /// </summary>
        internal Dictionary<string, decimal> GetUpdatedMetricsValues(int gameId)
        {
            if (!_gameMetricUpdates.TryGetValue(gameId, out var result))
            {
                result = new Dictionary<string, decimal>();
            }

            return result;
        }

        /// <summary>
        /// Zero when the metric has no pending value. Otherwise the result is pending minus stored,
        /// e.g. 15 - 10 = 5, or the whole pending value if the game has no such metric.
        /// </summary>
        internal decimal GetMetricDifference(UserGame game, GameKpi gameKpi)
        {
            var result = default(decimal);

            var newValue = GetMetricIfChanged(gameKpi);
            if (newValue.HasValue)
            {
                var metric = game.FindMetric(gameKpi.MetricName);
                if (metric != null)
                {
                    result = newValue.Value - metric.Value;
                }
                else
                {
                    result = newValue.Value;
                }
            }

            return result;
        }

        /// <summary>
        /// Timestamp isn't considered; an event with no pending values and no game events counts as
        /// empty.
        /// </summary>
        internal bool IsEmpty()
        {
            return !_kpiValueUpdates.Any() && !_gameMetricUpdates.Any() && !GameEvents.Any();
        }

        /// <summary>
        /// Skips writes that would only repeat the stored value, so updates that change nothing
        /// leave IsEmpty true.
        /// </summary>
        private void UpdateMetricValue(UserGame game, string metricName, decimal newValue)
        {
            var metric = game.FindMetric(metricName);
            if (metric == null || metric.Value != newValue)
            {
                if (!_gameMetricUpdates.TryGetValue(game.Id, out var gameEntry))
                {
                    gameEntry = new Dictionary<string, decimal>();
                    _gameMetricUpdates[game.Id] = gameEntry;
                }
                gameEntry[metricName] = newValue;
            }
        }

        /// <summary>
        /// "#,0.##" gives current-culture group separators, at least one integer digit and at most
        /// two rounded decimals, e.g. 1234.567 becomes "1,234.57" in en-US; null yields an empty
        /// string.
        /// </summary>
        private static string ConvertToTwoDecimalPlaces(decimal? value)
        {
            if (value == null)
            {
                return string.Empty;
            }
            return string.Format(CultureInfo.CurrentCulture, "{0:#,0.##}", value.Value);
        }
    }
}
