/*
 * Wraps a business-layer historical payment item whose open item is a receivable, keeping the
 * customer it is viewed for.
 */
using Ixritec.ApplicationLayer.Customers;
using Ixritec.BusinessLayer.ReceivablePayments;

namespace Ixritec.ApplicationLayer.ReceivablePayments
{
    public class HistoricalReceivablePaymentItemOfTypeReceivable : HistoricalReceivablePaymentItem
    {
        private readonly BusinessLayer.ReceivablePayments.HistoricalReceivablePaymentItem _historicalPaymentItem;
        private readonly Customer _customer;


        internal HistoricalReceivablePaymentItemOfTypeReceivable(BusinessLayer.ReceivablePayments.HistoricalReceivablePaymentItem historicalPaymentItem, Customer customer)
            : base(historicalPaymentItem)
        {
            _historicalPaymentItem = historicalPaymentItem;
            _customer = customer;
        }

        /// <summary>
        /// Returned with its stored sign, unlike the credit variant, which reports the absolute
        /// value.
        /// </summary>
        public decimal Sum => _historicalPaymentItem.Sum;

        /// <summary>
        /// Builds a new Receivable on every read, synchronously and outside the task scheduler.
        /// </summary>
        public Receivable Receivable => new Receivable(_historicalPaymentItem.OpenItem, _customer);
    }
}
