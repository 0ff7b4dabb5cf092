/*
 * Exposes totals and per-day groupings for a list of booking sheet orders loaded together with
 * their filter state. TotalValue and TotalRebate combine two kinds of orders. Official orders
 * contribute their confirmed amounts. The four suggested kinds contribute their confirmed amount,
 * or their suggested amount when nothing is confirmed. GetBookingSheetOrdersStatisticsAsync groups
 * the held orders by creation day. With search text, it instead reloads final orders from
 * StatisticsRepository on CustomTaskScheduler, using the stored user, restriction and filter
 * settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.BookingSheets.Order;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Statistics.Filters;
using Ixritec.ApplicationLayer.Statistics.StatisticsDataRestrictions;
using Ixritec.ApplicationLayer.Users;

namespace Ixritec.ApplicationLayer.Statistics
{
    public class BookingSheetDataStatisticsPresenter
    {
        private readonly User _user;
        private readonly List<BookingSheetOrder> _historicalBookingSheetOrder;
        private readonly bool _isAnyFilterActive;
        private readonly StatisticsDataRestriction _statisticsRestriction;
        private readonly StatisticsFilterSettings _statisticsFilterSettings;
        private readonly StatisticsRepository _statisticRepository;
        internal BookingSheetDataStatisticsPresenter(User user, List<BookingSheetOrder> historicalBookingSheetOrder, bool isAnyFilterActive, StatisticsDataRestriction statisticsRestriction, StatisticsFilterSettings statisticsFilterSettings)
        {
            this._user = user;
            this._historicalBookingSheetOrder = historicalBookingSheetOrder;
            this._isAnyFilterActive = isAnyFilterActive;
            this._statisticsRestriction = statisticsRestriction;
            this._statisticsFilterSettings = statisticsFilterSettings;
            this._statisticRepository = new StatisticsRepository();

        }
        public bool IsAnyFilterActive { get { return this._isAnyFilterActive; } }
        public decimal? TotalValue
        {
            get
            {
                // LINQ Sum over nullable decimals skips nulls and gives 0 for no values, so an
                // empty list totals 0. For example, an Official order confirmed at 100 plus a
                // Suggested order with no confirmed value but suggested 40 gives 140.
                var totalConfirmedValueZakaznik = _historicalBookingSheetOrder.Where(IsOfficialBookingSheetOrder).Sum(x => x.ConfirmedValue);

                // Each cast relies on Type matching the runtime class; an order whose Type
                // disagrees with its class throws InvalidCastException here.
                var totalConfirmedValuePuvodni = _historicalBookingSheetOrder.Where(x => x.Type.Equals(BookingSheetOrderType.Suggested)).Sum(x => ((SuggestedBookingSheetOrder)x).ConfirmedValue ?? ((SuggestedBookingSheetOrder)x).SuggestedValue);
                totalConfirmedValuePuvodni += _historicalBookingSheetOrder.Where(x => x.Type.Equals(BookingSheetOrderType.FinalSuggested)).Sum(x => ((FinalSuggestedBookingSheetOrder)x).ConfirmedValue ?? ((FinalSuggestedBookingSheetOrder)x).SuggestedValue);
                totalConfirmedValuePuvodni += _historicalBookingSheetOrder.Where(x => x.Type.Equals(BookingSheetOrderType.ConfirmedSuggested)).Sum(x => ((ConfirmedSuggestedBookingSheetOrder)x).ConfirmedValue ?? ((ConfirmedSuggestedBookingSheetOrder)x).SuggestedValue);
                totalConfirmedValuePuvodni += _historicalBookingSheetOrder.Where(x => x.Type.Equals(BookingSheetOrderType.FinalConfirmedSuggested)).Sum(x => ((FinalConfirmedSuggestedBookingSheetOrder)x).ConfirmedValue ?? ((FinalConfirmedSuggestedBookingSheetOrder)x).SuggestedValue);

                return totalConfirmedValueZakaznik + totalConfirmedValuePuvodni;
            }
        }

        public decimal? TotalRebate
        {
            get
            {
                // Mirrors TotalValue for rebates: confirmed rebate for official orders,
                // confirmed-or-suggested rebate for the suggested kinds.
                var totalConfirmedRebateZakaznik = _historicalBookingSheetOrder.Where(IsOfficialBookingSheetOrder).Sum(x => x.ConfirmedRebate);

                var totalConfirmedRebatePuvodni = _historicalBookingSheetOrder.Where(x => x.Type.Equals(BookingSheetOrderType.Suggested)).Sum(x => ((SuggestedBookingSheetOrder)x).ConfirmedRebate ?? ((SuggestedBookingSheetOrder)x).SuggestedRebate);
                totalConfirmedRebatePuvodni += _historicalBookingSheetOrder.Where(x => x.Type.Equals(BookingSheetOrderType.FinalSuggested)).Sum(x => ((FinalSuggestedBookingSheetOrder)x).ConfirmedRebate ?? ((FinalSuggestedBookingSheetOrder)x).SuggestedRebate);
                totalConfirmedRebatePuvodni += _historicalBookingSheetOrder.Where(x => x.Type.Equals(BookingSheetOrderType.ConfirmedSuggested)).Sum(x => ((ConfirmedSuggestedBookingSheetOrder)x).ConfirmedRebate ?? ((ConfirmedSuggestedBookingSheetOrder)x).SuggestedRebate);
                totalConfirmedRebatePuvodni += _historicalBookingSheetOrder.Where(x => x.Type.Equals(BookingSheetOrderType.FinalConfirmedSuggested)).Sum(x => ((FinalConfirmedSuggestedBookingSheetOrder)x).ConfirmedRebate ?? ((FinalConfirmedSuggestedBookingSheetOrder)x).SuggestedRebate);

                return totalConfirmedRebateZakaznik + totalConfirmedRebatePuvodni;
            }
        }
        /// <summary>
        /// Counts every held order, whatever its type.
        /// </summary>
        public decimal NumberOfBookingSheetOrders
        {
            get
            {
                return this._historicalBookingSheetOrder.Count;
            }
        }

        /// <summary>
        /// A null or empty search groups the orders already held; any other text ignores them and
        /// queries the repository afresh.
        /// </summary>
        public async Task<CollectionPresenter<DayStatisticsData<BookingSheetOrder>>> GetBookingSheetOrdersStatisticsAsync(string fulltextSearch = null)
        {
            IEnumerable<IGrouping<DateTime, BookingSheetOrder>> groups = null;

            if (String.IsNullOrEmpty(fulltextSearch))
            {
                // Every order must have a CreationDate, since Value on a null one throws.
                groups = this._historicalBookingSheetOrder.GroupBy(x => x.CreationDate.Value.Date);
            }
            else
            {
                // groups is assigned inside the scheduled delegate and only read after the await
                // completes.
                await CustomTaskScheduler.Schedule(() =>
                {
                    var historicalBookingSheetOrders = _statisticRepository.LoadFinalBookingSheetOrders(this._user, fulltextSearch, this._statisticsRestriction, this._statisticsFilterSettings);
                    groups = historicalBookingSheetOrders.GroupBy(x => x.CreationDate.Value.Date);
                });

            }
            // GroupBy keeps first-appearance order of dates, so the days follow the order of the
            // source list, one entry per distinct date.
            var days = new List<DayStatisticsData<BookingSheetOrder>>();

            foreach (var group in groups)
            {
                days.Add(new DayStatisticsData<BookingSheetOrder>(group.Key, group.ToList()));
            }

            return new CollectionPresenter<DayStatisticsData<BookingSheetOrder>>(days);
        }

        /// <summary>
        /// Treats both confirmed-suggested kinds and both official kinds as confirmed.
        /// </summary>
        static private bool IsConfirmedBookingSheetOrder(BookingSheetOrder bookingSheetOrder)
        {
            return bookingSheetOrder.Type == BookingSheetOrderType.ConfirmedSuggested ||
                bookingSheetOrder.Type == BookingSheetOrderType.FinalConfirmedSuggested ||
                bookingSheetOrder.Type == BookingSheetOrderType.FinalOfficial ||
                bookingSheetOrder.Type == BookingSheetOrderType.Official;
        }
        /// <summary>
        /// Official orders carry their amounts in the base ConfirmedValue and ConfirmedRebate,
        /// which the totals read directly.
        /// </summary>
        static private bool IsOfficialBookingSheetOrder(BookingSheetOrder bookingSheetOrder)
        {
            return bookingSheetOrder.Type == BookingSheetOrderType.FinalOfficial ||
                bookingSheetOrder.Type == BookingSheetOrderType.Official;
        }
    }

}
