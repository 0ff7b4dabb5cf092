/*
 * Turns the current KPI values held in a GamificationUpdateEvent into quest points, total scores
 * and level increases. CalculateMetric scores a KPI and redirects internal KPIs to their parent.
 * CalculateTotalScores sums the positive metrics of non-internal KPIs and raises the level while
 * the next level's threshold is reached and the current level's mandatory quests are done. All
 * results are written through the event.
 */
using Ixritec.ApplicationLayer.Gamification.Components;
using Ixritec.ApplicationLayer.Gamification.JsonSerializableData.Get;

namespace Ixritec.ApplicationLayer.Gamification.Components
{
    class MetricsCalculator
    {
        internal void CalculateMetric(GamificationUpdateEvent gamificationUpdateEvent, UserGame game, GameKpi gameKpi)
        {
            var gameKpiData = gameKpi.GameKpiData;
            if (gameKpi.Internal)
            {
                // An internal KPI is not scored itself; its parent is scored instead, recursively
                // up the parent chain, and nothing happens if the parent is not in the game.
                var parent = game.FindKpi(gameKpiData.ParentId);
                if (parent != null)
                {
                    CalculateMetric(gamificationUpdateEvent, game, parent);
                }
            }
            else
            {
                var calculator = gameKpi.GetCalculator();
                var currentValue = gamificationUpdateEvent.GetCurrentKpiValue(gameKpi);
                // The denominator is optional: it is null when none is configured or when the game
                // does not contain that KPI.
                var denominatorKpi = game.FindKpi(gameKpiData.DenominatorKpi?.Id);
                var denominatorValue = denominatorKpi != null ? (decimal?)gamificationUpdateEvent.GetCurrentKpiValue(denominatorKpi) : null;

                var score = calculator.CalculateScore(currentValue, denominatorValue);
                gamificationUpdateEvent.UpdateQuestPoints(game, gameKpi, score);
            }
        }

        internal void CalculateTotalScores(GamificationUpdateEvent gamificationUpdateEvent, UserGame game)
        {
            var level = game.GetCurrentLevel();
            CalculateTotalScoresInternal(gamificationUpdateEvent, game, level);
        }

        /// <summary>
        /// Recurses once per level gained and records totals only at the final level.
        /// </summary>
        private void CalculateTotalScoresInternal(GamificationUpdateEvent gamificationUpdateEvent, UserGame game, int level)
        {
            decimal totalScore = 0;
            decimal totalScoreForMandotaryQuests = 0;
            bool completedMandatoryQuests = true;

            foreach (var kpi in game.Kpis)
            {
                if (!kpi.Internal)
                {
                    // calculate total scores
                    decimal kpiMetric = gamificationUpdateEvent.GetCurrentMetricValue(game, kpi);
                    // Only positive metrics count; a zero or negative metric adds nothing and
                    // leaves a mandatory quest uncompleted.
                    var kpiNotZero = kpiMetric > 0;

                    if (kpiNotZero)
                    {
                        totalScore += kpiMetric;
                        if (kpi.Mandatory)
                        {
                            totalScoreForMandotaryQuests += kpiMetric;
                        }
                    }

                    // check whether the mandatory quests of the current level are completed
                    if (kpi.Mandatory)
                    {
                        // A mandatory quest tied to another level still adds to the totals above
                        // but is skipped in the completion check; one with no level is checked at
                        // every level.
                        if (kpi.Level != null)
                        {
                            if (kpi.Level != level)
                            {
                                continue;
                            }
                        }

                        completedMandatoryQuests &= kpiNotZero;
                    }
                }
            }

            // This is null at the top level, which ends the promotion.
            LevelDefinition nextLevel = game.Definition.GetLevelDefinition(level + 1);

            // Example: at level 1 with total 150, a level-2 threshold of 100, and every mandatory
            // level-1 quest positive, the game moves to level 2 and is re-evaluated against level
            // 3.
            if (nextLevel != null && completedMandatoryQuests &&
                nextLevel.Threshold <= totalScore)
            {
                level += 1;
                gamificationUpdateEvent.IncreaseLevel(game, level);
                CalculateTotalScoresInternal(gamificationUpdateEvent, game, level);
            }
            else
            {
                gamificationUpdateEvent.SetTotalScores(game, totalScore, totalScoreForMandotaryQuests);
            }
        }
    }
}
