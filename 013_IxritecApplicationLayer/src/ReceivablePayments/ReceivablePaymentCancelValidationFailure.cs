/*
 * Reasons cancelling a receivable payment fails: state, sum and count mismatches, ownership, used
 * credit, deadline, cash desk, trip or visit.
 */
namespace Ixritec.ApplicationLayer.ReceivablePayments
{
	public enum ReceivablePaymentCancelValidationFailure
	{
		NotCreated,
		PaymentItemSumNotEqualPaymentSum,
		ReceivablePaymentItemCountNotEqualReceivablesCount,
		NotBelongingToCurrentUser,
		CreditHasAlreadyBeenUsed,
		ExceededDateToCancellation,
		NotEnoughInCashDesk,
		NoRunningTrip,
		CanNotCancelOutsideVisit
	}
}
