/*
 * Internal receivable cash movement kinds: cheque 0, cash 1.
 */
namespace Ixritec.ApplicationLayer.ReceivablePayments
{
	internal enum EditableReceivableCashMovementType
	{
		Cheque,
		Cash,
	}
}
