/*
 * Represents a cash desk that holds plain cash and stores cash movements made against it through
 * CashDeskRepository. GetNewEditableCashMovement builds a standalone movement that is bound to
 * this desk and to no receivable payment, and the public Save inserts it with no payment id. The
 * internal Save overload is reached from EditableCashMovementOfTypeCash.Save while a receivable
 * payment is being saved, and it passes that payment's id.
 */
using System;
using Ixritec.BusinessLayer.ReceivablePayments.Repository;
using Ixritec.BusinessLayer.WorkingDay;

namespace Ixritec.BusinessLayer.ReceivablePayments
{
    public class CashDeskOfTypeCash : CashDesk
    {
        private readonly CashDeskRepository _cashDeskRepository = new CashDeskRepository();

        internal CashDeskOfTypeCash(int cashDeskInternalId)
            : base(cashDeskInternalId)
        {
        }

        public override CashDeskType Type => CashDeskType.Cash;

        public EditableCashMovementOfTypeCash GetNewEditableCashMovement(CashFlowDirection cashFlowDirection, decimal sum)
        {
            return new EditableCashMovementOfTypeCash(cashFlowDirection, sum, this, null);
        }

        public void Save(EditableCashMovementOfTypeCash cashMovement, Trip trip)
        {
            // A movement bound to another desk is refused before anything is written.
            if (cashMovement.CashDesk != this)
            {
                throw new InvalidOperationException();
            }

            _cashDeskRepository.InsertCashMovement(cashMovement, null, trip);
        }

        internal void Save(EditableCashMovementOfTypeCash cashMovement, int paymentInternalId, Trip trip)
        {
            if (cashMovement.CashDesk != this)
            {
                throw new InvalidOperationException();
            }

            _cashDeskRepository.InsertCashMovement(cashMovement, paymentInternalId, trip);
        }
    }
}
