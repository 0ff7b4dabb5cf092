/*
 * Lets one final booking-sheet order product be paid as a payment item, taking its confirmed
 * rebate as both the starting value and MaxValue. Every change to Value is passed to the owning
 * payment as an old and a new amount, so the payment's totals follow without a full recount. When
 * the product has a territory assignment, the budget comes from it and is read-only; otherwise it
 * can be set freely.
 */
using Ixritec.BusinessLayer.BookingSheets.Order;
using Ixritec.BusinessLayer.Budgets;
using System;

namespace Ixritec.BusinessLayer.Payments
{
    public class EditablePaymentBookingSheetItem : EditablePaymentItem
    {
        private readonly EditablePayment _editablePayment;
        private decimal? _value;
        private readonly BookingSheetOrderProduct _bookingSheetOrderProduct;
        private readonly BookingSheetOrder _bookingSheetOrder;
        private Budget _budget;

        internal EditablePaymentBookingSheetItem(EditablePayment editablePayment,
            BookingSheetOrderProduct bookingSheetOrderProduct)
            : base(editablePayment)
        {
            _editablePayment = editablePayment;
            _bookingSheetOrder = bookingSheetOrderProduct.BookingSheetOrder;
            // Only the two final product kinds are handled. For any other kind, the product field
            // stays null, MaxValue stays 0 and Value is never set.
            if (bookingSheetOrderProduct is FinalConfirmedSuggestedBookingSheetOrderProduct)
            {
                var finalConfirmedSuggestedBookingSheetOrderProduct =
                    (FinalConfirmedSuggestedBookingSheetOrderProduct) bookingSheetOrderProduct;
                _bookingSheetOrderProduct = finalConfirmedSuggestedBookingSheetOrderProduct;
                MaxValue = finalConfirmedSuggestedBookingSheetOrderProduct.ConfirmedRebate ?? decimal.Zero;
                // Assigning through the setter rather than the field adds the rebate to the
                // payment's totals. The old value is null and counts as 0, so a rebate of 80
                // raises both totals by 80. A null rebate leaves them unchanged.
                Value = finalConfirmedSuggestedBookingSheetOrderProduct.ConfirmedRebate;
            }
            else if (bookingSheetOrderProduct is FinalOfficialBookingSheetOrderProduct)
            {
                var finalOfficialBookingSheetOrderProduct =
                    (FinalOfficialBookingSheetOrderProduct) bookingSheetOrderProduct;
                _bookingSheetOrderProduct = finalOfficialBookingSheetOrderProduct;
                MaxValue = finalOfficialBookingSheetOrderProduct.ConfirmedRebate ?? decimal.Zero;
                Value = finalOfficialBookingSheetOrderProduct.ConfirmedRebate;
            }
        }

        public BookingSheetOrderProduct BookingSheetOrderProduct
        {
            get
            {
                return _bookingSheetOrderProduct;
            }
        }

        public BookingSheetOrder BookingSheetOrder
        {
            get
            {
                return _bookingSheetOrder;
            }
        }

        public decimal? Value
        {
            get
            {
                return _value;
            }
            set
            {
                // Both totals get the same delta because this item's amount has no VAT split. The
                // old _value must be read before it is overwritten: changing 80 to 50 lowers each
                // total by 30.
                _editablePayment.RecalculteTotalValue(_value ?? decimal.Zero, value ?? decimal.Zero);
                _editablePayment.RecalculteTotalValueWithoutVAT(_value ?? decimal.Zero, value ?? decimal.Zero);
                _value = value;
            }
        }

        public bool BudgetIsReadOnly
        {
            get
            {
                // A territory assignment on the product fixes the budget. Budget then returns that
                // assignment, and its setter throws InvalidOperationException.
                return _bookingSheetOrderProduct.BudgetTerritoryAssignment != null;
            }
        }

        public Budget Budget
        {
            get
            {
                if (!BudgetIsReadOnly)
                {
                    return _budget;
                }
                return _bookingSheetOrderProduct.BudgetTerritoryAssignment;
            }
            set
            {
                if (BudgetIsReadOnly)
                {
                    throw new InvalidOperationException();
                }

                _budget = value;
            }
        }

        public decimal MaxValue { get; private set; }

        public override PaymentItemType Type
        {
            get
            {
                return PaymentItemType.BookingSheet;
            }
        }

        internal int? PaymentItemInternalId { get; set; }
    }
}
