/*
 * Tracks the payable items of one final compensation, keeping a running total of their amounts and
 * a count of how many are marked paid. Items come in through AddReadOnlyCompensatedItem, which
 * adds each one to the running totals and subscribes to its IsPaidChanged and ValueChanged events.
 * Any item event triggers a full recount, and ValueChanged or PaidItemCountChanged is raised only
 * when the recount changes that figure. The bulk pay and withdraw methods await each item in turn,
 * then recount once more. InternalDispose removes the subscriptions again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Documents.Compensations;

namespace Ixritec.ApplicationLayer.Payments
{
    public class EditablePaymentFinalCompensation
    {
        private readonly FinalCompensation _finalCompensation;
        /// <summary>
        /// Holds every item ever added, and each one is subscribed to; the totals and the paid
        /// filter are always computed over this full list.
        /// </summary>
        private readonly List<EditablePaymentReadOnlyCompensatedItem> _editablePaymentReadOnlyCompensatedItems;
        /// <summary>
        /// The view returned by GetCompensatedItems; it stays null until AddReadOnlyCompensatedItem
        /// or SetActualCompensatedItems runs, so GetCompensatedItems should not be called before
        /// then.
        /// </summary>
        private List<EditablePaymentReadOnlyCompensatedItem> _actualPaymentReadOnlyCompensatedItems;
        private int _paidItemCount;
        /// <summary>
        /// Sums the Value of every item, paid or not; it stays null while no item has a non-null
        /// Value.
        /// </summary>
        private decimal? _value;

        internal EditablePaymentFinalCompensation(FinalCompensation finalCompensation)
        {
            _finalCompensation = finalCompensation;
            _editablePaymentReadOnlyCompensatedItems = new List<EditablePaymentReadOnlyCompensatedItem>();
        }

        #region Properties
        /// <summary>
        /// تعداد تسویه های پرداخت شده در پرداخت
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

        public FinalCompensation FinalCompensation
        {
            get { return _finalCompensation; }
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
        /// واکشی کردن اقلام تسویه پرداخت شده از پرداخت
        /// </summary>
        public CollectionPresenter<EditablePaymentReadOnlyCompensatedItem> GetOnlyPaidCompensatedItems()
        {
            // Filters the full list rather than the actual view, and ToList copies the result, so
            // the presenter does not follow later paid changes.
            return new CollectionPresenter<EditablePaymentReadOnlyCompensatedItem>(
                _editablePaymentReadOnlyCompensatedItems
                    .Where(editablePaymentReadOnlyCompensatedItem => editablePaymentReadOnlyCompensatedItem.IsPaid)
                    .ToList());
        }

        /// <summary>
        /// واکشی کردن اقلام تسویه
        /// </summary>
        public CollectionPresenter<EditablePaymentReadOnlyCompensatedItem> GetCompensatedItems()
        {
            return new CollectionPresenter<EditablePaymentReadOnlyCompensatedItem>(
                _actualPaymentReadOnlyCompensatedItems);
        }

        /// <summary>
        /// پرداخت همه اقلام
        /// </summary>
        public async Task PayAllItemsAsync()
        {
            // Walks the full list rather than the actual view, and no events are suppressed, so
            // any IsPaidChanged an item raises inside the loop recounts at once.
            foreach (
                var editablePaymentReadOnlyCompensatedItem in
                    _editablePaymentReadOnlyCompensatedItems.Where(
                        editablePaymentReadOnlyCompensatedItem => !editablePaymentReadOnlyCompensatedItem.IsPaid))
            {
                await editablePaymentReadOnlyCompensatedItem.AddToPaymentAsync();
            }

            // Compares against the totals as they stand after the loop, so figures already
            // refreshed by item handlers raise no second event.
            UpdateCountAndValueAfterPaidAllItems();

        }

        /// <summary>
        /// انصراف پرداخت همه اقلام
        /// </summary>
        public async Task WithdrawPayForAllItemsAsync()
        {
            foreach (
                var editablePaymentReadOnlyCompensatedItem in
                    _editablePaymentReadOnlyCompensatedItems.Where(
                        editablePaymentReadOnlyCompensatedItem => editablePaymentReadOnlyCompensatedItem.IsPaid))
            {
                await editablePaymentReadOnlyCompensatedItem.RemoveFromPaymentAsync();
            }

            UpdateCountAndValueAfterPaidAllItems();

        }
        #endregion

        #region Internal Methods
        internal List<EditablePaymentReadOnlyCompensatedItem> GetAllCompensatedItems()
        {
            // Returns the live list, not a copy; items added through it skip the totals and the
            // event subscriptions.
            return _editablePaymentReadOnlyCompensatedItems;
        }

        internal void SetActualCompensatedItems(IEnumerable<EditablePaymentReadOnlyCompensatedItem> readOnlyCompensatedItems)
        {
            // Builds a new list of the items whose BlReadOnlyCompensatedItem equals one in the
            // given set, keeping the order of the full list; a later AddReadOnlyCompensatedItem
            // replaces this view.
            _actualPaymentReadOnlyCompensatedItems = _editablePaymentReadOnlyCompensatedItems.Where(x => readOnlyCompensatedItems.Any(y => x.ReadOnlyCompensatedItem.BlReadOnlyCompensatedItem.Equals(y.ReadOnlyCompensatedItem.BlReadOnlyCompensatedItem))).ToList();
        }

        internal bool ContainsItem(EditablePaymentReadOnlyCompensatedItem readOnlyCompensatedItem)
        {
            // Matches on BlReadOnlyCompensatedItem equality, not on the wrapper reference;
            // AddReadOnlyCompensatedItem does no such check itself.
            return _editablePaymentReadOnlyCompensatedItems.Any(x => x.ReadOnlyCompensatedItem.BlReadOnlyCompensatedItem.Equals(readOnlyCompensatedItem.ReadOnlyCompensatedItem.BlReadOnlyCompensatedItem));
        }

        internal void AddReadOnlyCompensatedItem(EditablePaymentReadOnlyCompensatedItem paymentReadOnlyCompensatedItem)
        {
            _editablePaymentReadOnlyCompensatedItems.Add(paymentReadOnlyCompensatedItem);
            // Points the view at the full list object itself, discarding any subset set earlier,
            // so items added later show up in it too.
            _actualPaymentReadOnlyCompensatedItems = _editablePaymentReadOnlyCompensatedItems;

            // Adds the new item to the running totals without raising ValueChanged or
            // PaidItemCountChanged.
            CalculatePaidCount(paymentReadOnlyCompensatedItem);

            // Hook all Events and Collections of _paymentReadOnlyCompensatedItem
            HookReadOnlyCompensatedItemEvent(paymentReadOnlyCompensatedItem);
        }
        #endregion

        #region Private Methods
        private void HookReadOnlyCompensatedItemEvent(EditablePaymentReadOnlyCompensatedItem paymentReadOnlyCompensatedItem)
        {
            paymentReadOnlyCompensatedItem.IsPaidChanged += HandlePaidChanged;
            paymentReadOnlyCompensatedItem.ValueChanged += HandleValueChanged;
        }

        private void CalculatePaidCount(EditablePaymentReadOnlyCompensatedItem paymentReadOnlyCompensatedItem)
        {
            // A null total turns into 0 only when a real amount arrives, e.g. null plus an item
            // worth 10 gives 10, while null plus an item with a null Value stays null.
            if (!_value.HasValue && paymentReadOnlyCompensatedItem.Value != null)
            {
                _value = 0;
            }

            if (paymentReadOnlyCompensatedItem.Value != null)
            {
                _value = _value + paymentReadOnlyCompensatedItem.Value.Value;
            }

            if (paymentReadOnlyCompensatedItem.IsPaid)
            {
                _paidItemCount++;
            }
        }

        internal void InternalDispose()
        {

            // Detaches both handlers from every item, so the items' events stop calling into this
            // object.
            if (_editablePaymentReadOnlyCompensatedItems != null)
            {
                foreach (var editablePaymentReadOnlyCompensatedItem in _editablePaymentReadOnlyCompensatedItems)
                {
                    editablePaymentReadOnlyCompensatedItem.IsPaidChanged -= HandlePaidChanged;
                    editablePaymentReadOnlyCompensatedItem.ValueChanged -= HandleValueChanged;
                }
            }
            
        }

        private void HandlePaidChanged(object sender, bool e)
        {
            RefreshPaidItemCount();
        }

        private void HandleValueChanged(object sender, EventArgs e)
        {
            RefreshPaidItemCount();
        }

        private void RefreshPaidItemCount()
        {
            // Snapshots are compared with lifted nullable equality, so a move from null to 0
            // counts as a change; ValueChanged is raised before PaidItemCountChanged.
            var oldVal = _value;
            var oldCount = _paidItemCount;

            UpdateValueAndCount();

            if (oldVal != _value)
            {
                RaiseValueChangedEvent();
            }

            if (oldCount != _paidItemCount)
            {
                RaisePaidItemCountChangedEvent();
            }

        }

        /// <summary>
        /// Recounts from scratch: items with Values null, 10 and 5, only the first of them paid,
        /// give Value 15 and PaidItemCount 1.
        /// </summary>
        private void UpdateValueAndCount()
        {
            _value = null;
            _paidItemCount = 0;

            foreach (
                var editablePaymentReadOnlyCompensatedItem in
                    _editablePaymentReadOnlyCompensatedItems)
            {
                if (!_value.HasValue && editablePaymentReadOnlyCompensatedItem.Value != null)
                {
                    _value = 0;
                }

                if (editablePaymentReadOnlyCompensatedItem.Value != null)
                {
                    _value = _value + editablePaymentReadOnlyCompensatedItem.Value.Value;
                }

                if (editablePaymentReadOnlyCompensatedItem.IsPaid)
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
        /// Does the same as RefreshPaidItemCount, but raises PaidItemCountChanged before
        /// ValueChanged.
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
