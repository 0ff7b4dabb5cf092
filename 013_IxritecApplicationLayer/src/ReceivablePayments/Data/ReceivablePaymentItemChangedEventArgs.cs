/*
 * Event data that names the payment item whose paid sum changed.
 */
namespace Ixritec.ApplicationLayer.ReceivablePayments.Data
{
    public class ReceivablePaymentItemChangedEventArgs
    {
        internal ReceivablePaymentItemChangedEventArgs(ReceivablePaymentItem receivablePaymentItem)
        {
            ReceivablePaymentItem = receivablePaymentItem;
        }

        public ReceivablePaymentItem ReceivablePaymentItem { get; private set; }
    }
}
