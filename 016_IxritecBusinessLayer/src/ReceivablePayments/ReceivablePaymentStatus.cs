/*
 * A receivable payment is Created (0) or Canceled (1).
 */
namespace Ixritec.BusinessLayer.ReceivablePayments
{
    public enum ReceivablePaymentStatus
    {
        Created,
        Canceled
    }
}
