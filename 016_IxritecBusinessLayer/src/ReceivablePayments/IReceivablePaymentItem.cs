/*
 * Internal payment item that pairs an open item with a settable sum.
 */
namespace Ixritec.BusinessLayer.ReceivablePayments
{
    internal interface IReceivablePaymentItem
    {
        OpenItem OpenItem { get; }
        decimal Sum { get; set; }
    }
}
