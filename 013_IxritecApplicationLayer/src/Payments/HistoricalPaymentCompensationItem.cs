/*
 * Wraps one business-layer compensated item of a historical payment for the application layer.
 * Create wraps the final compensation and the read-only compensated item, then copies the shared
 * base fields. Value is the item's amount without VAT, and the budget is fetched lazily through
 * the custom task scheduler.
 */
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Budgets;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Attributes;
using Ixritec.ApplicationLayer.Documents.Compensations;
using Ixritec.BusinessLayer.Payments;

namespace Ixritec.ApplicationLayer.Payments
{
    public class HistoricalPaymentCompensationItem : HistoricalPaymentItem
    {
        private readonly HistoricalPaymentCompensatedItem _historicalPaymentCompensatedItem;
        private FinalCompensation _finalCompensation;
        private ReadOnlyCompensatedItem _readOnlyCompensatedItem;

        private HistoricalPaymentCompensationItem(HistoricalPaymentCompensatedItem historicalPaymentItem) : base(
            historicalPaymentItem)
        {
            _historicalPaymentCompensatedItem = historicalPaymentItem;
        }

        public FinalCompensation FinalCompensation => _finalCompensation;

        public ReadOnlyCompensatedItem ReadOnlyCompensatedItem => _readOnlyCompensatedItem;

        public override PaymentItemType Type => PaymentItemType.Compensation;

        /// <summary>
        /// The amount without VAT is the figure that HistoricalPaymentFinalCompensation adds into
        /// its running total.
        /// </summary>
        public override decimal Value => _historicalPaymentCompensatedItem.ValueWithoutVAT;

        /// <summary>
        /// Reads the business-layer budget on the scheduler and returns null when none is assigned.
        /// </summary>
        public async Task<Budget> GetBudgetAsync()
        {
            Budget result = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                if (_historicalPaymentCompensatedItem.Budget != null)
                {
                    result = Budget.Create(_historicalPaymentCompensatedItem.Budget);
                }
            });

            return result;
        }

        [SchedulerInvocationRequired]
        internal static HistoricalPaymentCompensationItem Create(HistoricalPaymentCompensatedItem historicalPaymentCompensatedItem)
        {
            // The object initializer can set the private fields because it runs inside the class;
            // both wrappers are created every time, whatever the item holds.
            var hpcItem = new HistoricalPaymentCompensationItem(historicalPaymentCompensatedItem)
            {
                _finalCompensation = new FinalCompensation(historicalPaymentCompensatedItem.FinalCompensation),
                _readOnlyCompensatedItem =
                    new ReadOnlyCompensatedItem(historicalPaymentCompensatedItem.ReadOnlyCompensatedItem)
            };

            // Must follow the field setup so that the base labels and custom field values are
            // filled before the item is handed out.
            hpcItem.InitBaseProperties();
            return hpcItem;
        }
    }
}
