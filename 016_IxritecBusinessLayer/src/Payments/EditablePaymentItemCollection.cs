/*
 * Keeps every item of one payment in a master list and also keeps a filtered view of that list.
 * Count, indexing and enumeration use only the view. A LoadItems call must come first: until then
 * the view is null and the other public members throw InvalidOperationException. Each Add method
 * rejects a duplicate by the wrapped source identifier and appends the new item to the master
 * list. It appends the item to the view only when the current type filter allows that type. New
 * items get the owning payment, and RemoveItem takes the removed item's amounts back out of that
 * payment's totals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.BookingSheets.Order;
using Ixritec.BusinessLayer.Documents.Compensations;
using Ixritec.BusinessLayer.Documents.Orders;

namespace Ixritec.BusinessLayer.Payments
{
    public class EditablePaymentItemCollection : IEnumerable<EditablePaymentItem>
    {
        #region Private fields

        /// <summary>
        /// Owning payment, passed to every new item; RemoveItem reduces this payment's totals.
        /// </summary>
        private readonly EditablePayment _editablePayment;
        /// <summary>
        /// Holds every item whatever the type filter; it is created once and never replaced, so
        /// reloading keeps items already added.
        /// </summary>
        private readonly List<EditablePaymentItem> _allEditablePaymentItems;
        /// <summary>
        /// Filtered view of the master list; null means not yet loaded.
        /// </summary>
        private List<EditablePaymentItem> _editablePaymentItems;
        /// <summary>
        /// Types allowed into the view; null means no filter, so every type is shown.
        /// </summary>
        private IEnumerable<PaymentItemType> _paymentItemsWithTypes;

        #endregion

        #region Construction

        internal EditablePaymentItemCollection(EditablePayment editablePayment)
        {
            _editablePayment = editablePayment;
            _allEditablePaymentItems = new List<EditablePaymentItem>();
        }

        #endregion

        #region Properties interface

        /// <summary>
        /// Becomes true after either LoadItems overload and stays true, since nothing sets the view
        /// back to null.
        /// </summary>
        public bool IsLoaded => _editablePaymentItems != null;

        /// <summary>
        /// Gives internal code all items, including those the filter hides.
        /// </summary>
        internal IEnumerable<EditablePaymentItem> AlllEditablePaymentItems => _allEditablePaymentItems;

        #endregion

        #region Public methods interface

        public void LoadItems()
        {
            InitEditablePaymentItems();

            // Builds a copy, so an item reaches the view later only if an Add method also appends
            // it there.
            _editablePaymentItems = _allEditablePaymentItems.ToList();
        }

        public void LoadItems(PaymentItemCollectionFilterBuilder paymentItemCollectionFilterBuilder)
        {
            InitEditablePaymentItems();

            // Keeps the filter so later Add calls can decide whether a new item belongs in the
            // view.
            _paymentItemsWithTypes = paymentItemCollectionFilterBuilder.PaymentItemsWithTypes;

            // Example: with filter {Order} and two order items plus one compensation in the master
            // list, the view holds the two orders and Count returns 2.
            _editablePaymentItems = paymentItemCollectionFilterBuilder.PaymentItemsWithTypes != null
                ? _allEditablePaymentItems.Where(x => _paymentItemsWithTypes.Contains(x.Type)).ToList()
                : _allEditablePaymentItems.ToList();
        }

        public EditablePaymentItem GetPaymentItemAtIndex(int index)
        {
            if (!IsLoaded)
            {
                throw new InvalidOperationException();
            }

            // ElementAtOrDefault returns null for a negative or too large index, so an
            // out-of-range index surfaces as InvalidOperationException rather than
            // ArgumentOutOfRangeException.
            var editablePaymentItem = _editablePaymentItems.ElementAtOrDefault(index);

            if (editablePaymentItem == null)
            {
                throw new InvalidOperationException();
            }

            return _editablePaymentItems[index];
        }

        #region AddPaymentItemMethods

        public EditablePaymentOrderItem AddOrderItem(ReadOnlyOrderItem readOnlyOrderItem)
        {
            if (!IsLoaded)
            {
                throw new InvalidOperationException();
            }

            // Checks for duplicates across the master list, so an order item hidden by the filter
            // still blocks adding it again. The Type test comes first, so the cast runs only on
            // order items.
            if (_allEditablePaymentItems.Exists(
                x => x.Type.Equals(PaymentItemType.Order) && ((EditablePaymentOrderItem)x).ReadOnlyOrderItem.Identifier.Equals(readOnlyOrderItem.Identifier)))
            {
                throw new InvalidOperationException("Can not add already been added");
            }

            var editablePaymentItem = new EditablePaymentOrderItem(_editablePayment, readOnlyOrderItem);
            _allEditablePaymentItems.Add(editablePaymentItem);

            // The item is in the master list in every case; if the filter lacks Order, it stays
            // out of the view and out of Count.
            if (_paymentItemsWithTypes == null || _paymentItemsWithTypes.Contains(PaymentItemType.Order))
            {
                _editablePaymentItems.Add(editablePaymentItem);
            }

            return editablePaymentItem;
        }

        public EditablePaymentCompensatedItem AddCompensatedItem(ReadOnlyCompensatedItem readOnlyCompensatedItem)
        {
            if (!IsLoaded)
            {
                throw new InvalidOperationException();
            }

            // Uses the same rule as for orders: compensations are matched by their source
            // identifier across all items, filtered or not.
            if (_allEditablePaymentItems.Exists(
                x => x.Type.Equals(PaymentItemType.Compensation) && ((EditablePaymentCompensatedItem)x).ReadOnlyCompensatedItem.Identifier.Equals(readOnlyCompensatedItem.Identifier)))
            {
                throw new InvalidOperationException("Can not add already been added");
            }

            var editablePaymentItem = new EditablePaymentCompensatedItem(_editablePayment, readOnlyCompensatedItem);
            _allEditablePaymentItems.Add(editablePaymentItem);

            if (_paymentItemsWithTypes == null || _paymentItemsWithTypes.Contains(PaymentItemType.Compensation))
            {
                _editablePaymentItems.Add(editablePaymentItem);
            }

            return editablePaymentItem;
        }

        public EditablePaymentBookingSheetItem AddBookingSheetProductGroup(BookingSheetOrderProduct bookingSheetOrderProduct)
        {
            if (!IsLoaded)
            {
                throw new InvalidOperationException();
            }

            // Matches booking-sheet items by the identifier of their booking sheet product.
            if (_allEditablePaymentItems.Exists(
                x => x.Type.Equals(PaymentItemType.BookingSheet) && ((EditablePaymentBookingSheetItem)x).BookingSheetOrderProduct.Identifier.Equals(bookingSheetOrderProduct.Identifier)))
            {
                throw new InvalidOperationException("Can not add already been added");
            }

            var editablePaymentItem = new EditablePaymentBookingSheetItem(_editablePayment, bookingSheetOrderProduct);
            _allEditablePaymentItems.Add(editablePaymentItem);

            if (_paymentItemsWithTypes == null || _paymentItemsWithTypes.Contains(PaymentItemType.BookingSheet))
            {
                _editablePaymentItems.Add(editablePaymentItem);
            }

            return editablePaymentItem;
        }

        #endregion

        #region RemovePaymentItemMethods

        public void RemoveItem(EditablePaymentItem editablePaymentItem)
        {
            if (!IsLoaded)
            {
                throw new InvalidOperationException();
            }

            // Removal is tolerant: an item not present in the list raises no error and leaves the
            // totals as they are.
            if (_allEditablePaymentItems.Contains(editablePaymentItem))
            {
                _allEditablePaymentItems.Remove(editablePaymentItem);
            }
            else
            {
                return;
            }

            // The item may be in the master list but hidden by the filter, so it is removed from
            // the view only if it is there.
            if (_editablePaymentItems.Contains(editablePaymentItem))
            {
                _editablePaymentItems.Remove(editablePaymentItem);
            }

            decimal totalValueSubstract = 0;
            decimal totalValueWithoutVATSubstract = 0;

            // Each case reads the gross and net amounts to take off. A failed cast or a type with
            // no case leaves both at 0, so the totals stay unchanged.
            switch (editablePaymentItem.Type)
            {
                case PaymentItemType.BookingSheet:
                    var editablePamentBookingSheetItem = editablePaymentItem as EditablePaymentBookingSheetItem;
                    totalValueSubstract = editablePamentBookingSheetItem?.Value ?? 0;
                    // A booking-sheet item has one Value, which counts as both the gross and the
                    // net amount.
                    totalValueWithoutVATSubstract = totalValueSubstract;
                    break;
                case PaymentItemType.Order:
                    var editablePamentOrderItem = editablePaymentItem as EditablePaymentOrderItem;
                    totalValueSubstract = editablePamentOrderItem?.TotalValue ?? 0;
                    totalValueWithoutVATSubstract = editablePamentOrderItem?.ValueWithoutVAT ?? 0;
                    break;
                case PaymentItemType.Compensation:
                    var editablePamentCompensationItem = editablePaymentItem as EditablePaymentCompensatedItem;
                    totalValueSubstract = editablePamentCompensationItem?.TotalValue ?? 0;
                    totalValueWithoutVATSubstract = editablePamentCompensationItem?.ValueWithoutVAT ?? 0;
                    break;
            }

            // Passes the removed amount first and 0 second, the reverse of the order item
            // constructor, which passes 0 and its amount on adding. Example: removing an order
            // line of 100 net with 20 VAT lowers the totals by 120 and 100.
            _editablePayment.RecalculteTotalValue(totalValueSubstract, 0);
            _editablePayment.RecalculteTotalValueWithoutVAT(totalValueWithoutVATSubstract, 0);
        }

        #endregion

        public int Count()
        {
            if (!IsLoaded)
            {
                throw new InvalidOperationException();
            }

            // Counts the filtered view, not the master list.
            return _editablePaymentItems.Count;
        }

        #endregion

        #region Built-in IEnumerable implementations

        public IEnumerator<EditablePaymentItem> GetEnumerator()
        {
            // Enumerates the filtered view that LoadItems builds.
            return _editablePaymentItems.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        private void InitEditablePaymentItems()
        {
            // Resetting the filter here means the parameterless LoadItems shows every type, even
            // after a filtered load.
            _paymentItemsWithTypes = null;

            if (_editablePaymentItems == null)
            {
                _editablePaymentItems = new List<EditablePaymentItem>();
            }
        }
    }
}
