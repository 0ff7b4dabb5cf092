/*
 * Whether a receivable payment can be saved; Available is zero and the other two give the blocking
 * reason.
 */
namespace Ixritec.ApplicationLayer.ReceivablePayments
{
    public enum ReceivablePaymentSaveAvailability
    {
        Available,

        ReceivablePaymentIsEmpty,
        ReceivablePaymentIsNotValid
    }
}
