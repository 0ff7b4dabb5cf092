/*
 * An open item is a receivable (0) or a credit (1).
 */
namespace Ixritec.BusinessLayer.ReceivablePayments
{
    public enum OpenItemType
    {
        Receivable,
        Credit
    }
}
