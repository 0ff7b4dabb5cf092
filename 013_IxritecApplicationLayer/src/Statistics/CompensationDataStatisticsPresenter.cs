/*
 * Holds a list of final compensations and exposes its count and sums, plus two async reports built
 * from it. The sum properties recompute over the list on each read. The reason report walks every
 * compensated item of every compensation on the custom scheduler. It adds up value without VAT per
 * reason and sorts the totals descending. The public overload caps that list by folding the tail
 * into one extra entry. The day report groups compensations by creation date, taken either from
 * the held list or, when a fulltext search is given, from a fresh repository load.
 */
using System;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Documents.Compensations;
using Ixritec.ApplicationLayer.Statistics.Filters;
using Ixritec.ApplicationLayer.Statistics.StatisticsDataRestrictions;
using Ixritec.ApplicationLayer.Users;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.BusinessLayer.Documents.Compensations;
using FinalCompensation = Ixritec.ApplicationLayer.Documents.Compensations.FinalCompensation;

namespace Ixritec.ApplicationLayer.Statistics
{
    /// <summary>
    /// Statistic data about documents of type compensation
    /// </summary>
    public class CompensationDataStatisticsPresenter
    {
        readonly User _user;
        readonly List<FinalCompensation> _historicalCompensations;
        readonly bool _isAnyFilterActive;
        readonly StatisticsDataRestriction _statisticsRestriction;
        /// <summary>
        /// The user, restriction and filter settings are only passed on to the repository, and only
        /// when the day report gets a search text.
        /// </summary>
        readonly StatisticsFilterSettings _statisticsFilterSettings;
        readonly StatisticsRepository _statisticRepository;

        internal CompensationDataStatisticsPresenter(User user, List<FinalCompensation> historicalCompensations, bool isAnyFilterActive, StatisticsDataRestriction statisticsRestriction, StatisticsFilterSettings statisticsFilterSettings)
        {
            _user = user;
            _historicalCompensations = historicalCompensations;
            _isAnyFilterActive = isAnyFilterActive;
            _statisticsRestriction = statisticsRestriction;
            _statisticsFilterSettings = statisticsFilterSettings;
            _statisticRepository = new StatisticsRepository();
        }

        /// <summary>
        /// Indicate whether some filter is active
        /// </summary>
        public bool IsAnyFilterActive { get { return _isAnyFilterActive; } }

        /// <summary>
        /// Count of all compensations
        /// </summary>
        public int NumberOfComepsations { get { return _historicalCompensations.Count; } }

        /// <summary>
        /// Sum value of all CompensatingTotalValue from compensation
        /// </summary>
        public decimal SumCompensatingTotalValue { get { return _historicalCompensations.Sum(x => x.CompensatingTotalValue); } }

        /// <summary>
        /// Sum value of all CompensatingTotalValueWithoutVAT from compensation
        /// </summary>
        public decimal SumCompensatingTotalValueWithoutVAT { get { return _historicalCompensations.Sum(x => x.CompensatingTotalValueWithoutVAT); } }

        /// <summary>
        /// Sum value of all CompensatedTotalValue from compensation
        /// </summary>
        public decimal SumCompensatedTotalValue { get { return _historicalCompensations.Sum(x => x.CompensatedTotalValue); } }

        /// <summary>
        /// Sum value of all CompensatedTotalValueWithoutVAT from compensation
        /// </summary>
        public decimal SumCompensatedTotalValueWithoutVAT { get { return _historicalCompensations.Sum(x => x.CompensatedTotalValueWithoutVAT); } }

        /// <summary>
        /// Loads compensated total value by reason statistics with number of statistics limit
        /// </summary>
        /// <param name="numberOfStatistics">Max number of statistics</param>
        /// <returns></returns>
        public async Task<CollectionPresenter<CompensatedTotalValueByReasonStatistics>> GetCompensatedTotalValueByReasonStatisticsAsync(int numberOfStatistics)
        {
            // The full per-reason list arrives already sorted by value descending, so trimming
            // keeps the largest entries.
            var statistics = await GetCompensatedTotalValueByReasonStatisticsAsync();

            // A list within the limit is returned as is. A limit of zero or less with a non-empty
            // list falls to the else branch, where every entry goes into the single extra entry.
            if (statistics.Count <= numberOfStatistics)
            {
                return new CollectionPresenter<CompensatedTotalValueByReasonStatistics>(statistics);
            }
            else
            {
                // The extra entry is made with the parameterless constructor and only gets
                // CompensatedTotalValueWithoutVAT added up.
                var other = new CompensatedTotalValueByReasonStatistics();
                var statisticsWithoutOther = new List<CompensatedTotalValueByReasonStatistics>();
                for (var i = 0; i < statistics.Count; i++)
                {
                    // Example: 7 statistics with a limit of 5 keeps indices 0 to 3 and sums
                    // indices 4 to 6 into the extra entry, giving exactly 5 entries.
                    if (i < numberOfStatistics - 1) statisticsWithoutOther.Add(statistics[i]);
                    else other.CompensatedTotalValueWithoutVAT += statistics[i].CompensatedTotalValueWithoutVAT;
                }
                statisticsWithoutOther.Add(other);
                return new CollectionPresenter<CompensatedTotalValueByReasonStatistics>(statisticsWithoutOther);
            }
        }

        /// <summary>
        /// Compensated total value by reason statistics
        /// </summary>
        /// <returns></returns>
        private async Task<List<CompensatedTotalValueByReasonStatistics>> GetCompensatedTotalValueByReasonStatisticsAsync()
        {
            // Keyed by the reason's CodelistItemInternalId, so items with the same reason from
            // different compensations merge into one entry.
            var compensatedTotalValueByReasonStatistics = new Dictionary<int, CompensatedTotalValueByReasonStatistics>();
            // Created lazily, so the no-reason entry appears only if some counted item has a null
            // reason.
            CompensatedTotalValueByReasonStatistics noReason = null;

            // The loop runs on the scheduler and writes into the dictionary and noReason, which
            // are read only after the await completes.
            await CustomTaskScheduler.Schedule(() =>
            {
                foreach (var compensation in _historicalCompensations)
                {
                    var compensatedItems = compensation.BlFinalCompensation.CompensatedItems;
                    compensatedItems.LoadItems();
                    foreach (var item in compensatedItems)
                    {
                        // Items with zero or negative quantity are skipped entirely, whatever
                        // their value.
                        if (item.Quantity > 0)
                        {
                            if (item.Reason == null)
                            {
                                noReason = noReason ?? new CompensatedTotalValueByReasonStatistics(null);
                                noReason.CompensatedTotalValueWithoutVAT += item.ValueWithoutVAT;
                            }
                            else
                            {
                                if (!compensatedTotalValueByReasonStatistics.ContainsKey(item.Reason.CodelistItemInternalId))
                                {
                                    // The first item seen with a given reason creates its entry,
                                    // wrapping a CodelistItem built from that reason.
                                    compensatedTotalValueByReasonStatistics.Add(item.Reason.CodelistItemInternalId, new CompensatedTotalValueByReasonStatistics(new CodelistItem(item.Reason)));
                                }
                                compensatedTotalValueByReasonStatistics[item.Reason.CodelistItemInternalId].CompensatedTotalValueWithoutVAT += item.ValueWithoutVAT;
                            }
                        }
                    }
                }
            });

            var list = compensatedTotalValueByReasonStatistics.Values.ToList();
            // The no-reason entry is appended before sorting, so its position is set by its value
            // rather than being always last.
            if (noReason != null) list.Add(noReason);
            return list.OrderByDescending(x => x.CompensatedTotalValueWithoutVAT).ToList();
        }

        /// <summary>
        /// Provide hierarchical statistics grouped by day
        /// </summary>
        /// <returns></returns>
        public async Task<CollectionPresenter<DayStatisticsData<FinalCompensation>>> GetCompensationDaysStatisticsAsync(string fulltextSearch = null)
        {
            IEnumerable<IGrouping<DateTime, FinalCompensation>> groups = null;

            // A null or empty search uses the held list. Any other text reloads compensations from
            // the repository with the user, restriction and filter settings.
            if (String.IsNullOrEmpty(fulltextSearch))
            {
                // Grouping by CreatedDate.Date drops the time, so compensations at 09:00 and 17:00
                // on the same day fall in one group.
                groups = _historicalCompensations.GroupBy(x => x.CreatedDate.Date);
            }
            else
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    var historicalFinalCompensations = _statisticRepository.LoadFinalCompensations(_user, fulltextSearch, _statisticsRestriction, _statisticsFilterSettings);
                    groups = historicalFinalCompensations.GroupBy(x => x.CreatedDate.Date);
                });
            }

            var statistic = new List<DayStatisticsData<FinalCompensation>>();
            // Days keep GroupBy's first-appearance order, not date order.
            foreach (var g in groups)
            {
                statistic.Add(new DayStatisticsData<FinalCompensation>(g.Key, g.ToList()));
            }

            return new CollectionPresenter<DayStatisticsData<FinalCompensation>>(statistic);
        }
    }
}
