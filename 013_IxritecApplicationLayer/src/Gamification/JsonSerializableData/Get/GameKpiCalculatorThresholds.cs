/*
 * Scores a KPI whose value is already a points amount: the score is the KPI value itself, and the
 * target is always 1.
 */
using System;
using System.Collections.Generic;

namespace Ixritec.ApplicationLayer.Gamification.JsonSerializableData.Get
{
    public class GameKpiCalculatorThresholds : GameKpiDataCalculator
    {
        private List<ThresholdData> _thresholds;

        public GameKpiCalculatorThresholds(List<ThresholdData> thresholds)
        {
            _thresholds = thresholds;
        }

        internal override bool HasCap() => false;

        internal override int GetDisplayPoints()
        {
            // Starts from 0, so an empty list, or one with only negative points, displays 0.
            decimal maxPoints = 0;
            foreach (var threshold in _thresholds) maxPoints = Math.Max(maxPoints, threshold.Points);
            return (int) maxPoints;
        }

        internal override decimal? GetTarget() => 1;

        /// <summary>
        /// The denominator is ignored, and a null value scores 0.
        /// </summary>
        internal override decimal CalculateScore(decimal? kpiValue, decimal? denominator) =>
            kpiValue.GetValueOrDefault();
    }
}
