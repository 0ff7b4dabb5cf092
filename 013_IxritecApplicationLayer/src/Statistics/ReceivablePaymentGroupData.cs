/*
 * Totals produced by ReceivablePaymentDataStatistics: cleared receivables, amounts collected at
 * Cash and Document cash desks, and credit. All four are set only by its constructor.
 */
namespace Ixritec.ApplicationLayer.Statistics
{
    public class ReceivablePaymentGroupData
    {
        internal ReceivablePaymentGroupData(decimal receivablesCleared, decimal cashCollectedAmount, decimal documentCollectedAmount, decimal credit)
        {
            ReceivablesCleared = receivablesCleared;
            CashCollectedAmount = cashCollectedAmount;
            DocumentCollectedAmount = documentCollectedAmount;
            Credit = credit;
        }

        public decimal ReceivablesCleared { get; private set; }
        public decimal CashCollectedAmount { get; private set; }
        public decimal DocumentCollectedAmount { get; private set; }
        public decimal Credit { get; private set; }
    }
}
