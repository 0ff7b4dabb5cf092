/*
 * Payment method kinds: check or not, NonCheck being 0.
 */
namespace Ixritec.ApplicationLayer.Payments
{
	public enum PaymentMethodTypes
	{
		NonCheck,
		Check,
	}
}
