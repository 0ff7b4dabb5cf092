/*
 * Kinds of edit to a credit collection; there are only add and remove, with no change.
 */
namespace Ixritec.ApplicationLayer.ReceivablePayments.Data
{
    public enum CreditCollectionAction
    {
        Add,
        Remove
    }
}
