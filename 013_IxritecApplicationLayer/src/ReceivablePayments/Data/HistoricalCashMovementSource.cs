/*
 * Where a historical cash movement came from: a withdrawal or deposit, or a receivable movement.
 */
namespace Ixritec.ApplicationLayer.ReceivablePayments.Data
{
    public enum HistoricalCashMovementSource
    {
        WithdrawalOrDeposit,
        ReceivableMovement
    }
}
