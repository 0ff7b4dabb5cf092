/*
 * Holds shared state and lookups for shelf-audit KPIs, built on one customer activity and the
 * answers analysed for it. It counts answers that are ready to analyse and wraps the analysed
 * answers once into cached application-layer answer objects. It finds earlier closed visits for
 * the same customer within a configured number of days, and it loads the historical answers filled
 * on a given visit. It also prepares editable answers for editing, which derived classes do before
 * reading their products.
 */
namespace Ixritec.ApplicationLayer.ShelfAudits
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using BusinessLayer.Activities;
    using BusinessLayer.Monitorings;
    using Core;
    using Core.AyncSupport;
    using Core.Presenters;
    using Monitorings;
    using DigitalProcessStatus = Ixritec.BusinessLayer.Monitorings.DigitalProcessStatus;

    public abstract class ShelfAuditKeyPerformanceIndicator
    {
        private readonly CustomerActivity _customerActivity;
        private readonly IEnumerable<IMonitoringAnswer> _analysedMonitoringAnswer;

        /// <summary>
        /// Cache filled on the first call to GetMonitoringAnswerAnalysedAsync and never rebuilt;
        /// later calls wrap the same list in a new presenter.
        /// </summary>
        private List<MonitoringAnswer> _historicalMonitoringAnswes;

        internal ShelfAuditKeyPerformanceIndicator(CustomerActivity customerActivity, IEnumerable<IMonitoringAnswer> analysedMonitoringAnswer)
        {
            _customerActivity = customerActivity;
            _analysedMonitoringAnswer = analysedMonitoringAnswer;
        }

        public abstract KeyPerformanceIndicatorType Type { get; }

        public async Task<int> GetMonitoringCompletedAnalysedCountAsync()
        {
            var result = 0;
            await
                CustomTaskScheduler.Schedule(() =>
                {
                    // Counts all non-digital-merchandising answers, and digital ones only once
                    // their digital processing is Completed.
                    result = _analysedMonitoringAnswer.Count(x => !x.MonitoringDefinition.IsDigitalMerchandising || x.DigitalProcessStatus.Equals(DigitalProcessStatus.Completed));

                });

            return result;
        }

        /// <summary>
        /// Read-only answers become HistoricalMonitoringAnswer wrappers and the rest become
        /// EditableMonitoringAnswer wrappers; each gets a new MonitoringDefinition bound to the
        /// activity's customer.
        /// </summary>
        public async Task<CollectionPresenter<MonitoringAnswer>> GetMonitoringAnswerAnalysedAsync()
        {
            if (_historicalMonitoringAnswes == null)
            {
                _historicalMonitoringAnswes = new List<MonitoringAnswer>();
                await CustomTaskScheduler.Schedule(() =>
                {
                    foreach (var monitoringAnswer in _analysedMonitoringAnswer)
                    {
                        if (monitoringAnswer.IsReadOnly)
                        {

                            _historicalMonitoringAnswes.Add( new Monitorings.HistoricalMonitoringAnswer( (BusinessLayer.Monitorings.HistoricalMonitoringAnswer) monitoringAnswer
                                , new Monitorings.MonitoringDefinition(monitoringAnswer.MonitoringDefinition, _customerActivity.Customer)));
                        }
                        else
                        {
                            _historicalMonitoringAnswes.Add( new Monitorings.EditableMonitoringAnswer( (BusinessLayer.Monitorings.EditableMonitoringAnswer) monitoringAnswer
                                , new Monitorings.MonitoringDefinition(monitoringAnswer.MonitoringDefinition, _customerActivity.Customer)));
                        }
                    }
                });
            }
            return new CollectionPresenter<MonitoringAnswer>(_historicalMonitoringAnswes);
        }

        /// <summary>
        /// Looks for closed activities of the same customer that fall within the window from now
        /// minus the configured sync days up to this activity's start, or up to now if it has no
        /// start.
        /// </summary>
        protected async Task<IEnumerable<CustomerActivity>> GetHistoricalActivities(bool onlyFirst)
        {
            var customerActivities = new List<CustomerActivity>();
            var syncMonitoringDay = await ApplicationSessionContext.Instance.CurrentUser.Configuration.GetSyncMonitoringDaysAsync();
            await
                CustomTaskScheduler.Schedule(() =>
                {
                    var activityCollection = new ActivityCollection(ApplicationSessionContext.Instance.CurrentUser.BlUser);
                    // The day count is negated so AddDays moves back in time; for example, a value
                    // of 30 gives a window starting 30 days before now.
                    syncMonitoringDay *= -1;
                    var customer = _customerActivity.Customer;
                    var activityCollectionFilterBuilder = new ActivityCollectionFilterBuilder();
                    activityCollectionFilterBuilder.FilterActivitesForCustomer(customer);
                    activityCollectionFilterBuilder.FilterActivitiesWithStatuses(new List<ActivityStatus>
                    {
                        ActivityStatus.Closed
                    });
                    activityCollectionFilterBuilder.FilterActivitiesCrossingTimeSpan(CurrentDateTime.Instance.Get().AddDays(syncMonitoringDay), _customerActivity.Start != null ? _customerActivity.Start.Value : CurrentDateTime.Instance.Get());
                    activityCollection.LoadItems(activityCollectionFilterBuilder);

                    // Because && binds tighter than ||, an activity is kept if it has a different
                    // id and started earlier, or if it has the same start and a smaller id; if
                    // this activity's Start is null, the lifted < is false, so only activities
                    // with a null Start and a smaller id remain.
                    var activities = activityCollection
                        .Where(x => !x.ActivityInternalId.Equals(_customerActivity.ActivityInternalId) && x.Start < _customerActivity.Start || (x.Start == _customerActivity.Start && x.ActivityInternalId < _customerActivity.ActivityInternalId))
                        .OrderByDescending(x => x.Start).ThenByDescending(x => x.ActivityInternalId).Cast<CustomerActivity>().ToList();

                    if (onlyFirst)
                    {
                        var firstActivity = activities.FirstOrDefault();
                        if (firstActivity != null)
                        {
                            customerActivities.Add(firstActivity);
                        }
                    }
                    else
                    {
                        customerActivities.AddRange(activities);
                    }
                });
            return customerActivities;
        }

        /// <summary>
        /// Runs synchronously, so callers invoke it inside their scheduled lambdas; it queries the
        /// current customer's history, which matches because GetHistoricalActivities only returns
        /// activities for that customer.
        /// </summary>
        protected IEnumerable<BusinessLayer.Monitorings.HistoricalMonitoringAnswer> GetHistoricalMonitoringAnswers(CustomerActivity historicalActivity)
        {
            var historicalMonitoringAnswers = new List<BusinessLayer.Monitorings.HistoricalMonitoringAnswer>();
            var historicalMonitoringAnswerCollection = _customerActivity.Customer.GetHistoricalMonitorings();
            var historicalMonitoringAnswerCollectionFilterBuilder =
                new HistoricalMonitoringAnswerCollectionFilterBuilder();
            historicalMonitoringAnswerCollectionFilterBuilder.FilterMonitoringAnswersFilledOn(historicalActivity);
            historicalMonitoringAnswerCollection.LoadItems(historicalMonitoringAnswerCollectionFilterBuilder);
            historicalMonitoringAnswers.AddRange(historicalMonitoringAnswerCollection);
            return historicalMonitoringAnswers;
        }

        /// <summary>
        /// Only editable wrappers are prepared, one after another; read-only answers are skipped by
        /// OfType.
        /// </summary>
        protected async Task PrepareMonitoringsForEditAsync(IEnumerable<MonitoringAnswer> monitoringAnswers)
        {
            foreach (var monitoring in monitoringAnswers.OfType<Monitorings.EditableMonitoringAnswer>())
            {
                await monitoring.PrepareForEditAsync();
            }
        }
    }
}
