/*
 * Reasons paying receivables fails, such as no running trip or being outside a visit.
 */
namespace Ixritec.ApplicationLayer.ReceivablePayments
{
	public enum PayReceivableValidationFailure
	{
		ReceivablesNotAvailable,
		CashDeskMissingAndCreditNotAvailable,
		NoRunningTrip,
		CanNotPayOutsideVisit
	}
}
