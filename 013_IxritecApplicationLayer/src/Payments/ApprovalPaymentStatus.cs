/*
 * Approval states of a payment; numbering starts at 1, so 0 is unnamed.
 */
namespace Ixritec.ApplicationLayer.Payments
{
	public enum ApprovalPaymentStatus
	{
		Approved = 1,
		Paid = 2
	}
}
