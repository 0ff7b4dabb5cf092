/*
 * Keeps the cash movements of one receivable payment and mirrors every add and remove into that
 * payment's temporary repository. AddCashMovement has one overload per desk type and builds the
 * matching receivable movement, always as a cash-in bound to the owning payment.
 * EditableReceivablePayment.Save calls Save inside its transaction, and each movement then saves
 * itself with the payment id.
 */
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.WorkingDay;

namespace Ixritec.BusinessLayer.ReceivablePayments
{
    public class EditableCashMovementCollection : KeylessCollection<IReceivableCashMovement>
    {
        private readonly EditableReceivablePayment _editableReceivablePayment;

        internal EditableCashMovementCollection(EditableReceivablePayment editableReceivablePayment)
        {
            _editableReceivablePayment = editableReceivablePayment;
        }

        public IReceivableCashMovement GetCashMovementAtIndex(int index)
        {
            return GetObjectAtIndex(index);
        }

        public EditableReceivableCashMovementOfTypeCash AddCashMovement(CashDeskOfTypeCash cashDesk, decimal sum)
        {
            var cashMovement = new EditableReceivableCashMovementOfTypeCash(CashFlowDirection.CashIn, sum, cashDesk, _editableReceivablePayment);
            AddItem(cashMovement);
            // The movement joins the collection before its temporary record is inserted. Because
            // it was built with the payment, its later property changes update that record.
            _editableReceivablePayment.ReceivablePaymentTemporaryRepository.InsertCashMovement(cashMovement);
            return cashMovement;
        }

        public EditableReceivableCashMovementOfTypeDocument AddCashMovement(CashDeskOfTypeCheque cashDesk, decimal sum)
        {
            var cashMovement = new EditableReceivableCashMovementOfTypeDocument(CashFlowDirection.CashIn, sum, cashDesk, _editableReceivablePayment);
            AddItem(cashMovement);
            _editableReceivablePayment.ReceivablePaymentTemporaryRepository.InsertCashMovement(cashMovement);
            return cashMovement;
        }

        public void RemoveCashMovement(IReceivableCashMovement cashMovement)
        {
            _editableReceivablePayment.ReceivablePaymentTemporaryRepository.DeleteCashMovement(cashMovement);
            RemoveItem(cashMovement);
        }

        internal void Save(int paymentInternalId, Trip currentTrip)
        {
            // The cast holds for items added through AddCashMovement, because each of their types
            // derives from EditableCashMovement.
            foreach (IReceivableCashMovement cashMovement in this)
            {
                ((EditableCashMovement)cashMovement).Save(paymentInternalId, currentTrip);
            }
        }
    }
}
