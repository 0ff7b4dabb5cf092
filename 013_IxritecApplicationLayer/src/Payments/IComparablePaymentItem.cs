/*
 * Lets payment items be compared with each other through a typed Equals.
 */
namespace Ixritec.ApplicationLayer.Payments
{
	public interface IComparablePaymentItem
	{
		bool Equals(IComparablePaymentItem comparablePaymentItem);
	}
}
