/*
 * Whether an order signature is mandatory, optional or not allowed; Mandatory is 0.
 */
namespace Ixritec.ApplicationLayer.Documents.Orders
{
    public enum OrderSignatureMandatoriness
    {
        Mandatory,
        Optional,
        NotAllowed
    }
}
