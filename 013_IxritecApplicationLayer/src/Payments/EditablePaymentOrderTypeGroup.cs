/*
 * Keeps a running total value and paid item count over the payment orders of one order type, and
 * re-raises changes to them as its own events. The constructor and AddOrderToGroup add each order
 * into the totals and subscribe to that order's change events. Any later order change recomputes
 * both totals, and each event fires only when its total actually differs. SetActualOrders must run
 * before Count or GetOrders, which read the subset it builds. InternalDispose unsubscribes from
 * and disposes every order.
 */
using System;
using System.Linq;
using Ixritec.ApplicationLayer.Codelists;
using System.Collections.Generic;
using Ixritec.ApplicationLayer.Core.Presenters;

namespace Ixritec.ApplicationLayer.Payments
{
    /// <summary>
    /// Represents a group of EditablePaymentFinalOrders related to particular OrderType
    /// <para>HANDLE ALWAYS DISPOSE FROM TOP LEVEL</para>
    /// </summary>
    public class EditablePaymentOrderTypeGroup
    {
        private readonly CodelistItem _orderType;
        private readonly List<EditablePaymentFinalOrder> _allOrders;
        /// <summary>
        /// Stays null until SetActualOrders runs, so Count throws a null reference exception before
        /// then.
        /// </summary>
        private List<EditablePaymentFinalOrder> _actualOrders;
        /// <summary>
        /// Null until some order has a non-null value; null values are skipped, so orders valued 5
        /// and null total 5, and all-null orders total null.
        /// </summary>
        private decimal? _value;
        private int _paidItemCount;

        public event EventHandler ValueChanged;
        public event EventHandler PaidItemCountChanged;

        internal EditablePaymentOrderTypeGroup(CodelistItem orderType, List<EditablePaymentFinalOrder> orders)
        {
            _orderType = orderType;

            _allOrders = orders;

            foreach (var editablePaymentFinalOrder in _allOrders)
            {
                CalculatePaidCount(editablePaymentFinalOrder);
                HookOrderItemEvent(editablePaymentFinalOrder);
            }
        }

        private void CalculatePaidCount(EditablePaymentFinalOrder editablePaymentFinalOrder)
        {
            // Starts the total at zero on the first non-null value, because adding to a null
            // decimal? leaves it null.
            if (_value == null && editablePaymentFinalOrder.Value != null) _value = 0;

            if (editablePaymentFinalOrder.Value != null) _value = (_value + (editablePaymentFinalOrder.Value ?? 0));
            _paidItemCount += editablePaymentFinalOrder.PaidItemCount;
        }

        private void HookOrderItemEvent(EditablePaymentFinalOrder editablePaymentFinalOrder)
        {
            // Both events share one handler, which recomputes both totals whichever one changed.
            editablePaymentFinalOrder.PaidItemCountChanged += HandleValueChanged;
            editablePaymentFinalOrder.ValueChanged += HandleValueChanged;

        }

        public int PaidItemCount => _paidItemCount;
        public decimal? Value => _value;

        /// <summary>
        /// TOTAL items, no matter will they be paid or not
        /// </summary>
        public int Count => (_actualOrders.Count);

        public CodelistItem OrderType => _orderType;

        /// <summary>
        /// Filters the full order list, not the subset chosen by SetActualOrders.
        /// </summary>
        public CollectionPresenter<EditablePaymentFinalOrder> GetOnlyPaidOrders() => new CollectionPresenter<EditablePaymentFinalOrder>(_allOrders.Where(editablePaymentFinalOrder => editablePaymentFinalOrder.PaidItemCount > 0).ToList());

        public List<EditablePaymentFinalOrder> GetOrders() => _actualOrders;

        internal List<EditablePaymentFinalOrder> GetAllOrders() => _allOrders;

        internal void InternalDispose()
        {
            // Orders added through AddBookingSheetOrder are in this list too, so they are unhooked
            // and disposed as well.
            if (_allOrders != null)
            {
                foreach (var editablePaymentFinalOrder in _allOrders)
                {
                    editablePaymentFinalOrder.PaidItemCountChanged -= HandleValueChanged;
                    editablePaymentFinalOrder.ValueChanged -= HandleValueChanged;

                    editablePaymentFinalOrder.InternalDispose();
                }
            }
        }

        private void AddOrderToGroup(EditablePaymentFinalOrder editablePaymentFinalORder)
        {
            _allOrders.Add(editablePaymentFinalORder);
            CalculatePaidCount(editablePaymentFinalORder);

            HookOrderItemEvent(editablePaymentFinalORder);
        }

        /// <summary>
        /// Matches on FinalOrderInternalId, so a different instance of the same order counts as
        /// present; AddBookingSheetOrder does not run this check itself.
        /// </summary>
        internal bool ContainsBookingSheetOrder(EditablePaymentFinalOrder order) => _allOrders.Any(x => x.FinalOrder.FinalOrderInternalId == order.FinalOrder.FinalOrderInternalId);

        internal void AddBookingSheetOrder(EditablePaymentFinalOrder order)
        {
            AddOrderToGroup(order);
        }

        internal void SetActualOrders(List<int> orderItems)
        {
            // Keeps the orders whose id, cast to int, appears in orderItems; ids with no order in
            // this group are ignored. Orders added to the group afterwards are not in this subset
            // until it is called again.
            _actualOrders = new List<EditablePaymentFinalOrder>(_allOrders.Where(x => orderItems.Contains((int)x.FinalOrder.FinalOrderInternalId)).ToList());
        }

        internal EditablePaymentFinalOrder GetFinalOrder(EditablePaymentFinalOrder finalOrder) => _allOrders.FirstOrDefault(x => x.FinalOrder.FinalOrderInternalId == finalOrder.FinalOrder.FinalOrderInternalId);

        /// <summary>
        /// A null argument matches only a group whose order type is null; otherwise
        /// CodelistItem.Equals decides.
        /// </summary>
        internal bool Equals(CodelistItem codelistItem) => codelistItem != null ? OrderType != null && OrderType.Equals(codelistItem) : OrderType == null;

        private void HandleValueChanged(object sender, EventArgs e)
        {
            // Snapshots the old totals so an event fires only on a real change; a value going from
            // 10 to 10 raises nothing.
            var oldValue = _value;
            var oldCount = _paidItemCount;

            UpdateValueAndCount();

            if (oldValue != _value) RaiseValueChangedEvent();
            if (oldCount != _paidItemCount) RaisePaidItemCountChangedEvent();
        }

        private void UpdateValueAndCount()
        {
            // Rebuilds the totals from every order instead of adjusting them by a difference,
            // since the handler does not receive the order's old value.
            _value = null;
            _paidItemCount = 0;
            foreach (var editablePaymentFinalOrder in _allOrders)
            {
                if (_value == null && editablePaymentFinalOrder.Value != null) _value = 0;

                if (editablePaymentFinalOrder.Value != null) _value = (_value + (editablePaymentFinalOrder.Value ?? 0));

                _paidItemCount += editablePaymentFinalOrder.PaidItemCount;
            }
        }

        private void RaisePaidItemCountChangedEvent()
        {
            PaidItemCountChanged?.Invoke(this, EventArgs.Empty);
        }

        private void RaiseValueChangedEvent()
        {
            ValueChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
