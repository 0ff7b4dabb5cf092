/*
 * Wraps one business-layer order item of a historical payment. Create wraps the final order and
 * the read-only order item, then fills the shared base fields. Value is the amount without VAT,
 * and the budget is loaded on request through the custom task scheduler.
 */
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Budgets;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Attributes;
using Ixritec.ApplicationLayer.Documents.Orders;
using Ixritec.BusinessLayer.Payments;

namespace Ixritec.ApplicationLayer.Payments
{
    public class HistoricalPaymentOrderItem : HistoricalPaymentItem
    {
        private readonly BusinessLayer.Payments.HistoricalPaymentOrderItem _historicalPaymentOrderItem;
        private FinalOrder _finalOrder;
        private ReadOnlyOrderItem _readOnlyOrderItem;

        private HistoricalPaymentOrderItem(BusinessLayer.Payments.HistoricalPaymentOrderItem historicalPaymentOrderItem)
            : base(historicalPaymentOrderItem)
        {
            _historicalPaymentOrderItem = historicalPaymentOrderItem;
        }

        public FinalOrder FinalOrder => _finalOrder;

        public ReadOnlyOrderItem ReadOnlyOrderItem => _readOnlyOrderItem;

        public override PaymentItemType Type => PaymentItemType.Order;

        /// <summary>
        /// HistoricalPaymentFinalOrder adds this figure into its running total.
        /// </summary>
        public override decimal Value => _historicalPaymentOrderItem.ValueWithoutVAT;

        /// <summary>
        /// The budget read runs inside CustomTaskScheduler.Schedule; null is returned when the item
        /// has no budget.
        /// </summary>
        public async Task<Budget> GetBudgetAsync()
        {
            Budget result = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                if (_historicalPaymentOrderItem.Budget != null)
                {
                    result = Budget.Create(_historicalPaymentOrderItem.Budget);
                }
            });

            return result;
        }

        [SchedulerInvocationRequired]
        internal static HistoricalPaymentOrderItem Create(
            BusinessLayer.Payments.HistoricalPaymentOrderItem historicalPaymentOrderItem)
        {
            // The final order is wrapped with its constructor and the order item with its own
            // Create, both inside the initializer.
            var hpItem = new HistoricalPaymentOrderItem(historicalPaymentOrderItem)
            {
                _finalOrder = new FinalOrder(historicalPaymentOrderItem.FinalOrder),
                _readOnlyOrderItem =
                    ReadOnlyOrderItem.Create(historicalPaymentOrderItem.ReadOnlyOrderItem)
            };

            // Runs after both fields are set, so the item is complete when returned.
            hpItem.InitBaseProperties();
            return hpItem;
        }
    }
}
