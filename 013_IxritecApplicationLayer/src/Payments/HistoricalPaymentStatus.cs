/*
 * Payment history states with fixed codes 0 to 2.
 */
namespace Ixritec.ApplicationLayer.Payments
{
	public enum HistoricalPaymentStatus
	{
		WaitingForApproval = 0,
		Rejected = 1,
		History = 2,
	}
}
