/*
 * Which receivables to include, by relation: all, customer only, customer or payer, or default
 * payer.
 */
namespace Ixritec.ApplicationLayer.ReceivablePayments
{
    public enum ReceivableRelation
    {
        All,
        Customer,
        CustomerOrPayer,
        DefaultPayer
    }
}
