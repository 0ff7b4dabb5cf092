/*
 * Tracks the payable items of one final order, keeping a total of their amounts and a count of the
 * paid ones. Items are added with AddReadOnlyOrderItem, which adds each one to the totals and
 * subscribes to its IsPaidChanged event only. A handler recounts over every item and raises
 * ValueChanged or PaidItemCountChanged when a figure moves. The bulk pay and withdraw methods set
 * _disableEvents so the handler stays quiet while items change, then run a single recount.
 * InternalDispose removes the subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices.ComTypes;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Documents.Orders;

namespace Ixritec.ApplicationLayer.Payments
{
    public class EditablePaymentFinalOrder
    {
        #region Fields
        private readonly FinalOrder _finalOrder;
        private readonly List<EditablePaymentReadOnlyOrderItem> _editablePaymentReadOnlyOrderItems;
        /// <summary>
        /// The view used by GetOrderItems and by both bulk methods; it stays null until
        /// AddReadOnlyOrderItem or SetActualOrderItems runs, and calling Where on a null list
        /// throws ArgumentNullException.
        /// </summary>
        private List<EditablePaymentReadOnlyOrderItem> _actualPaymentReadOnlyOrderItems;
        private decimal? _value;
        private int _paidItemCount;
        /// <summary>
        /// While true, HandleValueChanged returns without recounting, so a bulk call recounts once
        /// instead of once per item.
        /// </summary>
        private bool _disableEvents;
        #endregion

        internal EditablePaymentFinalOrder(FinalOrder finalOrder)
        {
            _finalOrder = finalOrder;
            _editablePaymentReadOnlyOrderItems = new List<EditablePaymentReadOnlyOrderItem>();
            _disableEvents = false;
        }

        #region Propreties

        /// <summary>
        /// تعداد اقلام پرداخت شده
        /// </summary>
        public int PaidItemCount
        {
            get { return _paidItemCount; }
        }

        /// <summary>
        /// مبلغ
        /// </summary>
        public decimal? Value
        {
            get { return _value; }
        }

        /// <summary>
        /// سفارش اصلی
        /// </summary>
        public FinalOrder FinalOrder
        {
            get { return _finalOrder; }
        }

        #endregion

        /// <summary>
        /// رخ داد  تغییر مبلغ
        /// </summary>
        public event EventHandler ValueChanged;
        /// <summary>
        /// رخ داد  تغییر تعداد اقلام پرداخت شده
        /// </summary>
        public event EventHandler PaidItemCountChanged;

        #region Methods
        /// <summary>
        /// واکشی کردن اقلام سفارش پرداخت شده از پرداخت
        /// </summary>
        public CollectionPresenter<EditablePaymentReadOnlyOrderItem> GetOnlyPaidOrderItems()
        {
            // Filters the full list, not the actual view, and copies the result with ToList.
            return new CollectionPresenter<EditablePaymentReadOnlyOrderItem>(
                _editablePaymentReadOnlyOrderItems
                    .Where(editablePaymentReadOnlyOrderItem => editablePaymentReadOnlyOrderItem.IsPaid)
                    .ToList());
        }

        /// <summary>
        /// واکشی کردن اقلام سفارش
        /// </summary>
        public CollectionPresenter<EditablePaymentReadOnlyOrderItem> GetOrderItems()
        {
            return new CollectionPresenter<EditablePaymentReadOnlyOrderItem>(
                _actualPaymentReadOnlyOrderItems);
        }

        /// <summary>
        /// پرداخت همه اقلام
        /// </summary>
        public async Task PayAllItemsAsync()
        {
            // With three unpaid items, this turns three recounts into one.
            _disableEvents = true;

            foreach (
                var editablePaymentReadOnlyOrderItem in
                    _actualPaymentReadOnlyOrderItems.Where(
                        editablePaymentReadOnlyOrderItem => !editablePaymentReadOnlyOrderItem.IsPaid))
            {
                await editablePaymentReadOnlyOrderItem.AddToPaymentAsync();
            }

            // The flag is cleared only after the loop ends; if an awaited call throws, it stays
            // true and item changes go uncounted.
            _disableEvents = false;

            UpdateCountAndValueAfterPaidAllItems();

        }

        /// <summary>
        /// انصراف پرداخت همه اقلام
        /// </summary>
        public async Task WithdrawPayForAllItemsAsync()
        {
            _disableEvents = true;

            foreach (
                var editablePaymentReadOnlyOrderItem in
                    _actualPaymentReadOnlyOrderItems.Where(
                        editablePaymentReadOnlyOrderItem => editablePaymentReadOnlyOrderItem.IsPaid))
            {
                await editablePaymentReadOnlyOrderItem.RemoveFromPaymentAsync();
            }

            _disableEvents = false;

            UpdateCountAndValueAfterPaidAllItems();

        }
        #endregion

        #region Internal Methods
        internal List<EditablePaymentReadOnlyOrderItem> GetAllOrderItems()
        {
            // Returns the live list; items added through it are not counted or subscribed.
            return _editablePaymentReadOnlyOrderItems;
        }

        internal void SetActualOrderItems(IEnumerable<EditablePaymentReadOnlyOrderItem> readOnlyOrderItems)
        {
            // Keeps, in the full list's order, the items whose BlIReadOnlyOrderItem equals one in
            // the given set; AddReadOnlyOrderItem later replaces this view with the full list.
            _actualPaymentReadOnlyOrderItems = _editablePaymentReadOnlyOrderItems.Where(x => readOnlyOrderItems.Any(y => x.ReadOnlyOrderItem.BlIReadOnlyOrderItem.Equals(y.ReadOnlyOrderItem.BlIReadOnlyOrderItem))).ToList();
        }

        internal bool ContainsItem(EditablePaymentReadOnlyOrderItem readOnlyOrderItem)
        {
            // Compares BlIReadOnlyOrderItem values rather than wrapper references;
            // AddReadOnlyOrderItem adds duplicates without checking.
            return _editablePaymentReadOnlyOrderItems.Any(x => x.ReadOnlyOrderItem.BlIReadOnlyOrderItem.Equals(readOnlyOrderItem.ReadOnlyOrderItem.BlIReadOnlyOrderItem));
        }

        internal void AddReadOnlyOrderItem(EditablePaymentReadOnlyOrderItem paymentReadOnlyOrderItem)
        {
            _editablePaymentReadOnlyOrderItems.Add(paymentReadOnlyOrderItem);
            // Shares the full list object, so any subset from SetActualOrderItems is lost.
            _actualPaymentReadOnlyOrderItems = _editablePaymentReadOnlyOrderItems;

            // Updates the totals for the new item without raising events.
            CalculatePaidCount(paymentReadOnlyOrderItem);

            //// Hook all Events and Collections of _paymentReadOnlyOrderItem
            HookReadOnlyOrderItemEvent(paymentReadOnlyOrderItem);
        }
        #endregion

        #region Private Methods
        private void HookReadOnlyOrderItemEvent(EditablePaymentReadOnlyOrderItem paymentReadOnlyOrderItem)
        {
            // Only IsPaidChanged is subscribed, so a change to an item's Value alone shows up only
            // at the next recount.
            paymentReadOnlyOrderItem.IsPaidChanged += HandleValueChanged;
        }

        private void HandleValueChanged(object sender, bool e)
        {
            if (_disableEvents)
            {
                return;
            }

            var oldVal = _value;
            var oldCount = _paidItemCount;

            UpdateValueAndCount();

            // Null and 0 differ under nullable comparison, so a first amount raises ValueChanged;
            // the value event goes before the count event.
            if (oldVal != _value)
            {
                RaiseValueChangedEvent();
            }

            if (oldCount != _paidItemCount)
            {
                RaisePaidItemCountChangedEvent();
            }
        }

        private void CalculatePaidCount(EditablePaymentReadOnlyOrderItem paymentReadOnlyOrderItem)
        {
            // The total stays null until an item with a non-null Value arrives, then starts from
            // 0, e.g. null plus 7 gives 7.
            if (!_value.HasValue && paymentReadOnlyOrderItem.Value != null)
            {
                _value = 0;
            }

            if (paymentReadOnlyOrderItem.Value != null)
            {
                _value = _value + paymentReadOnlyOrderItem.Value.Value;
            }

            if (paymentReadOnlyOrderItem.IsPaid)
            {
                _paidItemCount++;
            }
        }

        internal void InternalDispose()
        {
            if (_editablePaymentReadOnlyOrderItems != null)
            {
                foreach (var editablePaymentReadOnlyOrderItem in _editablePaymentReadOnlyOrderItems)
                {
                    // Removes the one handler from every item.
                    editablePaymentReadOnlyOrderItem.IsPaidChanged -= HandleValueChanged;
                }
            }
        }

        /// <summary>
        /// Recounts every item, paid or not: Values 4, null and 6 with two of them paid give Value
        /// 10 and PaidItemCount 2.
        /// </summary>
        private void UpdateValueAndCount()
        {
            _value = null;
            _paidItemCount = 0;

            foreach (
                var editablePaymentReadOnlyOrderItem in
                    _editablePaymentReadOnlyOrderItems)
            {
                if (!_value.HasValue && editablePaymentReadOnlyOrderItem.Value != null)
                {
                    _value = 0;
                }

                if (editablePaymentReadOnlyOrderItem.Value != null)
                {
                    _value = _value + editablePaymentReadOnlyOrderItem.Value.Value;
                }

                if (editablePaymentReadOnlyOrderItem.IsPaid)
                {
                    _paidItemCount++;
                }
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

        /// <summary>
        /// Raises PaidItemCountChanged before ValueChanged, the reverse of the handler's order.
        /// </summary>
        private void UpdateCountAndValueAfterPaidAllItems()
        {
            var oldCount = _paidItemCount;
            var oldValue = _value;

            UpdateValueAndCount();

            if (oldCount != _paidItemCount)
            {
                RaisePaidItemCountChangedEvent();
            }

            if (oldValue != _value)
            {
                RaiseValueChangedEvent();
            }
        }
        #endregion
    }
}
