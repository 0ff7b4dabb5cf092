/*
 * Produces receivable-payment statistics for a user. It builds one totals record over the payments
 * loaded at construction, and a list of payments grouped by day that is freshly loaded from
 * StatisticsRepository. The totals add up receivable item sums, credit item sums and cash
 * movements per cash desk type. The item and credit sums are fetched as tasks started per payment
 * and awaited together at the end. The day view always reloads through CustomTaskScheduler with
 * the stored user, restriction and filter settings, whether or not search text is given.
 */
using System.Collections.Generic;
using Ixritec.ApplicationLayer.ReceivablePayments;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Statistics.Filters;
using Ixritec.ApplicationLayer.Statistics.StatisticsDataRestrictions;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using System.Linq;
using Ixritec.ApplicationLayer.Users;

namespace Ixritec.ApplicationLayer.Statistics
{
    public class ReceivablePaymentDataStatistics
    {
        private readonly User _user;
        private readonly List<HistoricalReceivablePayment> _historicalReceivablePayments;
        private readonly bool _isAnyFilterActive;
        private readonly StatisticsDataRestriction _statisticsRestriction;
        private readonly StatisticsFilterSettings _statisticsFilterSettings;
        private readonly StatisticsRepository _statisticsRepository;

        internal ReceivablePaymentDataStatistics(User user, List<HistoricalReceivablePayment> historicalReceivablePayments,
            bool isAnyFilterActive, StatisticsDataRestriction statisticsRestriction,
            StatisticsFilterSettings statisticsFilterSettings)
        {
            _user = user;
            _historicalReceivablePayments = historicalReceivablePayments;
            _isAnyFilterActive = isAnyFilterActive;
            _statisticsRestriction = statisticsRestriction;
            _statisticsFilterSettings = statisticsFilterSettings;

            _statisticsRepository = new StatisticsRepository();
        }

        public bool IsAnyFilterActive
        {
            get { return _isAnyFilterActive; }
        }

        public async Task<ReceivablePaymentGroupData> GetGroupedReceivablePaymentSumAsync()
        {
            // Stays null when there are no payments, so callers receive null rather than a record
            // of zeros.
            ReceivablePaymentGroupData receivablePaymentGroupData = null;

            if (_historicalReceivablePayments.Count > 0)
            {
                Dictionary<CashDeskType, decimal> cashDeskGroups = new Dictionary<CashDeskType, decimal>();
                List<Task<decimal>> historicalReceivablePamynetItemSumTasks = new List<Task<decimal>>();
                List<Task<decimal>> historicalCreditPamynetItemSumTasks = new List<Task<decimal>>();

                foreach (HistoricalReceivablePayment historicalReceivablePayment in _historicalReceivablePayments)
                {
                    // These tasks start here but are awaited only after the loop, so fetching item
                    // and credit sums overlaps with the sequential walk over cash movements below.
                    historicalReceivablePamynetItemSumTasks.Add(GetReceivablePaymentItemSum(historicalReceivablePayment));
                    historicalCreditPamynetItemSumTasks.Add(GetCreditPaymentItemSum(historicalReceivablePayment));

                    var historicalCashMovements = await historicalReceivablePayment.GetHistoricalCashMovementCollectionAsync();
                    foreach (HistoricalCashMovement cashMovement in historicalCashMovements)
                    {
                        var cashDesk = await cashMovement.GetCashDeskAsync();
                        // Movement sums are accumulated per cash desk type. For example, movements
                        // of 100 and 30 at Cash desks and 50 at a Document desk give Cash 130 and
                        // Document 50.
                        if (!cashDeskGroups.ContainsKey(cashDesk.Type))
                        {
                            cashDeskGroups.Add(cashDesk.Type, decimal.Zero);
                        }

                        cashDeskGroups[cashDesk.Type] += cashMovement.Sum;
                    }
                }

                // Task.WhenAll returns the sums in the order the tasks were added, and each array
                // is then totalled into one figure.
                decimal[] receivableSum = await Task.WhenAll(historicalReceivablePamynetItemSumTasks);
                decimal[] creditSum = await Task.WhenAll(historicalCreditPamynetItemSumTasks);

                // Only the Cash and Document totals are passed on. Any other desk type accumulated
                // above is left out, and a type with no movements reports zero.
                receivablePaymentGroupData = new ReceivablePaymentGroupData(receivableSum.Sum(),
                    cashDeskGroups.ContainsKey(CashDeskType.Cash) ? cashDeskGroups[CashDeskType.Cash] : decimal.Zero,
                    cashDeskGroups.ContainsKey(CashDeskType.Document)
                        ? cashDeskGroups[CashDeskType.Document]
                        : decimal.Zero, creditSum.Sum());
            }

            return receivablePaymentGroupData;
        }

        public async Task<CollectionPresenter<DayStatisticsData<HistoricalReceivablePayment>>>
            GetReceivablePaymentDaysStatisticsAsync(string fulltextSearch = null)
        {
            IEnumerable<IGrouping<System.DateTime, HistoricalReceivablePayment>> groups = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                var historicalReceivablePayments = _statisticsRepository.LoadHistoricalReceivablePaymentCollection(
                    _user, fulltextSearch, _statisticsRestriction, _statisticsFilterSettings);
                // Days are keyed by the date part of PaymentDate. Because groups is assigned
                // inside the scheduled delegate, it is read only after the await completes.
                groups = historicalReceivablePayments.GroupBy(x => x.PaymentDate.Date);
            });

            List<DayStatisticsData<HistoricalReceivablePayment>> dayStatisticsDataCollection =
                new List<DayStatisticsData<HistoricalReceivablePayment>>();

            foreach (var paymentGroup in groups)
            {
                dayStatisticsDataCollection.Add(new DayStatisticsData<HistoricalReceivablePayment>(paymentGroup.Key, paymentGroup.ToList()));
            }

            return new CollectionPresenter<DayStatisticsData<HistoricalReceivablePayment>>(dayStatisticsDataCollection);
        }

        /// <summary>
        /// Each helper awaits one payment's item collection and returns its Sum, so the caller can
        /// gather the values with Task.WhenAll.
        /// </summary>
        private static async Task<decimal> GetReceivablePaymentItemSum(
            HistoricalReceivablePayment historicalReceivablePayment)
        {
            var receivablePaymentItemCollection =
                await historicalReceivablePayment.GetHistoricalReceivablePaymentItemCollectionAsync();
            return receivablePaymentItemCollection.Sum;
        }

        private static async Task<decimal> GetCreditPaymentItemSum(
            HistoricalReceivablePayment historicalReceivablePayment)
        {
            var receivablePaymentItemCollection =
                await historicalReceivablePayment.GetHistoricalCreditPaymentItemCollectionAsync();
            return receivablePaymentItemCollection.Sum;
        }
    }
}
