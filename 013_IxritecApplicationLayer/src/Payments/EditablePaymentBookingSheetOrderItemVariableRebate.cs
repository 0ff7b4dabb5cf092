/*
 * Models a booking sheet order product paid as a variable rebate, where the payment value is the
 * per-unit rebate times the product's quantity. When a payment item is assigned, the per-unit rate
 * is derived back from the item's value and truncated to two decimals. Editing the rate writes the
 * product back into the payment item. Setting the rate and the budget together raises at most one
 * budget validation request.
 */
using System;
using Ixritec.ApplicationLayer.BookingSheets.Definition;
using Ixritec.ApplicationLayer.BookingSheets.Order;
using Ixritec.ApplicationLayer.Budgets;
using Ixritec.ApplicationLayer.Core.Attributes;
using Ixritec.ApplicationLayer.Customers;
using Ixritec.ApplicationLayer.SalesTeams;
using Ixritec.BusinessLayer.Payments;

namespace Ixritec.ApplicationLayer.Payments
{
    public class EditablePaymentBookingSheetOrderItemVariableRebate : EditablePaymentBookingSheetOrderItem
    {
        private decimal _rebatePerUnit;

        internal EditablePaymentBookingSheetOrderItemVariableRebate(
            BookingSheetOrderProduct bookingSheetOrderProduct,
            EditablePaymentItemCollection editablePaymentItemCollection, 
            Customer customer, 
            SalesTeam salesTeam) 
            : base(bookingSheetOrderProduct, editablePaymentItemCollection, customer, salesTeam)
        {
        }

        /// <summary>
        /// Null when no payment item is attached; the attributes declare limits of 14 digits and 4
        /// decimal places.
        /// </summary>
        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public override decimal? Value => EditablePaymentItem != null ? EditablePaymentItem.Value : (decimal?) null;

        public override RebateType RebateType => RebateType.VariableRate;

        public decimal RebatePerUnit => _rebatePerUnit;

        /// <summary>
        /// Both setters run before the check, so the budget is set even when the rate is unchanged.
        /// The rate setter throws first for an unpaid item, which leaves the budget untouched.
        /// </summary>
        public async System.Threading.Tasks.Task SetRebatePerUnitAndBudgetAsync(decimal rebatePerUnit, Budget newBudget)
        {
            var rebatePerUnitIsSet = SetRebatePerUnit(rebatePerUnit);
            var budgetIsSet = await SetBudgetAsync(newBudget);

            if (rebatePerUnitIsSet || budgetIsSet)
            {
                RaiseRequestBudgetValidation();
            }
        }

        /// <summary>
        /// Example: a value of 10 with quantity 3 gives 3.333…, truncated to 3.33, while the item
        /// value stays 10 until the rate is set again.
        /// </summary>
        protected override void EditablePaymentItemAssigned()
        {
            _rebatePerUnit = TrimDecimal(decimal.Divide(EditablePaymentItem.Value.Value, Quantity), 2);
        }

        /// <summary>
        /// Truncates toward zero rather than rounding: 3.337 becomes 3.33 and -3.337 becomes -3.33.
        /// A decimalPlaces of zero or less keeps only the integer part.
        /// </summary>
        private decimal TrimDecimal(decimal value, int decimalPlaces)
        {
            decimal result;
            var multiplier = 0;

            if (decimalPlaces > 0)
            {
                multiplier = 1;
                for (var i = 0; i < decimalPlaces; i++)
                {
                    multiplier *= 10;
                }
            }

            if (multiplier == 0)
            {
                result = (int)value;
            }
            else
            {
                result = (int)(value * multiplier) / (decimal)multiplier;
            }

            return result;
        }

        /// <summary>
        /// Returns true only when the rate differs. The item value then becomes rate times
        /// quantity, e.g. 2.50 × 4 = 10.00, and ValueChanged is raised.
        /// </summary>
        private bool SetRebatePerUnit(decimal rebatePerUnit)
        {
            if(!IsPaid)
            {
                throw new InvalidOperationException("Cannot change value in unpaid item!");
            }

            var rebatePerUnitIsSet = false;

            if(rebatePerUnit != _rebatePerUnit)
            {
                _rebatePerUnit = rebatePerUnit;
                EditablePaymentItem.Value = _rebatePerUnit * Quantity;
                RaiseValueChangedEvent();
                rebatePerUnitIsSet = true;
            }

            return rebatePerUnitIsSet;
        }
    }
}
