/*
 * Collects the editable payment items of one booking sheet order and keeps two totals: the sum of
 * their values and the number of items marked paid. Items join through AddProduct, which updates
 * the totals incrementally and subscribes to each item's IsPaidChanged and ValueChanged. Any such
 * event triggers a full recount, and ValueChanged or PaidItemCountChanged is re-raised only for a
 * total that changed. An actual subset, chosen by SetActualBookingSheetOrderItems, limits what
 * GetAllProducts shows and what the pay-all and withdraw-all operations touch. Totals and
 * GetOnlyPaidProducts use every item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.BookingSheets.Order;
using Ixritec.ApplicationLayer.Core.Presenters;

namespace Ixritec.ApplicationLayer.Payments
{
    public class EditablePaymentFinalBookingSheetOrder
    {
        private List<EditablePaymentBookingSheetOrderItem> _editablePaymentBookingSheetItems;
        /// <summary>
        /// Null until AddProduct or SetActualBookingSheetOrderItems assigns it.
        /// </summary>
        private List<EditablePaymentBookingSheetOrderItem> _actualEditablePaymentBookingSheetItems;
        private BookingSheetOrder _bookingSheetOrder;
        private int _paidItemCount;
        /// <summary>
        /// Null while no item reports a value; with item values null, 4 and 6 the total is 10.
        /// </summary>
        private decimal? _value;

        internal EditablePaymentFinalBookingSheetOrder(BookingSheetOrder bookingSheetOrder)
        {
            _bookingSheetOrder = bookingSheetOrder;
            _editablePaymentBookingSheetItems = new List<EditablePaymentBookingSheetOrderItem>();
        }

        public event EventHandler ValueChanged;
        public event EventHandler PaidItemCountChanged;

        public int PaidItemCount => _paidItemCount;
        public decimal? Value => _value;
        public BookingSheetOrder BookingSheetOrder => _bookingSheetOrder;

        /// <summary>
        /// Filters every item, not only the actual subset.
        /// </summary>
        public CollectionPresenter<EditablePaymentBookingSheetOrderItem> GetOnlyPaidProducts()
        {
            return new CollectionPresenter<EditablePaymentBookingSheetOrderItem>(_editablePaymentBookingSheetItems
                .Where(productItem => productItem.IsPaid)
                .ToList());
        }
        public CollectionPresenter<EditablePaymentBookingSheetOrderItem> GetAllProducts()
        {
            return new CollectionPresenter<EditablePaymentBookingSheetOrderItem>(_actualEditablePaymentBookingSheetItems);
        }

        /// <summary>
        /// Pays the unpaid items of the actual subset one at a time, awaiting each. If items raise
        /// their change events during the loop, the handlers refresh the totals as it runs, and the
        /// final recount raises events only for differences still left.
        /// </summary>
        public async Task PayAllItemsAsync()
        {
            foreach (var bookingSheetOrderItem in _actualEditablePaymentBookingSheetItems.Where(productItem => !productItem.IsPaid))
            {
                await bookingSheetOrderItem.AddToPaymentAsync();
            }
            UpdateCountAndValueAfterPaidAllItems();
        }

        /// <summary>
        /// Works like PayAllItemsAsync, but withdraws payment from the paid items of the actual
        /// subset.
        /// </summary>
        public async Task WithdrawPayForAllItemsAsync()
        {
            foreach (var bookingSheetOrderItem in _actualEditablePaymentBookingSheetItems.Where(productItem => productItem.IsPaid))
            {
                await bookingSheetOrderItem.RemoveFromPaymentAsync();
            }
            UpdateCountAndValueAfterPaidAllItems();
        }

        internal IEnumerable<EditablePaymentBookingSheetOrderItem> GetAllBookingSheetOrderItems()
        {
            return _editablePaymentBookingSheetItems;
        }

        /// <summary>
        /// Keeps, in the full list's order, the items whose BlBookingSheetOrderProduct equals that
        /// of a given item. Given items that are not already in the full list are dropped, since
        /// the result is built from the full list.
        /// </summary>
        internal void SetActualBookingSheetOrderItems(
            IEnumerable<EditablePaymentBookingSheetOrderItem> bookingSheetOrderItems)
        {
            _actualEditablePaymentBookingSheetItems = _editablePaymentBookingSheetItems
                .Where(
                    x =>
                        bookingSheetOrderItems.Any(
                            y => x.BookingSheetOrderProduct.BlBookingSheetOrderProduct
                                .Equals(y.BookingSheetOrderProduct.BlBookingSheetOrderProduct)))
                .ToList();
        }

        internal bool ContainsItem(EditablePaymentBookingSheetOrderItem bookingSheetOrderItem)
        {
            return _editablePaymentBookingSheetItems.Any(
                    x =>
                        x.BookingSheetOrderProduct.BlBookingSheetOrderProduct
                            .Equals(bookingSheetOrderItem.BookingSheetOrderProduct.BlBookingSheetOrderProduct));
        }

        /// <summary>
        /// After this the actual list is the full list itself, not a copy. Any earlier subset from
        /// SetActualBookingSheetOrderItems is discarded, and later additions appear in both while
        /// the reference is shared.
        /// </summary>
        internal void AddProduct(EditablePaymentBookingSheetOrderItem editablePaymentBookingSheetOrderItem)
        {
            _editablePaymentBookingSheetItems.Add(editablePaymentBookingSheetOrderItem);
            _actualEditablePaymentBookingSheetItems = _editablePaymentBookingSheetItems;
            CalculatePaidCount(editablePaymentBookingSheetOrderItem);
            HookEditablePaymentFinalBookingSheetOrderItem(editablePaymentBookingSheetOrderItem);
        }

        private void HookEditablePaymentFinalBookingSheetOrderItem(EditablePaymentBookingSheetOrderItem editablePaymentBookingSheetOrderItem)
        {
            editablePaymentBookingSheetOrderItem.IsPaidChanged += HandlePaidChanged;
            editablePaymentBookingSheetOrderItem.ValueChanged += HandleValueChanged;
        }

        /// <summary>
        /// Incremental update for one new item; unlike the handlers, it raises no events.
        /// </summary>
        private void CalculatePaidCount(EditablePaymentBookingSheetOrderItem editablePaymentBookingSheetOrderItem)
        {
            if (!_value.HasValue && editablePaymentBookingSheetOrderItem.Value.HasValue)
            {
                _value = 0;
            }

            if (editablePaymentBookingSheetOrderItem.Value.HasValue)
            {
                _value = _value + editablePaymentBookingSheetOrderItem.Value.Value;
            }

            if (editablePaymentBookingSheetOrderItem.IsPaid)
            {
                _paidItemCount++;
            }
        }

        /// <summary>
        /// Only unhooks the item handlers; totals and lists stay as they are.
        /// </summary>
        internal void InternalDispose()
        {
            if(_editablePaymentBookingSheetItems!=null)
            {
                foreach (var editablePaymentBookingSheetOrderItem in _editablePaymentBookingSheetItems)
                {
                    editablePaymentBookingSheetOrderItem.IsPaidChanged -= HandlePaidChanged;
                    editablePaymentBookingSheetOrderItem.ValueChanged -= HandleValueChanged;
                }
            }
        }

        /// <summary>
        /// The new paid flag is ignored; the totals are recounted from all items instead.
        /// </summary>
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
            var value = _value;
            var count = _paidItemCount;
            UpdateValueAndCount();

            if (value != _value)
            {
                RaiseValueChangedEvent();
            }

            if (count != _paidItemCount)
            {
                RaisePaidItemCountChangedEvent();
            }
        }

        /// <summary>
        /// Example: three items with values 5, null and 7, two of them paid, give a value of 12 and
        /// a count of 2.
        /// </summary>
        private void UpdateValueAndCount()
        {
            _value = null;
            _paidItemCount = 0;
            foreach (var editablePaymentBookingSheetOrderItem in _editablePaymentBookingSheetItems)
            {
                if (!_value.HasValue && editablePaymentBookingSheetOrderItem.Value.HasValue)
                {
                    _value = 0;
                }

                if (editablePaymentBookingSheetOrderItem.Value.HasValue)
                {
                    _value = _value + editablePaymentBookingSheetOrderItem.Value.Value;
                }

                if (editablePaymentBookingSheetOrderItem.IsPaid)
                {
                    _paidItemCount++;
                }
            }
        }

        private void RaisePaidItemCountChangedEvent()
        {
            if (PaidItemCountChanged != null)
            {
                PaidItemCountChanged(this, EventArgs.Empty);
            }
        }

        private void RaiseValueChangedEvent()
        {
            if (ValueChanged != null)
            {
                ValueChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Same recount as RefreshPaidItemCount, but raises PaidItemCountChanged before
        /// ValueChanged.
        /// </summary>
        private void UpdateCountAndValueAfterPaidAllItems()
        {
            var count = _paidItemCount;
            var value = _value;
            UpdateValueAndCount();

            if (count != _paidItemCount)
            {
                RaisePaidItemCountChangedEvent();
            }

            if (value != _value)
            {
                RaiseValueChangedEvent();
            }
        }
    }
}
