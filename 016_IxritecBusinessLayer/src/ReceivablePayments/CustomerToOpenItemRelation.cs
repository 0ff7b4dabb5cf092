/*
 * Whether the customer holds an open item directly or as its payer.
 */
namespace Ixritec.BusinessLayer.ReceivablePayments
{
    public enum CustomerToOpenItemRelation
    {
        Direct,
        Payer
    }
}
