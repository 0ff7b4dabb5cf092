/*
 * Wraps a business-layer historical payment item whose open item is a credit, together with the
 * customer it is viewed for. Sum reports the magnitude of the stored amount, and GetCreditAsync
 * builds the Credit on the custom task scheduler.
 */
using Ixritec.ApplicationLayer.Customers;
using Ixritec.BusinessLayer.ReceivablePayments;

using System.Threading.Tasks;

namespace Ixritec.ApplicationLayer.ReceivablePayments
{
    public class HistoricalReceivablePaymentItemOfTypeCredit : HistoricalReceivablePaymentItem
    {
        private readonly BusinessLayer.ReceivablePayments.HistoricalReceivablePaymentItem _historicalPaymentItem;
        private readonly Customer _customer;

        internal HistoricalReceivablePaymentItemOfTypeCredit(BusinessLayer.ReceivablePayments.HistoricalReceivablePaymentItem historicalPaymentItem, Customer customer)
            : base(historicalPaymentItem)
        {
            _historicalPaymentItem = historicalPaymentItem;
            _customer = customer;
        }

        /// <summary>
        /// This is the absolute value, so a stored sum of -25.50 is reported as 25.50.
        /// </summary>
        public decimal Sum => System.Math.Abs(_historicalPaymentItem.Sum);

        public async Task<Credit> GetCreditAsync()
        {
            Credit result = null;

            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                result = new Credit(_historicalPaymentItem.OpenItem, _customer);
            });

            return result;
        }
    }
}
