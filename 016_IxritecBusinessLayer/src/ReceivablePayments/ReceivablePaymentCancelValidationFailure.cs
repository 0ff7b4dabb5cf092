/*
 * Reasons cancelling a receivable payment is refused: not created, sum or count mismatches,
 * another user's payment, a credit already used, a passed cancellation date, or too little in the
 * cash desk.
 */
namespace Ixritec.BusinessLayer.ReceivablePayments
{
    public enum ReceivablePaymentCancelValidationFailure
    {
        NotCreated,
        PaymentItemSumNotEqualPaymentSum,
        ReceivablePaymentItemCountNotEqualReceivablesCount,
        NotBelongingToCurrentUser,
        CreditHasAlreadyBeenUsed,
        ExceededDateToCancellation,
        NotEnoughInCashDesk
    }
}
