/*
 * Event data for a change to a cash desk movement collection: the affected editable movement and
 * the kind of change, both fixed at construction.
 */
using Ixritec.BusinessLayer.ReceivablePayments;

namespace Ixritec.ApplicationLayer.ReceivablePayments.Data
{
    public class CashDeskMovementCollectionChangedEventArgs
    {
        internal CashDeskMovementCollectionChangedEventArgs(EditableReceivableCashMovement cashDeskMovement,
            CashDeskMovementCollectionAction action)
        {
            CashDeskMovement = cashDeskMovement;
            Action = action;
        }

        public EditableReceivableCashMovement CashDeskMovement { get; private set; }
        public CashDeskMovementCollectionAction Action { get; private set; }
    }
}
