/*
 * Two receivable payment states, Created as zero and Canceled as one.
 */
namespace Ixritec.ApplicationLayer.ReceivablePayments
{
    public enum ReceivablePaymentStatus
    {
        Created,
        Canceled
    }
}
