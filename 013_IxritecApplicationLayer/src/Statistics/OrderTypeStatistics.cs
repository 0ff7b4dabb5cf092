/*
 * Tracks order totals without VAT for one order type, or for an Other row with no order type,
 * against a grand total fixed at construction. Setting the sum recomputes its whole-number
 * percentage share of that total.
 */
using System;
using Ixritec.ApplicationLayer.Codelists;

namespace Ixritec.ApplicationLayer.Statistics
{
    public class OrderTypeStatistics
    {
        private readonly CodelistItem _orderType;
        private readonly decimal _totalValueWithoutVAT;
        private readonly TypeOfOrderTypeStatistics _type;
        private decimal _sumOrdersTotalValueWithoutVAT;

        internal OrderTypeStatistics(decimal totalValueWithoutVAT)
        {
            _totalValueWithoutVAT = totalValueWithoutVAT;
            _orderType = null;
            _type = TypeOfOrderTypeStatistics.Other;
        }

        internal OrderTypeStatistics(CodelistItem orderType, decimal totalValueWithoutVAT)
        {
            _orderType = orderType;
            _totalValueWithoutVAT = totalValueWithoutVAT;
            _type = TypeOfOrderTypeStatistics.OrderType;
        }

        public TypeOfOrderTypeStatistics Type
        {
            get { return _type; }
        }


        public CodelistItem OrderType
        {
            get { return _orderType; }
        }

        public int NumberOfOrders { get; internal set; }

        public decimal SumOrdersTotalValueWithoutVAT
        {
            get { return _sumOrdersTotalValueWithoutVAT; }
            // Only this setter triggers the recalculation, so assigning the sum keeps the
            // percentage in step. NumberOfOrders is maintained separately.
            internal set
            {
                _sumOrdersTotalValueWithoutVAT = value;
                RecalculatePercentageSumOrdersTotalValueWithoutVAT();
            }
        }

        public int PercentageSumOrdersTotalValueWithoutVAT { get; internal set; }

        /// <summary>
        /// The share is floored to a whole percent. For example, a sum of 333.33 out of a total of
        /// 1000 gives 33.333, which is stored as 33. A zero total yields 0 instead of dividing by
        /// zero.
        /// </summary>
        private void RecalculatePercentageSumOrdersTotalValueWithoutVAT()
        {
            if (_totalValueWithoutVAT == decimal.Zero)
            {
                PercentageSumOrdersTotalValueWithoutVAT = 0;
                return;
            }

            PercentageSumOrdersTotalValueWithoutVAT =
                (int) Math.Floor((_sumOrdersTotalValueWithoutVAT/_totalValueWithoutVAT)*100);
        }
    }
}
