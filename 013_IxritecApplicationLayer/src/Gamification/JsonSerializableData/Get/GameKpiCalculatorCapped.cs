/*
 * Scores an incremental KPI that has a cap: no points are given until the floored, clamped
 * progress reaches the whole target, and then the full capped amount is awarded.
 */
using System;

namespace Ixritec.ApplicationLayer.Gamification.JsonSerializableData.Get
{
    public class GameKpiCalculatorCapped : GameKpiDataCalculator
    {
        private decimal _points;
        private decimal _per;
        private int? _floor;
        private int _cap;

        public GameKpiCalculatorCapped(decimal points, decimal per, int? floor, int cap)
        {
            _points = points;
            _per = per;
            _floor = floor;
            _cap = cap;
        }

        internal override bool HasCap() => true;

        internal override int GetDisplayPoints()
        {
            // With points 10, per 2, cap 5 and floor 2, the maximum is 5 - 2 = 3 units, so 30
            // points are displayed. Without a floor it would be 50.
            var maxPoints = _floor != null ? _cap - _floor : _cap;
            return (int) (maxPoints * _points);
        }

        internal override decimal? GetTarget()
        {
            var target = _floor != null ? _cap - _floor : _cap;
            return _per * target;
        }

        /// <summary>
        /// Scoring is all or nothing. With per 2, cap 5 and no floor, the target is 10: a KPI value
        /// of 12 is clamped by GetProgress to 10 and scores round(10/2) × points, while 8 scores 0.
        /// kpiValue must not be null.
        /// </summary>
        internal override decimal CalculateScore(decimal? kpiValue, decimal? denominator)
        {
            var progress = GetProgress(kpiValue.Value, denominator);
            var target = GetTarget();
            return progress.CompareTo(target) < 0
                ? 0 : CalculateScoreFromProgress(
                    target.Value,
                    _points,
                    _per,
                    denominator == null);
        }

        /// <summary>
        /// Subtracts per × floor; for example, per 2 and floor 2 turn 12 into 8. GetProgress calls
        /// this before dividing or clamping.
        /// </summary>
        internal override decimal GetFlooredKpiValue(decimal kpiValue)
        {
            var flooredKpiValue = kpiValue;
            if (_floor != null)
            {
                var subtrahend = _per * (int) _floor;
                flooredKpiValue = kpiValue - subtrahend;
            }

            return flooredKpiValue;
        }
    }
}
