/*
 * Builds outgoing-payment statistics for a user from an already loaded payment list. It produces
 * sums per payment method type, capped at a requested number of rows plus an Other row, and it
 * groups payments by calendar day. GetGroupedOugotingPaymentSumAsync picks the cap and passes it
 * to SumPaymentTypesLessThanCount, which resolves each payment's method type asynchronously. Day
 * grouping uses the loaded list when no search text is given. With search text, it reloads
 * payments from StatisticsRepository on CustomTaskScheduler, applying the stored restriction and
 * filter settings.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Payments;
using Ixritec.ApplicationLayer.Statistics.Filters;
using Ixritec.ApplicationLayer.Statistics.StatisticsDataRestrictions;
using Ixritec.ApplicationLayer.Users;

namespace Ixritec.ApplicationLayer.Statistics
{
    public class OutgoingPaymentDataStatisticsPresenter
    {
        private readonly User _user;
        private readonly List<HistoricalPaymentBase> _historicalPayments;
        private readonly bool _isAnyFilterActive;
        private readonly StatisticsDataRestriction _statisticsRestriction;
        private readonly StatisticsFilterSettings _statisticsFilterSettings;
        private readonly StatisticsRepository _statisticRepository;

        internal OutgoingPaymentDataStatisticsPresenter(User user, List<HistoricalPaymentBase> historicalPayments,
            bool isAnyFilterActive, StatisticsDataRestriction statisticsRestriction,
            StatisticsFilterSettings statisticsFilterSettings)
        {
            _user = user;
            _historicalPayments = historicalPayments;
            _isAnyFilterActive = isAnyFilterActive;
            _statisticsRestriction = statisticsRestriction;
            _statisticsFilterSettings = statisticsFilterSettings;
            _statisticRepository = new StatisticsRepository();
        }

        public bool IsAnyFilterActive
        {
            get { return _isAnyFilterActive; }
        }

        public async Task<CollectionPresenter<OutgoingPaymentStatisticsGroupData>> GetGroupedOugotingPaymentSumAsync(
            int numberOfStatistics)
        {
            List<OutgoingPaymentStatisticsGroupData> outGoingPaymentStatisticsGroupDatas;

            // The cap is compared with the number of payments, not the number of distinct method
            // types. With no more payments than numberOfStatistics, every payment can fit a named
            // row and no Other row is needed. Otherwise one slot is reserved for Other:
            // numberOfStatistics 5 with 8 payments allows 4 named groups plus Other.
            if (_historicalPayments.Count <= numberOfStatistics)
            {
                outGoingPaymentStatisticsGroupDatas = await SumPaymentTypesLessThanCount(numberOfStatistics);
            }
            else
            {
                outGoingPaymentStatisticsGroupDatas = await SumPaymentTypesLessThanCount(numberOfStatistics - 1);
            }

            return new CollectionPresenter<OutgoingPaymentStatisticsGroupData>(outGoingPaymentStatisticsGroupDatas);
        }

        /// <summary>
        /// Walks payments in list order. Payments are kept as named groups while fewer than
        /// numberOfStatistics groups exist. Once full, a later payment still goes to its method's
        /// group if it has one, and otherwise to Other.
        /// </summary>
        private async Task<List<OutgoingPaymentStatisticsGroupData>> SumPaymentTypesLessThanCount(int numberOfStatistics)
        {
            Dictionary<int, OutgoingPaymentStatisticsGroupData> paymentStatisticsGroupDatas =
                new Dictionary<int, OutgoingPaymentStatisticsGroupData>();
            OutgoingPaymentStatisticsGroupData other = null;

            for (int i = 0; i < _historicalPayments.Count; i++)
            {
                PaymentMethodType paymentMethodType = null;

                // Check and non-check payment methods are different historical types, so the
                // method is cast according to its Type before its PaymentMethodType is fetched.
                if (_historicalPayments[i].PaymentMethod.Type == PaymentMethodTypes.Check)
                {
                    paymentMethodType =
                        await ((HistoricalCheckPaymentMethod) _historicalPayments[i].PaymentMethod).GetPaymentMethodTypeCheckAsync();
                }
                else
                {
                    paymentMethodType =
                        await ((HistoricalNonCheckPaymentMethod)_historicalPayments[i].PaymentMethod).GetPaymentMethodTypeNonCheckAsync();
                }

                // Named groups are taken first come, in list order, not by size. Once the cap is
                // reached, a new method type goes to Other even if it outweighs an existing group.
                // With a cap of 0, no named group can be created and every payment lands in Other.
                if (paymentStatisticsGroupDatas.Count < numberOfStatistics ||
                    paymentStatisticsGroupDatas.ContainsKey(paymentMethodType.BlPaymentMethodType.PaymentTypeInternalId))
                {
                    if (!paymentStatisticsGroupDatas.ContainsKey(paymentMethodType.BlPaymentMethodType.PaymentTypeInternalId))
                    {
                        paymentStatisticsGroupDatas.Add(paymentMethodType.BlPaymentMethodType.PaymentTypeInternalId,
                            new OutgoingPaymentStatisticsGroupData(paymentMethodType));
                    }

                    paymentStatisticsGroupDatas[paymentMethodType.BlPaymentMethodType.PaymentTypeInternalId].Sum += await _historicalPayments[i].GetTotalValueAsync();

                } else
                {
                    // Other is created lazily, so it appears in the result only when at least one
                    // payment overflowed the cap.
                    if (other == null)
                    {
                        other = new OutgoingPaymentStatisticsGroupData(null);
                    }

                    other.Sum += await _historicalPayments[i].GetTotalValueAsync();
                }
            }

            // Named groups are sorted by Sum, largest first, and Other, if present, is appended
            // last regardless of its sum.
            List<OutgoingPaymentStatisticsGroupData> outGoingPaymentStatisticsGroupDatas = paymentStatisticsGroupDatas.Values.OrderByDescending(x => x.Sum).ToList();
            if (other != null)
            {
                outGoingPaymentStatisticsGroupDatas.Add(other);
            }

            return outGoingPaymentStatisticsGroupDatas;
        }

        public async Task<CollectionPresenter<DayStatisticsData<HistoricalPaymentBase>>>
            GetHistoricalPaymentsStatisticsAsync(string fulltextSearch = null)
        {
            IEnumerable<IGrouping<System.DateTime, HistoricalPaymentBase>> groups = null;

            // Without search text, the payments given at construction are grouped by the date part
            // of CreatedDate, in the order each day first appears in the list.
            if (string.IsNullOrEmpty(fulltextSearch))
            {
                groups = _historicalPayments.GroupBy(x => x.CreatedDate.Date);
            }
            else
            {
                // Search results are grouped by CreatedDate date in the same way. Because groups
                // is assigned inside the scheduled delegate, it is read only after this await
                // completes.
                await CustomTaskScheduler.Schedule(() =>
                {
                    var historicalOutgoingPayments = _statisticRepository.LoadHistoricalOutgoingPayments(_user,
                        fulltextSearch, _statisticsRestriction, _statisticsFilterSettings);
                    groups = historicalOutgoingPayments.GroupBy(x => x.CreatedDate.Date);
                });
            }

            List<DayStatisticsData<HistoricalPaymentBase>> dayStatisticsDataCollection =
                new List<DayStatisticsData<HistoricalPaymentBase>>();

            foreach (var paymentGroup in groups)
            {
                dayStatisticsDataCollection.Add(new DayStatisticsData<HistoricalPaymentBase>(paymentGroup.Key, paymentGroup.ToList()));
            }

            return new CollectionPresenter<DayStatisticsData<HistoricalPaymentBase>>(dayStatisticsDataCollection);
        }
    }
}
