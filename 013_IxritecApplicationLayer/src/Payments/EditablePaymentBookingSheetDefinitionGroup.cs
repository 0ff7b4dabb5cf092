/*
 * Groups payment orders that share one booking sheet definition and keeps a running total of their
 * values and paid item counts. Orders come in through the constructor or AddBookingSheetOrder, and
 * the group subscribes to each order's change events. When an order changes, the group recomputes
 * both totals from every order and raises its own event only for a total that differs.
 * SetActualBookingSheetOrders must run before Count or GetFinalBookingSheetOrders, which read the
 * filtered subset. InternalDispose unsubscribes from the orders and disposes them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.ApplicationLayer.BookingSheets;
using Ixritec.ApplicationLayer.BookingSheets.Definition;
using Ixritec.ApplicationLayer.Core.Presenters;

namespace Ixritec.ApplicationLayer.Payments
{
    public class EditablePaymentBookingSheetDefinitionGroup
    {
        public event EventHandler ValueChanged;
        public event EventHandler PaidItemCountChanged;

        // FIELDS
        private BookingSheetDefinition _bookingSheetDefinition;
        /// <summary>
        /// Every order added to the group. The constructor keeps the caller's list itself, so later
        /// additions also appear in that list.
        /// </summary>
        private List<EditablePaymentFinalBookingSheetOrder> _allOrders;
        /// <summary>
        /// Subset of _allOrders chosen by SetActualBookingSheetOrders. It is null until that call.
        /// </summary>
        private List<EditablePaymentFinalBookingSheetOrder> _actualOrders;
        /// <summary>
        /// Stays null until some order has a non-null Value. Orders with a null Value are skipped
        /// rather than making the sum null.
        /// </summary>
        private decimal? _value = default;
        private int _paidItemCount = default;

        // PROPERTIES
        public int PaidItemCount => _paidItemCount;
        public int Count => _actualOrders.Count;
        public decimal? Value => _value;
        public BookingSheetDefinition BookingSheetDefinition => _bookingSheetDefinition;

        internal EditablePaymentBookingSheetDefinitionGroup(BookingSheetDefinition bookingSheetDefinition, List<EditablePaymentFinalBookingSheetOrder> orders)
        {
            _bookingSheetDefinition = bookingSheetDefinition;
            _allOrders = orders;

            // Initial setup
            foreach (EditablePaymentFinalBookingSheetOrder editablePaymentFinalBookingSheetOrder in _allOrders)
            {
                // Totals are built before subscribing, so building them raises no group events.
                CalculatePaidCount(editablePaymentFinalBookingSheetOrder);
                HookBookingSheetOrder(editablePaymentFinalBookingSheetOrder);
            }
        }

        private void AddBookingSheetOrderToGroup(EditablePaymentFinalBookingSheetOrder editablePaymentFinalBookingSheetOrder)
        {
            _allOrders.Add(editablePaymentFinalBookingSheetOrder);

            CalculatePaidCount(editablePaymentFinalBookingSheetOrder);

            HookBookingSheetOrder(editablePaymentFinalBookingSheetOrder);
        }

        private void HookBookingSheetOrder(EditablePaymentFinalBookingSheetOrder editablePaymentFinalBookingSheetOrder)
        {
            editablePaymentFinalBookingSheetOrder.PaidItemCountChanged += HandleValueChanged;
            editablePaymentFinalBookingSheetOrder.ValueChanged += HandleValueChanged;
        }

        /// <summary>
        /// Adds one order into the running totals. Example: values null, 5, 3 give _value null,
        /// then 0 + 5 = 5, then 8. Paid counts 1, 0, 2 give 3.
        /// </summary>
        private void CalculatePaidCount(EditablePaymentFinalBookingSheetOrder editablePaymentFinalBookingSheetOrder)
        {
            if (_value == null && editablePaymentFinalBookingSheetOrder.Value != null)
            {
                _value = default(decimal);
            }

            if (editablePaymentFinalBookingSheetOrder.Value != null)
            {
                _value = _value + editablePaymentFinalBookingSheetOrder.Value;
            }

            _paidItemCount += editablePaymentFinalBookingSheetOrder.PaidItemCount;
        }

        public CollectionPresenter<EditablePaymentFinalBookingSheetOrder> GetOnlyPaidFinalBookingSheetOrders()
        {
            // Filters all orders, not only the actual ones, into a new list.
            return new CollectionPresenter<EditablePaymentFinalBookingSheetOrder>(_allOrders.Where((EditablePaymentFinalBookingSheetOrder editablePaymentFinalOrder) => editablePaymentFinalOrder.PaidItemCount > 0).ToList());
        }

        public List<EditablePaymentFinalBookingSheetOrder> GetFinalBookingSheetOrders()
        {
            return _actualOrders;
        }

        internal List<EditablePaymentFinalBookingSheetOrder> GetAllFinalBookingSheetOrders()
        {
            return _allOrders;
        }

        internal bool ContainsBookingSheetOrder(EditablePaymentFinalBookingSheetOrder bookingSheetOrder)
        {
            // Matches on internal id rather than reference, so a different instance for the same
            // order counts as present.
            return _allOrders.Any(x => x.BookingSheetOrder.BookingSheetOrderInternalId == bookingSheetOrder.BookingSheetOrder.BookingSheetOrderInternalId);
        }

        internal EditablePaymentFinalBookingSheetOrder GetBookingSheetOrder(EditablePaymentFinalBookingSheetOrder bookingSheetOrder)
        {
            // Returns the instance stored in the group, or null when no order has that id.
            return _allOrders.FirstOrDefault(x => x.BookingSheetOrder.BookingSheetOrderInternalId == bookingSheetOrder.BookingSheetOrder.BookingSheetOrderInternalId);
        }

        internal void AddBookingSheetOrder(EditablePaymentFinalBookingSheetOrder bookingSheetOrder)
        {
            // The totals update, but no group event is raised. _actualOrders is not refreshed
            // until SetActualBookingSheetOrders runs again.
            AddBookingSheetOrderToGroup(bookingSheetOrder);
        }

        internal void SetActualBookingSheetOrders(List<int> bookingSheetItems)
        {
            // Keeps the orders whose internal id is in the given list, in _allOrders order. Ids
            // with no matching order are ignored, and .Value needs each order to have an id.
            _actualOrders = new List<EditablePaymentFinalBookingSheetOrder>(_allOrders.Where(x => bookingSheetItems.Contains(x.BookingSheetOrder.BookingSheetOrderInternalId.Value)).ToList());
        }

        internal void InternalDispose()
        {
            // Unsubscribes before disposing each order, so disposed orders no longer call back
            // into this group. The lists themselves are kept.
            if (_allOrders != null)
            {
                foreach (var bookingSheetOrder in _allOrders)
                {
                    bookingSheetOrder.PaidItemCountChanged -= HandleValueChanged;
                    bookingSheetOrder.ValueChanged -= HandleValueChanged;
                    bookingSheetOrder.InternalDispose();
                }
            }
        }

        internal bool Equals(BookingSheetDefinition bookingSheetDefinition)
        {
            var result = false;

            // A null definition never equals this group. Otherwise only the internal ids are
            // compared.
            if (bookingSheetDefinition != null)
            {
                result = bookingSheetDefinition.BookingSheetDefinitionInternalId == _bookingSheetDefinition.BookingSheetDefinitionInternalId;
            }

            return result;
        }

        /// <summary>
        /// Both order events lead here, so a change in either an order's value or its paid count
        /// can raise either group event. Only totals that actually differ fire.
        /// </summary>
        private void HandleValueChanged(object sender, EventArgs e)
        {
            var oldValue    = _value;
            var oldPaidItem = _paidItemCount;

            UpdateValueAndCount();

            if (oldValue != _value)
            {
                RaiseValueChangedEvent();
            }

            if (oldPaidItem != _paidItemCount)
            {
                RaisePaidItemCountChangedEvent();
            }
        }

        private void UpdateValueAndCount()
        {
            // Recomputes from scratch with the same null rules as CalculatePaidCount instead of
            // applying deltas, so the totals cover all orders, including ones added later.
            _value = default;
            _paidItemCount = default;

            foreach (var bookingSheetOrder in _allOrders)
            {
                if (_value == null && bookingSheetOrder.Value != null)
                {
                    _value = default(decimal);
                }

                if (bookingSheetOrder.Value != null)
                {
                    _value = _value + bookingSheetOrder.Value;
                }

                _paidItemCount += bookingSheetOrder.PaidItemCount;
            }
        }

        private void RaisePaidItemCountChangedEvent()
        {
            // With no subscribers nothing is raised.
            if (PaidItemCountChanged != null)
            {
                this.PaidItemCountChanged(this, EventArgs.Empty);
            }
        }
        private void RaiseValueChangedEvent()
        {
            if (ValueChanged != null)
            {
                this.ValueChanged(this, EventArgs.Empty);
            }
        }
    }
}
