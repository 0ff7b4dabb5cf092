/*
 * Open item kinds: receivable or credit.
 */
namespace Ixritec.ApplicationLayer.ReceivablePayments
{
	public enum OpenItemType
	{
		Receivable,
		Credit,
	}
}
