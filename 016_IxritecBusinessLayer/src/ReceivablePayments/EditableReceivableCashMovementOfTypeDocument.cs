/*
 * A document movement created inside a receivable payment that can check itself. Validate asks the
 * owning payment's validation repository to judge this movement in that payment's context, so it
 * needs the payment passed at construction.
 */
namespace Ixritec.BusinessLayer.ReceivablePayments
{
    public class EditableReceivableCashMovementOfTypeDocument : EditableCashMovementOfTypeDocument, IReceivableCashMovement
    {
        internal EditableReceivableCashMovementOfTypeDocument(CashFlowDirection cashFlowDirection, decimal sum, CashDesk cashDesk, EditableReceivablePayment editableReceivablePayment)
            : base(cashFlowDirection, sum, cashDesk, editableReceivablePayment)
        {
        }

        public ReceivableCashMovementValidation Validate()
        {
            return EditableReceivablePayment.ValidationRepository.GetReceivableCashMovementValidation(EditableReceivablePayment, this);
        }
    }
}
