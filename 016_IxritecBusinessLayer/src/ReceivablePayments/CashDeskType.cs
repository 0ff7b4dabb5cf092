/*
 * Cash desk kinds: Cash as 0 and Document as 1.
 */
namespace Ixritec.BusinessLayer.ReceivablePayments
{
    public enum CashDeskType
    {
        Cash,
        Document
    }
}
