/*
 * Whether unpaid items exist, and if so whether all, some or none carry a document block.
 */
namespace Ixritec.ApplicationLayer.Payments
{
	public enum PaymentUnpaidItemsStatus
	{
		NotExist,
		AllWithDocumentBlock,
		SomeWithDocumentBlock,
		AllWithoutDocumentBlock,
	}
}
