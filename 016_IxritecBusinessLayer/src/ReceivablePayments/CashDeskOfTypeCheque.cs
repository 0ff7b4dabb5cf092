/*
 * Represents a cheque desk, reported as CashDeskType.Document, whose movements carry document
 * details such as number, date and issuer. GetNewEditableCashMovement makes a standalone movement
 * bound to this desk, and the public Save stores it with no payment id. The internal overload is
 * reached from EditableCashMovementOfTypeDocument.Save and carries a receivable payment's id. Each
 * save is the general movement insert followed by a cheque-specific update.
 */
using System;
using Ixritec.BusinessLayer.ReceivablePayments.Repository;
using Ixritec.BusinessLayer.WorkingDay;

namespace Ixritec.BusinessLayer.ReceivablePayments
{
    public class CashDeskOfTypeCheque : CashDesk
    {
        private readonly CashDeskRepository _cashDeskRepository = new CashDeskRepository();

        internal CashDeskOfTypeCheque(int cashDeskInternalId)
            : base(cashDeskInternalId)
        {
        }

        public EditableCashMovementOfTypeDocument GetNewEditableCashMovement(CashFlowDirection cashFlowDirection, decimal sum)
        {
            return new EditableCashMovementOfTypeDocument(cashFlowDirection, sum, this, null);
        }

        public override CashDeskType Type => CashDeskType.Document;

        public void Save(EditableCashMovementOfTypeDocument cashMovement, Trip trip)
        {
            // A movement from another desk is refused before either write.
            if (cashMovement.CashDesk != this)
            {
                throw new InvalidOperationException();
            }

            _cashDeskRepository.InsertCashMovement(cashMovement, null, trip);
            _cashDeskRepository.UpdateChequeCashMovement(cashMovement);
        }

        internal void Save(EditableCashMovementOfTypeDocument cashMovement, int paymentInternalId, Trip trip)
        {
            if (cashMovement.CashDesk != this)
            {
                throw new InvalidOperationException();
            }

            _cashDeskRepository.InsertCashMovement(cashMovement, paymentInternalId, trip);
            _cashDeskRepository.UpdateChequeCashMovement(cashMovement);
        }
    }
}
