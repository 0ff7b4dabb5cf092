/*
 * Payment item source kinds numbered from 1; 0 has no name.
 */
namespace Ixritec.ApplicationLayer.Payments
{
	public enum PaymentItemType
	{
		BookingSheet = 1,
		Order = 2,
		Compensation = 3,
	}
}
