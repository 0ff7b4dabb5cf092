/*
 * Builds the statistics screen's filter list, stores the user's chosen date restriction and filter
 * values, and loads each kind of historical data (orders, booking sheets, payments, expenses,
 * compensations, forms, monitorings, receivables, cost centers, tasks, recommendations) under
 * those choices. A caller first gets the filters, then passes the chosen restriction and filters
 * to SetStatisticsFilters, which resets the shared restriction, filter settings and active flag.
 * Every Get…Async loader then reads that shared state. Filter values are saved to and restored
 * from application settings as XML. The last used time set and custom dates are also kept in
 * settings, and two events tell listeners when the data or the offered time sets change.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.BookingSheets.Definition;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Customers;
using Ixritec.ApplicationLayer.Documents.Orders;
using Ixritec.ApplicationLayer.Statistics.Filters;
using Ixritec.ApplicationLayer.Statistics.StatisticsDataRestrictions;
using Ixritec.ApplicationLayer.Users;

namespace Ixritec.ApplicationLayer.Statistics
{
    /// <summary>
    /// Holds one restriction and one filter settings object at a time, so every loader reflects the
    /// most recent SetStatisticsFilters call rather than taking its own parameters.
    /// </summary>
    public class StatisticsPresenter
    {
        /// <summary>
        /// Filter values are stored under one of two keys, chosen by whether a customer is known.
        /// The general screen and the customer screen therefore keep separate saved filters.
        /// </summary>
        private const string GeneralStatisticFilterSetting = "GeneralStatisticFilterSetting";
        private const string KnownCustomerStatisticFilterSetting = "KnownCustomerStatisticFilterSetting";
        /// <summary>
        /// This suffix is combined with an optional activity prefix and the location name by
        /// GetSettingskey. The two custom date keys below are used on their own, without that
        /// combination.
        /// </summary>
        private const string StatisticsTimeSetFilterSetting = "StatisticsTimeSetFilterSetting";
        private const string StatisticsCustomDateFromSetting = "StatisticsCustomDateFromSetting";
        private const string StatisticsCustomDateTillSetting = "StatisticsCustomDateTillSetting";
        /// <summary>
        /// Prepended to the time-set key while a customer activity is open, so the time set chosen
        /// during an activity is stored apart from the one chosen outside it.
        /// </summary>
        private const string OnActivitySettingPrefix = "OnActivity";

        private readonly User _user;
        private readonly StatisticsRepository _statisticsRepository;
        private readonly StatisticsFilterValueSerializer _serializer;

        /// <summary>
        /// Rebuilt from scratch on every SetStatisticsFilters call. The loaders and the data
        /// presenters all receive this same instance.
        /// </summary>
        private StatisticsFilterSettings _statisticsFilterSettings;
        /// <summary>
        /// True when at least one filter reported itself active in the last SetStatisticsFilters
        /// call. It is passed to every data presenter.
        /// </summary>
        private bool _isAnyFilterActive;
        /// <summary>
        /// Only CurrentActivity or DateRange kinds reach the form and monitoring loaders, which
        /// cast to one of those two types. SetStatisticsFilters turns null and CurrentTrip into a
        /// DateRange.
        /// </summary>
        private StatisticsDataRestriction _statisticsDataRestriction;
        /// <summary>
        /// Holds the last values saved or restored, kept so they can be written out as XML or
        /// applied back onto a filter collection.
        /// </summary>
        private SerializedStatisticsFilterValue _filterValues;
        private IApplicationSettings _applicationSettings;
        IEnumerable<Customer> _availableCustomers;

        /// <summary>
        /// Built lazily by GetAvailableTimeSetFilterValues and replaced by UpdateAvailableTimeSets
        /// when the session's trip or activity changes.
        /// </summary>
        List<StatisticsTimeSet> _availableTimeSets;

        /// <summary>
        /// Raised after SetStatisticsFilters, telling listeners to request new data presenters.
        /// </summary>
        public event EventHandler DataStatisticsPresentersChanged;
        /// <summary>
        /// Raised when the set of offered time sets changes, or when new custom dates are stored.
        /// </summary>
        public event EventHandler AvailableTimeSetFilterValuesChanged;

        /// <summary>
        /// Starts with an unbounded date range, no active filters and empty filter settings, so
        /// loaders called before SetStatisticsFilters return unrestricted data. The settings object
        /// is created from the session context once and reused for all reads and writes.
        /// </summary>
        internal StatisticsPresenter(User user, IEnumerable<Customer> availableCustomers)
        {
            _applicationSettings = ApplicationSessionContext.Instance.ApplicationSettingsFactory.Create();

            _user = user;
            _statisticsFilterSettings = new StatisticsFilterSettings();
            _serializer = new StatisticsFilterValueSerializer();
            _statisticsRepository = new StatisticsRepository();
            _isAnyFilterActive = false;
            // A range with both bounds null adds no date condition in the loaders below.
            _statisticsDataRestriction = new DateRangeStatisticsDataRestriction(null, null);
            _filterValues = null;
            _availableCustomers = availableCustomers;
        }

        /// <summary>
        /// Builds every statistics filter on the custom scheduler and returns only those that have
        /// items to choose from. For example, a type filter whose codelist loads empty is dropped.
        /// </summary>
        public async Task<CollectionPresenter<StatisticsFilter>> GetAvailableStatisticsFiltersAsync()
        {
            List<StatisticsFilter> filters = new List<StatisticsFilter>();

            // The visibility option is awaited before the scheduled block so the synchronous
            // lambda can use its result.
            var distributionOtherUsersOrdersAndCompensationsOption = 
                await ApplicationSessionContext.Instance.CurrentUser.Configuration.GetDistributionOtherUsersOrdersAndCompensationsOptionAsync();

            await CustomTaskScheduler.Schedule(
                () =>
                {
                    filters.Add(CreateSalesTeamFilter());
                    filters.Add(CreateCustomerFilter());
                    filters.Add(CreateOrderypeFilter());

                    // When others' data is hidden, the "my only" order filter is not offered,
                    // because only the user's own data would be shown anyway. The same rule
                    // applies to compensations further down.
                    if (distributionOtherUsersOrdersAndCompensationsOption != 
                        BusinessLayer.Configurations.DistributionOtherUsersOrdersAndCompensationsOption.HideOthersData)
                    {
                        filters.Add(new OrderMyOnlyStatisticsFilter());
                    }
                    
                    filters.Add(new OrderStatusStatisticsFilter(
                        new[] {
                            OrderStatus.Created,
                            OrderStatus.WaitingForApproval,
                            OrderStatus.Approved,
                            OrderStatus.Rejected,
                            OrderStatus.Accepted,
                            OrderStatus.Delivered,
                            OrderStatus.Shipped }));

                    filters.Add(CreateOrderWholesalerFilter());

                    filters.Add(CreateCompensationTypeFilter());

                    if (distributionOtherUsersOrdersAndCompensationsOption != 
                        BusinessLayer.Configurations.DistributionOtherUsersOrdersAndCompensationsOption.HideOthersData)
                    {
                        filters.Add(new CompensationMyOnlyStatisticsFilter());
                    }

                    filters.Add(new CompensationStatusStatisticsFilter(
                        new[] {
                            Documents.Compensations.CompensationStatus.Created,
                            Documents.Compensations.CompensationStatus.WaitingForApproval,
                            Documents.Compensations.CompensationStatus.Approved,
                            Documents.Compensations.CompensationStatus.Rejected,
                            Documents.Compensations.CompensationStatus.Accepted,
                            Documents.Compensations.CompensationStatus.Delivered}));

                    filters.Add(new BookingSheetOrderTypeStatisticsFilter(
                        new[] {
                            BookingSheetType.Official,
                            BookingSheetType.Suggested }));

                    filters.Add(new BookingSheetOrderStatusStatisticsFilter(
                        new[] {
                            BookingSheets.Order.BookingSheetOrderStatus.Suggested,
                            BookingSheets.Order.BookingSheetOrderStatus.Final }));

                    filters.Add(CreateOutgoingPaymentTypeFilter());

                    filters.Add(new OutgoingPaymentStatusStatisticsFilter(
                        new[] {
                            ApprovalPaymentStatusForStatistics.Created,
                            ApprovalPaymentStatusForStatistics.WaitingForApproval,
                            ApprovalPaymentStatusForStatistics.Approved }));

                    filters.Add(CreateExpenseTypeFilter());
                    filters.Add(CreateExpenseBudgetFilter());

                    filters.Add(new TaskPriorityStatisticsFilter(
                        new[] {
                          Tasks.TaskPriority.Low,
                          Tasks.TaskPriority.Normal,
                          Tasks.TaskPriority.High}));

                    filters.Add(CreateTaskTypeFilter());

                    filters.Add(new TaskMandatoryStatisticsFilter());
                });

            // Filtering happens after all filters are built, so the order of the additions above
            // is the order of the returned collection, minus the empty ones.
            return new CollectionPresenter<StatisticsFilter>(
                filters.Where(x => x.HasAvailableItems).ToList());
        }

        /// <summary>
        /// Replaces the restriction and filter settings used by all loaders, then raises
        /// DataStatisticsPresentersChanged so listeners reload.
        /// </summary>
        public void SetStatisticsFilters(
            StatisticsDataRestriction restriction,
            IEnumerable<StatisticsFilter> statisticsFilter)
        {
            // A null restriction becomes an unbounded range. A current-trip restriction becomes a
            // fixed range from the trip start to the current time. The end is taken at this call,
            // so later loads do not extend past it until SetStatisticsFilters runs again.
            if (restriction == null)
            {
                restriction = new DateRangeStatisticsDataRestriction(null, null);
            }
            else if (restriction.Type == StatisticsDataRestrictionType.CurrentTrip)
            {
                restriction = new DateRangeStatisticsDataRestriction(
                    ((CurrentTripStatisticsDataRestriction)restriction).Trip.Start,
                    CurrentDateTime.Instance.Get());
            }

            // Any other restriction kind, including CurrentActivity, is kept as given.
            _statisticsDataRestriction = restriction;

            // A fresh settings object ensures values from earlier filters do not carry over when a
            // filter is now inactive or missing.
            _statisticsFilterSettings = new StatisticsFilterSettings();

            // A null filter sequence leaves the settings empty and the active flag false.
            bool isAnyFilterActive = false;
            if (statisticsFilter != null)
            {
                foreach (var filter in statisticsFilter)
                {
                    // Each filter writes its own selection into the shared settings and returns
                    // true when it restricts data. The loop does not stop early, so every filter
                    // gets to write.
                    if (filter.SetFilter(_statisticsFilterSettings))
                    {
                        isAnyFilterActive = true;
                    }
                }
            }

            _isAnyFilterActive = isAnyFilterActive;
            // Fires only after both the restriction and the settings are fully replaced, so
            // handlers see a consistent state.
            OnStatisticsDataPresentersChanged();
        }

        /// <summary>
        /// Like every data loader below, this runs the repository query on the custom scheduler
        /// with the current restriction and settings, then wraps the results in a presenter that
        /// receives the same state.
        /// </summary>
        public async Task<OrderDataStatisticsPresenter> GetOrderDataStatisticsPresenterAsync()
        {
            var historicalOrders = new List<FinalOrder>();

            await CustomTaskScheduler.Schedule(
                () =>
                {
                    // Each business-layer order is wrapped in a FinalOrder presenter. The null
                    // argument here is the full-text search, as in the named-argument calls
                    // further down.
                    foreach (var blHistOrder in _statisticsRepository.GetLoadedFinalOrderCollection(_user, null, _statisticsDataRestriction, _statisticsFilterSettings))
                    {
                        historicalOrders.Add(new FinalOrder(blHistOrder, null));
                    }
                });

            return new OrderDataStatisticsPresenter(_user, historicalOrders, _isAnyFilterActive, _statisticsDataRestriction, _statisticsFilterSettings);
        }

        public async Task<BookingSheetDataStatisticsPresenter> GetBookingSheetOrderDataPresenterAsync()
        {
            var bookingSheetOrders = new List<BookingSheets.Order.BookingSheetOrder>();

            // The lambda replaces the captured list with the repository result. The empty list
            // created first is what gets returned if the scheduled work does not assign it.
            await CustomTaskScheduler.Schedule(() => bookingSheetOrders = _statisticsRepository.LoadFinalBookingSheetOrders(_user, null, _statisticsDataRestriction, _statisticsFilterSettings));

            return new BookingSheetDataStatisticsPresenter(_user, bookingSheetOrders, _isAnyFilterActive, _statisticsDataRestriction, _statisticsFilterSettings);
        }

        public async Task<OutgoingPaymentDataStatisticsPresenter> GetOutgoingPaymentDataPresenterAsync()
        {
            var historicalOutgoingPayments = new List<Payments.HistoricalPaymentBase>();

            await CustomTaskScheduler.Schedule(() =>
            {
                historicalOutgoingPayments = _statisticsRepository.LoadHistoricalOutgoingPayments(_user, null, _statisticsDataRestriction, _statisticsFilterSettings);
            });

            return new OutgoingPaymentDataStatisticsPresenter(_user, historicalOutgoingPayments, _isAnyFilterActive, _statisticsDataRestriction, _statisticsFilterSettings);
        }

        public async Task<ExpenseDataStatisticsPresenter> GetExpenseDataPresenterAsync()
        {
            var expenses = new List<Expenses.Expense>();

            await CustomTaskScheduler.Schedule(() =>
            {
                expenses = _statisticsRepository.LoadExpenses(_user, _statisticsDataRestriction, _statisticsFilterSettings);
            });

            return new ExpenseDataStatisticsPresenter(_user, expenses, _isAnyFilterActive, _statisticsDataRestriction, _statisticsFilterSettings);
        }

        public async Task<CompensationDataStatisticsPresenter> GetCompensationDataStatisticsPresenterAsync()
        {
            var historicalCompensations = new List<Documents.Compensations.FinalCompensation>();

            await CustomTaskScheduler.Schedule(
                () =>
                {
                    historicalCompensations = _statisticsRepository.LoadFinalCompensations(_user, null, _statisticsDataRestriction, _statisticsFilterSettings);
                });

            return new CompensationDataStatisticsPresenter(_user, historicalCompensations, _isAnyFilterActive, _statisticsDataRestriction, _statisticsFilterSettings);
        }

        /// <summary>
        /// Forms and monitorings are loaded by the private builders further down instead of the
        /// repository. Their presenters receive only the results and the active flag.
        /// </summary>
        public async Task<FormDataStatisticsPresenter> GetFormDataStatisticsPresenterAsync()
        {
            var historicalFormAnswers = new List<Forms.ReadOnlyFormAnswer>();

            await CustomTaskScheduler.Schedule(
                () =>
                {
                    historicalFormAnswers = LoadHistoricalFormAnswerCollection();
                });

            return new FormDataStatisticsPresenter(historicalFormAnswers, _isAnyFilterActive);
        }

        public async Task<MonitoringDataStatisticsPresenter> GetOMonitoringDataStatisticsPresenterAsync()
        {
            var historicalMonitoringAnswes = new List<Monitorings.HistoricalMonitoringAnswer>();

            await CustomTaskScheduler.Schedule(
                () =>
                {
                    historicalMonitoringAnswes = LoadHistoricalMonitoringanswerCollecion();
                });

            return new MonitoringDataStatisticsPresenter(historicalMonitoringAnswes, _isAnyFilterActive);
        }

        /// <summary>
        /// The repository call names its arguments, showing that the null passed elsewhere is the
        /// full-text search.
        /// </summary>
        public async Task<ReceivablePaymentDataStatistics> GetReceivablePaymentDataStatisticsAsync()
        {
            var historicalReceivablePayments = new List<ReceivablePayments.HistoricalReceivablePayment>();

            await CustomTaskScheduler.Schedule(() =>
            {
                historicalReceivablePayments = _statisticsRepository.LoadHistoricalReceivablePaymentCollection(
                    _user,
                    fulltextSearch: null,
                    statisticsRestriction: _statisticsDataRestriction,
                    statisticsFilterSettings: _statisticsFilterSettings);
            });

            return new ReceivablePaymentDataStatistics(_user, historicalReceivablePayments, _isAnyFilterActive, _statisticsDataRestriction, _statisticsFilterSettings);
        }

        /// <summary>
        /// Cost center results are passed on with only the active flag, not the restriction or
        /// filter settings.
        /// </summary>
        public async Task<ActivityCostCenterDataStatistics> GetActivityCostCenterStatisticsDataAsync()
        {
            var activityCostCenters = new List<Activities.ActivityCostCenter>();

            await CustomTaskScheduler.Schedule(() =>
            {
                activityCostCenters = _statisticsRepository.LoadActivityCostCenterCollection(
                     _user,
                    fulltextSearch: null,
                    statisticsRestriction: _statisticsDataRestriction,
                    statisticsFilterSettings: _statisticsFilterSettings);
            });

            return new ActivityCostCenterDataStatistics(
                activityCostCenters,
                _isAnyFilterActive);
        }

        public async Task<TaskDataStatisticsPresenter> GetTaskStatisticsPresenterAsync()
        {
            var taskStatuses = new List<Tasks.ExecutionTask>();

            await CustomTaskScheduler.Schedule(() =>
            {
                taskStatuses = _statisticsRepository.LoadCustomerRelatedTaskCollection(
                    _user,
                    fulltextSearch: null,
                    statisticsRestriction: _statisticsDataRestriction,
                    statisticsFilterSettings: _statisticsFilterSettings);
            });

            return new TaskDataStatisticsPresenter(_user, taskStatuses, _isAnyFilterActive, _statisticsDataRestriction, _statisticsFilterSettings);
        }

        public async Task<RecommendationDataStatisticsPresenter> GetRecommendationDataStatisticsPresenterAsync()
        {
            var recommendationLogs = new List<Recommendations.RecommendationLog>();

            await CustomTaskScheduler.Schedule(() =>
            {
                recommendationLogs = _statisticsRepository.LoadRecommendationLogCollection(
                    _user,
                    fulltextSearch: null,
                    statisticsRestriction: _statisticsDataRestriction,
                    statisticsFilterSettings: _statisticsFilterSettings);
            });

            return new RecommendationDataStatisticsPresenter(_user, recommendationLogs, _isAnyFilterActive, _statisticsDataRestriction, _statisticsFilterSettings);
        }

        /// <summary>
        /// Sums one parameter over every monitoring answer matching the current restriction and
        /// filters. For example, three answers contributing 2, 0 and 5 give 7, and no answers give
        /// 0.
        /// </summary>
        public async Task<ConfigurationBuildInStatisticData> GetConfigurationBuildInStatisticDataAsync(Statistic statistic)
        {
            // The type is checked before the cast so a wrong statistic fails with a clear message
            // instead of an invalid cast.
            if (statistic.Type != StatisticType.ConfigurationBuildIn)
                throw new InvalidOperationException("This operation is allowed only for ConfigurationBuildIn statistic!");

            var buildInStatistic = (ConfigurationBuildInStatistic)statistic;

            decimal statisticValue = 0;

            await CustomTaskScheduler.Schedule(
                () =>
                {
                    // The loader runs inside the scheduled block, so it sees the restriction and
                    // settings current at that moment.
                    foreach (var monitoringAnswer in LoadHistoricalMonitoringanswerCollecion())
                    {
                        var statistics = monitoringAnswer.BlHistoricalMonitoringAnswer.MonitoringStatistics;
                        statisticValue += statistics.GetMonitoringAnswerSum(buildInStatistic.Parameter);
                    }
                });

            return new ConfigurationBuildInStatisticData(buildInStatistic, statisticValue);
        }

        /// <summary>
        /// Captures the current values of the given filters and writes them as XML under the
        /// known-customer key or the general key.
        /// </summary>
        public void SaveFilterValues(CollectionPresenter<StatisticsFilter> filters, bool isCustomerKnown)
        {
            _filterValues = new SerializedStatisticsFilterValue(filters);
            _applicationSettings.SetSettingAsString(GetStatisticsFiltersSettingsKey(isCustomerKnown), _serializer.SerializeFilterValueToXml(_filterValues));
        }

        /// <summary>
        /// Applies the XML stored under the matching key onto the given filters. When nothing is
        /// stored, the filters keep the state they were built with.
        /// </summary>
        public async Task RestoreFilterValuesAsync(CollectionPresenter<StatisticsFilter> filters, bool isCustomerKnown)
        {
            var serializedFilters = _applicationSettings.GetSettingAsString(GetStatisticsFiltersSettingsKey(isCustomerKnown));
            // The deserialized values are also kept in _filterValues, replacing what was there
            // before.
            if (!String.IsNullOrEmpty(serializedFilters))
            {
                _filterValues = _serializer.DeserializeFilterValueFromXml(serializedFilters);
                await _filterValues.SetFilterValueAsync(filters, _user);
            }
        }

        /// <summary>
        /// Returns the stored time set for this location and activity context, or null when nothing
        /// is stored or the text is not an integer.
        /// </summary>
        public StatisticsTimeSet? GetLastUsedStatisticsTimeSet(StatisticsTimeSetLocation location)
        {
            StatisticsTimeSet? result = null;
            string settingsKey = GetSettingskey(location, StatisticsTimeSetFilterSetting);

            var value = _applicationSettings.GetSettingAsString(settingsKey);
            int settingValue;
            // The stored value is the enum's integer, as written by SetLastUsedStatisticsTimeSet.
            // For example, stored "3" becomes (StatisticsTimeSet)3.
            if (!String.IsNullOrWhiteSpace(value) && int.TryParse(value, out settingValue))
            {
                result = (StatisticsTimeSet)settingValue;
            }

            return result;
        }

        /// <summary>
        /// Returns a date only for the Custom time set, read from the fixed custom-from key. Any
        /// other time set, missing text or unparsable text yields null.
        /// </summary>
        public DateTime? GetLastUsedStatisticsFromDate(
            StatisticsTimeSetLocation location,
            StatisticsTimeSet statisticsTimeSet)
        {
            DateTime? result = null;

            if (statisticsTimeSet == StatisticsTimeSet.Custom)
            {
                string statisticFilterSetting = StatisticsCustomDateFromSetting;
                DateTime dateTime;
                // Parsed with the invariant culture, the same culture SetLastUsedStatisticsTimeSet
                // uses to format the value, so the stored text round-trips regardless of the
                // device's culture.
                if (DateTime.TryParse(_applicationSettings.GetSettingAsString(statisticFilterSetting), CultureInfo.InvariantCulture.DateTimeFormat, DateTimeStyles.AllowWhiteSpaces, out dateTime))
                {
                    result = dateTime;
                }
            }

            return result;
        }

        /// <summary>
        /// Works the same way as GetLastUsedStatisticsFromDate, but reads the custom-till key.
        /// </summary>
        public DateTime? GetLastUsedStatisticsTillDate(
            StatisticsTimeSetLocation location,
            StatisticsTimeSet statisticsTimeSet)
        {
            DateTime? result = null;
            if (statisticsTimeSet == StatisticsTimeSet.Custom)
            {
                string statisticFilterSetting = StatisticsCustomDateTillSetting;
                DateTime dateTime;
                if (DateTime.TryParse(_applicationSettings.GetSettingAsString(statisticFilterSetting), CultureInfo.InvariantCulture.DateTimeFormat, DateTimeStyles.AllowWhiteSpaces, out dateTime))
                {
                    result = dateTime;
                }
            }

            return result;
        }

        /// <summary>
        /// Stores the chosen time set for this location and context. For Custom, it also stores the
        /// from and till dates, but only when their date parts differ from those already stored.
        /// </summary>
        public void SetLastUsedStatisticsTimeSet(
            StatisticsTimeSetLocation location, 
            StatisticsTimeSet timeSet,
            DateTime? fromDate,
            DateTime? tillDate)
        {
            // The time set must be one currently offered. For example, CurrentTrip is rejected
            // while no trip is open in the session.
            if (!GetAvailableTimeSetFilterValues().Contains(timeSet))
            {
                throw new InvalidOperationException("Timeset unavailable");
            }

            // Stored as its integer text so GetLastUsedStatisticsTimeSet can parse it back with
            // int.TryParse.
            var value = ((int)timeSet).ToString();
            string settingsKey = GetSettingskey(location, StatisticsTimeSetFilterSetting);

            _applicationSettings.SetSettingAsString(settingsKey,value);

            // A null or missing date compares as DateTime.MinValue's date. So passing null when
            // nothing is stored counts as unchanged, while passing null when a date is stored
            // counts as a change, and the null side is then not written.
            if (timeSet == StatisticsTimeSet.Custom
                && (fromDate.GetValueOrDefault().Date != GetLastUsedStatisticsFromDate(location,StatisticsTimeSet.Custom).GetValueOrDefault().Date
                || tillDate.GetValueOrDefault().Date != GetLastUsedStatisticsTillDate(location,StatisticsTimeSet.Custom).GetValueOrDefault().Date))
            {
                if (fromDate.HasValue)
                {
                    // Only the date part is kept. Formatting with the invariant culture's general
                    // pattern includes a midnight time, which the TryParse in the getters accepts.
                    string formattedDate = fromDate.Value.Date.ToString(CultureInfo.InvariantCulture.DateTimeFormat);
                    string statisticsTimeSetfilterSetting = StatisticsCustomDateFromSetting;
                    _applicationSettings.SetSettingAsString(statisticsTimeSetfilterSetting, formattedDate);
                }

                if (tillDate.HasValue)
                {
                    string formattedDate = tillDate.Value.Date.ToString(CultureInfo.InvariantCulture.DateTimeFormat);
                    string statisticsTimeFilterSettingsTillDate = StatisticsCustomDateTillSetting;
                    _applicationSettings.SetSettingAsString(statisticsTimeFilterSettingsTillDate, formattedDate);
                }

                // Listeners are told whenever new custom dates are written, not only when the
                // offered time sets change.
                OnAvailableTimeSetFilterValuesChanged();
            }
        }

        /// <summary>
        /// Returns the cached list. The first call builds it from the session's current trip and
        /// activity state.
        /// </summary>
        public List<StatisticsTimeSet> GetAvailableTimeSetFilterValues()
        {
            if (_availableTimeSets == null)
            {
                _availableTimeSets = GetCurrentAvailableStatisticsTimeSets();
            }
            return _availableTimeSets;
        }

        /// <summary>
        /// Builds a key from an optional "OnActivity" prefix, the location's enum name and the
        /// given suffix. With an activity open the result is "OnActivity" + location name + suffix;
        /// without one the prefix is empty.
        /// </summary>
        private string GetSettingskey(StatisticsTimeSetLocation location, string settingKey)
        {
            string onActivityPrefix = string.Empty;

            if (ApplicationSessionContext.Instance.CurrentCustomerActivity != null)
            {
                onActivityPrefix = OnActivitySettingPrefix;
            }

            return onActivityPrefix + location.ToString() + settingKey;
        }

        /// <summary>
        /// Lists the time sets offered right now. CurrentTrip and CurrentActivity appear only when
        /// the session has them, so the list holds seven to nine entries.
        /// </summary>
        private static List<StatisticsTimeSet> GetCurrentAvailableStatisticsTimeSets()
        {
            var result = new List<StatisticsTimeSet>();

            if (ApplicationSessionContext.Instance.CurrentTrip != null)
            {
                result.Add(StatisticsTimeSet.CurrentTrip);
            }

            if (ApplicationSessionContext.Instance.CurrentCustomerActivity != null)
            {
                result.Add(StatisticsTimeSet.CurrentActivity);
            }

            // These seven are always offered, after the session-dependent ones.
            result.Add(StatisticsTimeSet.Today);
            result.Add(StatisticsTimeSet.Yesterday);
            result.Add(StatisticsTimeSet.ThisWeek);
            result.Add(StatisticsTimeSet.LastWeek);
            result.Add(StatisticsTimeSet.ThisMonth);
            result.Add(StatisticsTimeSet.LastMonth);
            result.Add(StatisticsTimeSet.Custom);

            return result;
        }

        /// <summary>
        /// Builds a fresh filter collection and applies the saved values for the given context
        /// before returning it.
        /// </summary>
        public async Task<CollectionPresenter<StatisticsFilter>> GetSavedFiltersAsync(bool isCustomerKnown)
        {
            var filters = await GetAvailableStatisticsFiltersAsync();
            await RestoreFilterValuesAsync(filters, isCustomerKnown);

            return filters;
        }

        /// <summary>
        /// Copies nothing before the null check, so a handler removed on another thread between the
        /// check and the call is not guarded against.
        /// </summary>
        protected virtual void OnStatisticsDataPresentersChanged()
        {
            if (DataStatisticsPresentersChanged != null)
            {
                DataStatisticsPresentersChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// True selects the known-customer key; false selects the general key.
        /// </summary>
        string GetStatisticsFiltersSettingsKey(bool isCustomerKnown)
        {
            return isCustomerKnown ? KnownCustomerStatisticFilterSetting : GeneralStatisticFilterSetting;
        }

        /// <summary>
        /// Loads the user's form answers through a business-layer filter builder that mirrors the
        /// current restriction, sales teams and customer. It then wraps each answer with its form
        /// definition.
        /// </summary>
        List<Forms.ReadOnlyFormAnswer> LoadHistoricalFormAnswerCollection()
        {
            var formAnswerPresenters = new List<Forms.ReadOnlyFormAnswer>();

            var formAnswers = _user.BlUser.FormAnswers;
            var filterBuilder = new BusinessLayer.Forms.FormAnswerCollectionFilterBuilder();

            // System forms are always excluded from statistics.
            filterBuilder.FilterOnlyNonSystemForms();

            // An activity restriction limits answers to that activity. Anything else is read as a
            // date range, and that range adds a condition only when at least one bound is set.
            if (_statisticsDataRestriction.Type == StatisticsDataRestrictionType.CurrentActivity)
            {
                var currentActivityRestriction = (CurrentActivityStatisticsDataRestriction)_statisticsDataRestriction;
                filterBuilder.FilterFormAnswersFilledOnActivity(currentActivityRestriction.Activity.CustomerActivityBl);
            }
            else
            {
                var dataRangeRestrictionPeriod = (DateRangeStatisticsDataRestriction)_statisticsDataRestriction;

                if (dataRangeRestrictionPeriod.From != null || dataRangeRestrictionPeriod.Till != null)
                {
                    filterBuilder.FilterAnswersWhereCreatedDateIsBetween(dataRangeRestrictionPeriod.From, dataRangeRestrictionPeriod.Till);
                }
            }

            // An empty sales team list is treated the same as no sales team filter.
            if (_statisticsFilterSettings.SalesTeams != null && _statisticsFilterSettings.SalesTeams.Count > 0)
            {
                filterBuilder.FilterAnswersFilledForSalesTeams(_statisticsFilterSettings.SalesTeams);
            }

            if (_statisticsFilterSettings.Customer != null)
            {
                filterBuilder.FilterAnswersFilledForCustomers(new[] { _statisticsFilterSettings.Customer });
            }

            // Loading fills the user's form answer collection in place, and the loop then reads
            // that same collection.
            formAnswers.LoadItems(filterBuilder);

            foreach (var formAnswer in formAnswers)
            {
                var formDefinition = new Forms.FormDefinition(formAnswer.FormDefinition);
                formAnswerPresenters.Add(new Forms.ReadOnlyFormAnswer(formAnswer, formDefinition));
            }

            return formAnswerPresenters;
        }

        /// <summary>
        /// Works like the form answer loader, but for monitoring answers and their answered date,
        /// without a system-form rule. Each answer's definition is built together with the answer's
        /// customer.
        /// </summary>
        List<Monitorings.HistoricalMonitoringAnswer> LoadHistoricalMonitoringanswerCollecion()
        {
            var historicalMonitoringAnswerPresenters = new List<Monitorings.HistoricalMonitoringAnswer>();

            var historicalMonitoringAnswers = _user.BlUser.MonitoringAnswers;
            var filterBuilder = new BusinessLayer.Monitorings.HistoricalMonitoringAnswerCollectionFilterBuilder();

            if (_statisticsDataRestriction.Type == StatisticsDataRestrictionType.CurrentActivity)
            {
                var currentActivityRestriction = (CurrentActivityStatisticsDataRestriction)_statisticsDataRestriction;
                filterBuilder.FilterMonitoringAnswersFilledOn(currentActivityRestriction.Activity.CustomerActivityBl);
            }
            else
            {
                var dataRangeRestrictionPeriod = (DateRangeStatisticsDataRestriction)_statisticsDataRestriction;

                if (dataRangeRestrictionPeriod.From != null || dataRangeRestrictionPeriod.Till != null)
                {
                    filterBuilder.FilterMonitoringAnswersWhereAnsweredDateIsBetween(dataRangeRestrictionPeriod.From, dataRangeRestrictionPeriod.Till);
                }
            }

            if (_statisticsFilterSettings.SalesTeams != null && _statisticsFilterSettings.SalesTeams.Count > 0)
            {
                filterBuilder.FilterMonitoringAnswersFilledForSalesTeams(_statisticsFilterSettings.SalesTeams);
            }

            if (_statisticsFilterSettings.Customer != null)
            {
                filterBuilder.FilterMonitoringAnswersFilledForCustomers(new[] { _statisticsFilterSettings.Customer });
            }

            historicalMonitoringAnswers.LoadItems(filterBuilder);

            foreach (var historicalMonitoringanswer in historicalMonitoringAnswers)
            {
                // The definition is built per answer, so answers to the same monitoring get
                // separate definition presenters.
                var monitoringDefinition = new Monitorings.MonitoringDefinition(historicalMonitoringanswer.MonitoringDefinition, historicalMonitoringanswer.Customer);
                historicalMonitoringAnswerPresenters.Add(new Monitorings.HistoricalMonitoringAnswer(historicalMonitoringanswer, monitoringDefinition));
            }
            return historicalMonitoringAnswerPresenters;
        }

        /// <summary>
        /// Offers only the sales teams the current user belongs to, as selected by the
        /// business-layer filter.
        /// </summary>
        SalesTeamStatisticsFilter CreateSalesTeamFilter()
        {
            var availableSalesTeams = new List<SalesTeams.SalesTeam>();

            var salesTeams = new BusinessLayer.SalesTeams.SalesTeamCollection();
            var filterBuilder = new BusinessLayer.SalesTeams.SalesTeamCollectionFilterBuilder();

            filterBuilder.FilterSalesTeamForUserOnly(_user.BlUser);
            salesTeams.LoadItems(filterBuilder);

            foreach (var salesTeam in salesTeams)
            {
                availableSalesTeams.Add(new SalesTeams.SalesTeam(salesTeam));
            }

            return new SalesTeamStatisticsFilter(availableSalesTeams);
        }

        /// <summary>
        /// Uses the customers supplied to the constructor rather than loading them here.
        /// </summary>
        CustomerStatisticsFilter CreateCustomerFilter()
        {
            return new CustomerStatisticsFilter(_availableCustomers);
        }

        /// <summary>
        /// Loads every customer marked as wholesaler and wraps each one for the wholesaler filter.
        /// </summary>
        OrderWholesalerStatisticsFilter CreateOrderWholesalerFilter()
        {
            var customers = new BusinessLayer.Customers.CustomerCollection();
            var filterBuilder = new BusinessLayer.Customers.CustomerCollectionFilterBuilder();

            filterBuilder.FilterCustomersWhereCustomerIsWholesaler();
            customers.LoadItems(filterBuilder);

            var availableCustomers = new List<Customer>();
            foreach (var customer in customers)
            {
                availableCustomers.Add(new Customer(customer));
            }

            return new OrderWholesalerStatisticsFilter(availableCustomers);
        }

        /// <summary>
        /// Loads the shared order type codelist and wraps each item. The compensation, expense and
        /// task type builders below follow the same pattern with their own codelists.
        /// </summary>
        OrderTypeStatisticsFilter CreateOrderypeFilter()
        {
            var orderTypes = BusinessLayer.Documents.Orders.Order.AllAvailableOrderTypes;
            orderTypes.LoadItems();

            var availableOrderTypes = new List<CodelistItem>();
            foreach (var orderType in orderTypes)
            {
                availableOrderTypes.Add(new CodelistItem(orderType));
            }

            return new OrderTypeStatisticsFilter(availableOrderTypes);
        }

        CompensationTypeStatisticsFilter CreateCompensationTypeFilter()
        {
            var compensatiosnTypes = BusinessLayer.Documents.Compensations.CompensationDraft.AllAvailableCompensationTypes;
            compensatiosnTypes.LoadItems();

            var availableCompensatiosTypes = new List<CodelistItem>();
            foreach (var orderType in compensatiosnTypes)
            {
                availableCompensatiosTypes.Add(new CodelistItem(orderType));
            }

            return new CompensationTypeStatisticsFilter(availableCompensatiosTypes);
        }

        /// <summary>
        /// Payment method types need a concrete historical wrapper each, so they are mapped through
        /// CreateHistoricalPaymentMethodTypeFor instead of being wrapped as plain codelist items.
        /// </summary>
        OutgoingPaymentTypeStatisticsFilter CreateOutgoingPaymentTypeFilter()
        {
            var paymentMethodTypes = BusinessLayer.Payments.EditablePayment.AllAvailablePaymentMethodTypes;
            paymentMethodTypes.LoadItems();

            var availablePaymentMethodTypes = new List<Payments.PaymentMethodType>();
            foreach (var paymentMethodType in paymentMethodTypes)
            {
                availablePaymentMethodTypes.Add(CreateHistoricalPaymentMethodTypeFor(paymentMethodType));
            }

            return new OutgoingPaymentTypeStatisticsFilter(availablePaymentMethodTypes);
        }

        /// <summary>
        /// Picks the wrapper from the type tag and casts the business object to the matching
        /// historical class.
        /// </summary>
        Payments.PaymentMethodType CreateHistoricalPaymentMethodTypeFor(BusinessLayer.Payments.PaymentMethodType paymentMethodType)
        {
            switch (paymentMethodType.Type)
            {
                case BusinessLayer.Payments.PaymentMethodTypes.NonCheck:
                    return new Payments.HistoricalNonCheckPaymentMethodType((BusinessLayer.Payments.HistoricalNonCheckPaymentMethodType)paymentMethodType);
                case BusinessLayer.Payments.PaymentMethodTypes.Check:
                    return new Payments.HistoricalCheckPaymentMethodType((BusinessLayer.Payments.HistoricalCheckPaymentMethodType)paymentMethodType);
            }

            // Any tag other than NonCheck or Check ends here. The exception leaves
            // GetAvailableStatisticsFiltersAsync through its scheduled block.
            throw new InvalidOperationException("Invalid payment method type" + paymentMethodType.Type);
        }

        ExpenseTypeStatisticsFilter CreateExpenseTypeFilter()
        {
            var expenseTypes = BusinessLayer.Expenses.Expense.AvailableTypes;
            expenseTypes.LoadItems();

            var availableExpenseTypes = new List<Codelists.CodelistItem>();
            foreach (var expensetype in expenseTypes)
            {
                availableExpenseTypes.Add(new Codelists.CodelistItem(expensetype));
            }

            return new ExpenseTypeStatisticsFilter(availableExpenseTypes);
        }

        TaskTypeStatisticsFilter CreateTaskTypeFilter()
        {
            var taskTypes = BusinessLayer.Tasks.Task.AvailableTypes;
            taskTypes.LoadItems();

            var availableTaskTypes = new List<CodelistItem>();
            foreach (var tasksType in taskTypes)
            {
                availableTaskTypes.Add(new CodelistItem(tasksType));
            }

            return new TaskTypeStatisticsFilter(availableTaskTypes);
        }

        /// <summary>
        /// Offers one entry per budget internal id from the user's budgets.
        /// </summary>
        ExpenseBudgetStatisticsFilter CreateExpenseBudgetFilter()
        {
            // distinct budgets by internal id
            var distinctBudgets = new Dictionary<int, Budgets.BudgetData>();
            var user = _user.BlUser;
            var budgets = user.Budgets;
            budgets.LoadItems();
            foreach(var budget in budgets)
            {
                // The first budget seen for an id wins. For example, two budgets with internal id
                // 5 give a single entry built from the first.
                if(!distinctBudgets.ContainsKey(budget.BudgetInternalId))
                    distinctBudgets.Add(budget.BudgetInternalId, Budgets.BudgetData.Create(budget));
            }

            return new ExpenseBudgetStatisticsFilter(distinctBudgets.Values.ToList());
        }

        /// <summary>
        /// Compares the cached time sets with the session's current ones and raises
        /// AvailableTimeSetFilterValuesChanged when they differ.
        /// </summary>
        internal void UpdateAvailableTimeSets()
        {
            bool wasCahnged = false;
            if (_availableTimeSets != null)
            {
                var currentAvailableTimeSets = GetCurrentAvailableStatisticsTimeSets();
                // Set difference in both directions ignores order. For example, a cached list with
                // CurrentTrip, compared against a current list without it after the trip ends,
                // gives a non-empty Except, so the cache is replaced.
                if(_availableTimeSets.Except(currentAvailableTimeSets).Any()
                || currentAvailableTimeSets.Except(_availableTimeSets).Any())
                {
                    _availableTimeSets = currentAvailableTimeSets;
                    wasCahnged = true;
                }
            }
            else
            {
                // With no cached list, the event still fires, and the list is built on the next
                // GetAvailableTimeSetFilterValues call.
                wasCahnged = true;
            }

            if (wasCahnged)
            {
                OnAvailableTimeSetFilterValuesChanged();
            }
        }

        /// <summary>
        /// Raises the time-set event when handlers are attached. It is used both for time-set
        /// changes and for newly stored custom dates.
        /// </summary>
        void OnAvailableTimeSetFilterValuesChanged()
        {
            if (AvailableTimeSetFilterValuesChanged != null)
            {
                AvailableTimeSetFilterValuesChanged(this, EventArgs.Empty);
            }
        }

    }
}
