/*
 * Internal order signature setting; Optional is 0 and the default, with Custom last at 4.
 */
namespace Ixritec.BusinessLayer.Documents.Orders
{
    internal enum OrderSignatureRequirement
    {
        Optional,
        Mandatory,
        BaseOnCustomer,
        NoSignature,
        Custom,
    }
}
