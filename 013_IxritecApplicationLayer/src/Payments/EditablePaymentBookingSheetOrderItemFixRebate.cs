/*
 * Fixed-rate rebate row whose value lives on the business-layer payment item and is null while the
 * row is unpaid. SetValueAndBudgetAsync changes the value first, then the budget through the base
 * SetBudgetAsync, and requests budget validation once if either changed.
 */
using System;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Budgets;
using Ixritec.ApplicationLayer.BookingSheets.Order;
using Ixritec.BusinessLayer.Payments;
using Ixritec.ApplicationLayer.BookingSheets.Definition;
using Ixritec.ApplicationLayer.Customers;
using Ixritec.ApplicationLayer.SalesTeams;

namespace Ixritec.ApplicationLayer.Payments
{
    public class EditablePaymentBookingSheetOrderItemFixRebate : EditablePaymentBookingSheetOrderItem
    {
        #region Override
        public override decimal? Value
        {
            get
            {
                decimal? retVal = null;
                if (EditablePaymentItem != null)
                {
                    retVal = EditablePaymentItem.Value;
                }
                return retVal;
            }
        }
        public override RebateType RebateType
        {
            get
            {
                return RebateType.FixedRate;
            }
        }
        #endregion
        internal EditablePaymentBookingSheetOrderItemFixRebate(BookingSheetOrderProduct bookingSheetOrderProduct, EditablePaymentItemCollection editablePaymentItemCollection, Customer customer, SalesTeam salesTeam) :
            base(bookingSheetOrderProduct, editablePaymentItemCollection, customer, salesTeam)
        {
        }
        /// <summary>
        /// Both setters run before the check, so an unchanged value with a new budget, or the
        /// reverse, still yields exactly one validation request. On an unpaid item it throws before
        /// touching the budget, because SetValue checks that first.
        /// </summary>
        public async Task SetValueAndBudgetAsync(decimal? value, Budget newBudget)
        {
            var valueIsSet = this.SetValue(value);
            var budgetIsSet = await SetBudgetAsync(newBudget);
            if (valueIsSet || budgetIsSet)
            {
                RaiseRequestBudgetValidation();
            }
        }

        #region Private
        /// <summary>
        /// Returns true and raises ValueChanged only when the value differs. Nullable comparison
        /// treats two nulls as equal, so clearing an already empty value does nothing.
        /// </summary>
        private bool SetValue(decimal? value)
        {
            if (!IsPaid)
            {
                throw new InvalidOperationException("Can not change value in unpaid item!");
            }
            var retVal = false;
            if (value != EditablePaymentItem.Value)
            {
                EditablePaymentItem.Value = value;
                RaiseValueChangedEvent();
                retVal = true;
            }
            return retVal;
        }
        #endregion
    }
}
