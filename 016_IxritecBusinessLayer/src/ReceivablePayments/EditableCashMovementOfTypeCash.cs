/*
 * A cash movement that is saved through a cash desk. Save casts the desk given at construction to
 * CashDeskOfTypeCash, which throws InvalidCastException for any other kind of desk, and then calls
 * that desk's internal Save with the payment id.
 */
using Ixritec.BusinessLayer.WorkingDay;

namespace Ixritec.BusinessLayer.ReceivablePayments
{
    public class EditableCashMovementOfTypeCash : EditableCashMovement
    {
        internal EditableCashMovementOfTypeCash(CashFlowDirection cashFlowDirection, decimal sum, CashDesk cashDesk, EditableReceivablePayment editableReceivablePayment)
            : base(cashFlowDirection, sum, cashDesk, editableReceivablePayment)
        {
        }

        internal override void Save(int paymentInternalId, Trip currentTrip)
        {
            ((CashDeskOfTypeCash) CashDesk).Save(this, paymentInternalId, currentTrip);
        }
    }
}
