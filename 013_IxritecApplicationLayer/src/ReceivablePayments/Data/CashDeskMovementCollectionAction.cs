/*
 * Kinds of edit to a cash desk movement collection: an item added, removed or changed.
 */
namespace Ixritec.ApplicationLayer.ReceivablePayments.Data
{
    public enum CashDeskMovementCollectionAction
    {
        Add,
        Remove,
        Change
    }
}
