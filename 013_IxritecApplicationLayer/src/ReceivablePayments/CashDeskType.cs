
/*
 * Cash desk kinds: cash or document.
 */
namespace Ixritec.ApplicationLayer.ReceivablePayments
{
	public enum CashDeskType
	{
		Cash,
		Document,
	}
}
