/*
 * Event data for a canceled historical receivable payment: the payment and an index supplied by
 * the code that raises the event.
 */
using Ixritec.BusinessLayer.ReceivablePayments;

namespace Ixritec.ApplicationLayer.ReceivablePayments.Data
{
    public class HistoricalReceivablePaymentCanceledEventArgs
    {
        internal HistoricalReceivablePaymentCanceledEventArgs(HistoricalReceivablePayment historicalReceivablePayment, int index)
        {
            HistoricalReceivablePayment = historicalReceivablePayment;
            Index = index;
        }

        public HistoricalReceivablePayment HistoricalReceivablePayment { get; private set; }
        public int Index { get; private set; }
    }
}
