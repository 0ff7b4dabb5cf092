
/*
 * Pairs a receivable with the sum allocated to it in the current payment; SumPaid is rewritten by
 * the payment mechanism.
 */
namespace Ixritec.ApplicationLayer.ReceivablePayments
{
    public class ReceivablePaymentItem
    {
        internal ReceivablePaymentItem(Receivable receivable, decimal sumPaid)
        {
            Receivable = receivable;
            SumPaid = sumPaid;
        }

        public Receivable Receivable { get; private set; }
        public decimal SumPaid { get; set; }
    }
}
