/*
 * Holds the historical order items that belong to one final order and keeps a running total of
 * their values without VAT, updated as internal callers add items.
 */
using System.Collections.Generic;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Documents.Orders;

namespace Ixritec.ApplicationLayer.Payments
{
    public class HistoricalPaymentFinalOrder
    {
        private readonly FinalOrder _finalOrder;
        private readonly List<HistoricalPaymentOrderItem> _historicalPaymentOrderItems;
        private decimal _value;

        internal HistoricalPaymentFinalOrder(FinalOrder finalOrder)
        {
            _finalOrder = finalOrder;
            _historicalPaymentOrderItems = new List<HistoricalPaymentOrderItem>();
            _value = 0;
        }

        public FinalOrder FinalOrder => _finalOrder;

        /// <summary>
        /// Wraps the live list, so items added later also appear in presenters taken afterwards.
        /// </summary>
        public CollectionPresenter<HistoricalPaymentOrderItem> ReadOnlyOrderItems =>
            new CollectionPresenter<HistoricalPaymentOrderItem>(_historicalPaymentOrderItems);

        public decimal Value => _value;

        internal void AddHistoricalPaymentOrderItem(HistoricalPaymentOrderItem historicalPaymentOrderItem)
        {
            _historicalPaymentOrderItems.Add(historicalPaymentOrderItem);
            // An item of 8.00 added to a total of 20.00 makes Value 28.00 at once; there is no
            // caching step as in the type groups.
            _value += historicalPaymentOrderItem.Value;
        }
    }
}
