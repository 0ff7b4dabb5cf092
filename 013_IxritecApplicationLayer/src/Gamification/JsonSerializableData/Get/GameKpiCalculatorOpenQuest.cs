/*
 * Scores an incremental KPI without a cap: every per units of floored progress earn points, with
 * no upper limit.
 */
namespace Ixritec.ApplicationLayer.Gamification.JsonSerializableData.Get
{
    public class GameKpiCalculatorOpenQuest : GameKpiDataCalculator
    {
        private decimal _points;
        private decimal _per;
        private int? _floor;

        public GameKpiCalculatorOpenQuest(decimal points, decimal per, int? floor)
        {
            _points = points;
            _per = per;
            _floor = floor;
        }

        internal override bool HasCap()
        {
            return false;
        }

        internal override int GetDisplayPoints()
        {
            return (int) _points;
        }

        internal override decimal? GetTarget()
        {
            return null;
        }

        internal override decimal CalculateScore(decimal? kpiValue, decimal? denominator)
        {
            // With points 10 and per 2, a KPI value of 7 and no denominator rounds 3.5 to 4 units
            // and scores 40. With denominator 2, the progress of 3.5 is not rounded, and 1.75 × 10
            // = 17.5 becomes 18.
            return CalculateScoreFromProgress(GetProgress(kpiValue.Value, denominator), _points, _per,
                denominator == null);
        }

        /// <summary>
        /// Applies the same floor rule as the capped calculator: per × floor is subtracted before
        /// progress is measured.
        /// </summary>
        internal override decimal GetFlooredKpiValue(decimal kpiValue)
        {
            if (_floor != null)
            {
                var subtrahend = _per * (int) _floor;
                kpiValue = kpiValue - subtrahend;
            }

            return kpiValue;
        }
    }
}
