/*
 * Groups historical final orders by an order type codelist item and totals their values. Internal
 * callers add orders one at a time, and consumers read the type, a presenter over the orders and
 * the sum.
 */
using System.Collections.Generic;
using System.Linq;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core.Presenters;

namespace Ixritec.ApplicationLayer.Payments
{
    public class HistoricalPaymentOrderTypeGroup
    {
        private readonly CodelistItem _orderType;
        private readonly List<HistoricalPaymentFinalOrder> _historicalPaymentFinalOrders;
        private decimal? _value;

        internal HistoricalPaymentOrderTypeGroup(CodelistItem orderType)
        {
            _orderType = orderType;
            _historicalPaymentFinalOrders = new List<HistoricalPaymentFinalOrder>();
        }

        public CodelistItem OrderType => _orderType;

        /// <summary>
        /// Summed and cached on the first read, so orders added after that read are not counted in
        /// Value. With no orders the total is 0.
        /// </summary>
        public decimal Value => _value ?? (_value = _historicalPaymentFinalOrders.Sum(x => x.Value)).Value;

        public CollectionPresenter<HistoricalPaymentFinalOrder> FinalOrders =>
            new CollectionPresenter<HistoricalPaymentFinalOrder>(_historicalPaymentFinalOrders);

        /// <summary>
        /// Appends without any duplicate check; an order added twice is counted twice in the first
        /// computed total.
        /// </summary>
        internal void AddHistoricalPaymentFinalOrder(HistoricalPaymentFinalOrder historicalPaymentFinalOrder)
        {
            _historicalPaymentFinalOrders.Add(historicalPaymentFinalOrder);
        }
    }
}
