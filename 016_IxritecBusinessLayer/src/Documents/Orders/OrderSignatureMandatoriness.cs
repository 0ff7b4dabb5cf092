/*
 * Unlike the signature requirement enums, Mandatory is 0 here, so a default value means mandatory.
 */
namespace Ixritec.BusinessLayer.Documents.Orders
{
    public enum OrderSignatureMandatoriness
    {
        Mandatory,
        Optional,
        NotAllowed
    }
}
