/*
 * Scores a KPI by counting completed customers. Create passes Points, passes Per as the
 * per-customer target and passes Cap as the required customer count.
 */
using System;
using System.Linq;

namespace Ixritec.ApplicationLayer.Gamification.JsonSerializableData.Get
{
    public class GameKpiCalculatorCustomer : GameKpiDataCalculator
    {
        /// <summary>
        /// A required count with this value means every customer has to be completed.
        /// </summary>
        private const int ALL_CUSTOMERS = -1;

        private readonly decimal _points;
        private readonly decimal _targetPerCustomer;
        private readonly decimal? _requiredCustomersCount;

        public GameKpiCalculatorCustomer(decimal points, decimal targetPerCustomer, decimal? requiredCustomersCount)
        {
            _points = points;
            _targetPerCustomer = targetPerCustomer;
            _requiredCustomersCount = requiredCustomersCount;
        }

        /// <summary>
        /// Any non-zero count counts as a cap, including ALL_CUSTOMERS.
        /// </summary>
        internal override bool HasCap() => _requiredCustomersCount.HasValue && _requiredCustomersCount != 0;

        internal override int GetDisplayPoints()
        {
            // A null, zero or negative count displays the plain points. Otherwise it displays
            // count × points, for example 3 × 5 = 15.
            return !_requiredCustomersCount.HasValue || _requiredCustomersCount <= 0
                ? decimal.ToInt32(_points)
                : (int) (_requiredCustomersCount * _points);
        }

        internal override decimal? GetTarget() => _targetPerCustomer;

        /// <summary>
        /// This calculator scores only through the overload that takes customer counts.
        /// </summary>
        internal override decimal CalculateScore(decimal? kpiValue, decimal? denominator)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// With no count, the score is completed × points. With ALL_CUSTOMERS, points are paid once
        /// and only when every customer is done, otherwise 0. A positive requirement is lowered to
        /// the customer total, so required 3 with 2 customers needs only 2 yet still pays 3 ×
        /// points. Other negative counts score 0.
        /// </summary>
        internal decimal? CalculateScore(int numOfCompletedCustomers, int totalCustomers)
        {
            var score = 0M;
            if (!_requiredCustomersCount.HasValue || _requiredCustomersCount == 0)
            {
                score = numOfCompletedCustomers * _points;
            }
            else if (_requiredCustomersCount == ALL_CUSTOMERS && numOfCompletedCustomers == totalCustomers)
            {
                score = _points;
            }
            else if (_requiredCustomersCount > 0)
            {
                var requiredCustomersCountOrLess = Math.Min((int) _requiredCustomersCount, totalCustomers);
                if (numOfCompletedCustomers >= requiredCustomersCountOrLess)
                {
                    score = _requiredCustomersCount.Value * _points;
                }
            }

            return score;
        }
    }
}
