/*
 * Loads the current user's activities for a calendar day, or for a multiday trip span, through a
 * filtered business-layer ActivityCollection and wraps them in an ActivitiesListPresenter that the
 * dashboard displays and edits. GetCalendarItemsAsync must run first: it builds that list
 * presenter and re-raises its five events from this object, and the day-level operations throw
 * InvalidOperationException until it has run. Every query goes through
 * GetLoadedActivityCollectionAsync, which also resets the shared _actualDate that the day-level
 * operations pass on. The summary methods (trip status, durations, counts) each run their own
 * query with their own status set and do not need the list presenter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Users;
using Ixritec.ApplicationLayer.WorkingDay;
using Ixritec.BusinessLayer.Activities;

namespace Ixritec.ApplicationLayer.Activities
{
    public class DashboardActivitiesPresenter : IDisposable
    {
        private readonly ActivityRepository _activityRepository;
        private readonly CalendarPresenter _calendarPresenter;
        private readonly ActivitiesOptimisationSettings _activitiesOptimisationSettings;
        /// <summary>
        /// Passed unchanged to each ActivitiesListPresenter created in GetCalendarItemsAsync; this
        /// class never invokes it itself.
        /// </summary>
        private readonly Action<Ixritec.BusinessLayer.Activities.CustomerActivity>
            _deleteActivityFromPlannedActivityToFuture;
        private readonly Action<Ixritec.BusinessLayer.Activities.CustomerActivity> _addActivityToPlannedActivityToFuture;
        /// <summary>
        /// Kept as a Task and handed, unawaited, to each OptimizeDailyActivitiesPresenter built in
        /// GetOptimizeDailyActivitiesPresenterAsync.
        /// </summary>
        private readonly Task<TimeSpan> _funcDayStartTime;
        private readonly ActivityFactory _activityFactory;

        /// <summary>
        /// Null until GetCalendarItemsAsync runs and replaced on each later call; the null check in
        /// the other public methods is the "not loaded" guard.
        /// </summary>
        private ActivitiesListPresenter _activitiesListPresenter;
        /// <summary>
        /// Reassigned by every GetLoadedActivityCollectionAsync call, so a summary query run
        /// between loads also changes the date the day-level operations use; it is
        /// default(DateTime) before the first query.
        /// </summary>
        private DateTime _actualDate;

        internal DashboardActivitiesPresenter(
            ActivityRepository activityRepository,
            CalendarPresenter calendarPresenter,
            ActivitiesOptimisationSettings activitiesOptimisationSettings,
            Action<Ixritec.BusinessLayer.Activities.CustomerActivity> deleteActivityFromPlannedActivityToFuture,
            Action<Ixritec.BusinessLayer.Activities.CustomerActivity> addActivityToPlannedActivityToFuture,
            Task<TimeSpan> funcDayStartTime,
            DateTime? defaultDate = null)
        {
            _activityRepository = activityRepository;
            _calendarPresenter = calendarPresenter;
            _activitiesOptimisationSettings = activitiesOptimisationSettings;
            _deleteActivityFromPlannedActivityToFuture = deleteActivityFromPlannedActivityToFuture;
            _addActivityToPlannedActivityToFuture = addActivityToPlannedActivityToFuture;
            _funcDayStartTime = funcDayStartTime;
            _defaultDate = defaultDate;
            _activityFactory = new ActivityFactory();
        }

        public event EventHandler<LocationPoint> LocationPointInserted;
        public event EventHandler<LocationPoint> LocationPointRemoved;
        public event EventHandler<TravelTime> TravelTimeInserted;
        public event EventHandler<TravelTime> TravelTimeRemoved;
        public event EventHandler ActivitiesChanged;

        /// <summary>
        /// When set, it replaces the stored calendar date whenever no trip is active, both here and
        /// in the multiday branch of GetLoadedActivityCollectionAsync.
        /// </summary>
        private DateTime? _defaultDate;

        public DateTime CalendarDate
        {
            get
            {
                // Precedence: the active trip's date wins, then _defaultDate, then the date
                // CalendarDateStorage gives for the current user and the current time.
                return ApplicationSessionContext.Instance.CurrentTrip != null ?
                    ApplicationSessionContext.Instance.CurrentTrip.CalendarDate :
                    (_defaultDate ?? CalendarDateStorage.Instance.GetCalendarDate(ApplicationSessionContext.Instance.CurrentUser, CurrentDateTime.Instance.Get()));
            }
        }

        public async Task<CollectionPresenter<ICalendarItem>> GetCalendarItemsAsync(bool onlyActivitesForReorder)
        {
            // Detaches from the previous list presenter before it is replaced, so the old instance
            // stops forwarding its events through this object.
            if (_activitiesListPresenter != null)
            {
                _activitiesListPresenter.LocationPointInserted -= OnLocationPointInserted;
                _activitiesListPresenter.LocationPointRemoved -= OnLocationPointRemoved;
                _activitiesListPresenter.TravelTimeInserted -= OnTravelTimeInserted;
                _activitiesListPresenter.TravelTimeRemoved -= OnTravelTimeRemoved;
                _activitiesListPresenter.ActivitiesChanged -= OnActivitiesChanged;
            }

            List<ActivityStatus> statuses;
            // Reordering leaves out Opened activities, so only Scheduled and Confirmed ones reach
            // the list presenter and become reorderable.
            if (onlyActivitesForReorder)
            {
                statuses = new List<ActivityStatus>(new[] { ActivityStatus.Scheduled, ActivityStatus.Confirmed });
            }
            else
            {
                statuses = new List<ActivityStatus>(new[] { ActivityStatus.Scheduled, ActivityStatus.Confirmed, ActivityStatus.Opened });
            }

            (Ixritec.BusinessLayer.Activities.ActivityCollection activityCollection, DateTime start, DateTime end) =
                await GetLoadedActivityCollectionAsync(statuses, false, onlyActivitesForReorder);

            // Read again here rather than passed in, so the trip state at load time decides the
            // trip flags below.
            var isTrip = ApplicationSessionContext.Instance.CurrentTrip != null;
            var activities = new List<Activity>();
            var totalDurations = new Dictionary<User, List<Activity>>();
            // The two empty collections are handed to the new presenter. The trip flag is passed
            // as is, and again combined with "not reordering"; _actualDate is passed only in that
            // same case, otherwise null.
            _activitiesListPresenter = new ActivitiesListPresenter(
                activityCollection,
                totalDurations,
                activities,
                _activityRepository,
                _deleteActivityFromPlannedActivityToFuture,
                _addActivityToPlannedActivityToFuture,
                statuses.ToArray(),
                start,
                end,
                _calendarPresenter,
                _activitiesOptimisationSettings,
                isTrip,
                isTrip && !onlyActivitesForReorder,
                (isTrip && !onlyActivitesForReorder && !onlyActivitesForReorder)? _actualDate :(DateTime?)null,
                new Ixritec.ApplicationLayer.OperationLogs.OperationLog());
            // Subscribed only after construction, so the five forwarders below relay events from
            // the newest presenter only.
            _activitiesListPresenter.LocationPointInserted += OnLocationPointInserted;
            _activitiesListPresenter.LocationPointRemoved += OnLocationPointRemoved;
            _activitiesListPresenter.TravelTimeInserted += OnTravelTimeInserted;
            _activitiesListPresenter.TravelTimeRemoved += OnTravelTimeRemoved;
            _activitiesListPresenter.ActivitiesChanged += OnActivitiesChanged;

            return await _activitiesListPresenter.GetAllCalendarItemsAsync();
        }

        public async Task<TripActivitiesStatus> GetTripActivitiesStatusAsync()
        {
            // Cancelled and Closed are loaded too, so a trip whose activities are all finished
            // yields AllDone instead of NothingPlanned.
            List<ActivityStatus> statuses = new List<ActivityStatus>(new[] { ActivityStatus.Scheduled, ActivityStatus.Confirmed, ActivityStatus.Opened, ActivityStatus.InProgress, ActivityStatus.Cancelled, ActivityStatus.Closed });
            var result = TripActivitiesStatus.None;
            // Without an active trip nothing is queried and None is returned.
            if (ApplicationSessionContext.Instance.CurrentTrip != null)
            {
                // onlyForTrip is false, so activities with no trip are counted together with the
                // current trip's.
                var loadedActivityCollectionData = await GetLoadedActivityCollectionAsync(statuses, false, false);

                var hiddenActivities = await HiddenTripItemStorage.Instance.GetHiddenActivitiesAsync();
                // The result is assigned inside the scheduled lambda and read only after the
                // await, so it holds the computed status on return.
                await CustomTaskScheduler.Schedule(() =>
                {
                    var activities = loadedActivityCollectionData.Item1;
                    if (activities.Any())
                    {
                        // Hidden activities are removed by internal id before the check, with a
                        // null id matched as 0. The emptiness test above uses the unfiltered
                        // collection, so if every loaded activity is hidden the result is AllDone,
                        // not NothingPlanned. Example: one Closed activity plus one hidden Opened
                        // activity gives AllDone.
                        if (activities
                            .Where(x => !hiddenActivities.Contains(x.ActivityInternalId ?? default(int)))
                            .ToList()
                            .Any(x => x.Status == Ixritec.BusinessLayer.Activities.ActivityStatus.Scheduled ||
                            x.Status == Ixritec.BusinessLayer.Activities.ActivityStatus.Confirmed ||
                            x.Status == Ixritec.BusinessLayer.Activities.ActivityStatus.Opened ||
                            x.Status == Ixritec.BusinessLayer.Activities.ActivityStatus.InProgress))
                        {
                            result = TripActivitiesStatus.InProgress;
                        }
                        else
                        {
                            result = TripActivitiesStatus.AllDone;
                        }

                    }
                    else
                    {
                        result = TripActivitiesStatus.NothingPlanned;
                    }
                });
            }

            return result;
        }

        public bool CanChangeStartDay()
        {
            if (_activitiesListPresenter == null) throw new InvalidOperationException("CalendarItems not loaded.");
            // Uses the date set by the last query, which may come from a later summary call rather
            // than from GetCalendarItemsAsync.
            return _activitiesListPresenter.CanChangeStartDay(_actualDate);
        }

        public System.TimeSpan GetStartDay()
        {
            if (_activitiesListPresenter == null) throw new InvalidOperationException("CalendarItems not loaded.");
                // Read straight from CalendarDateStorage; the list presenter is only checked,
                // never used.
                return CalendarDateStorage.Instance.GetStartDay(ApplicationSessionContext.Instance.CurrentUser, _actualDate);
        }

        public async Task SetStartDayAsync(System.TimeSpan time)
        {
            if (_activitiesListPresenter == null) throw new InvalidOperationException("CalendarItems not loaded.");
            await _activitiesListPresenter.SetStartDayAsync(_actualDate, time);
        }

        public async Task<ActivityPlanningResult> AddCustomersAsync(IEnumerable<CustomerActivityDataForActivitiesDailyPlan> customersActivityDataForActivitiesDailyPlan)
        {
            if (_activitiesListPresenter == null) throw new InvalidOperationException("CalendarItems not loaded.");
            return await _activitiesListPresenter.AddCustomersToActivitiesDailyPlanAsync(customersActivityDataForActivitiesDailyPlan, _actualDate, ApplicationSessionContext.Instance.CurrentUser);
        }

        public async Task<CollectionPresenter<Activity>> ReorderActivitesAsync(CustomerActivity sourceActivity, CustomerActivity destinationActivity)
        {
            if (_activitiesListPresenter == null) throw new InvalidOperationException("CalendarItems not loaded.");
            // Unwraps the Value of the list presenter's result and returns only the reordered
            // activity collection.
            return (await _activitiesListPresenter.ReorderActivitesAsync(sourceActivity, destinationActivity)).Value;
        }

        public async Task SetStartingLocationTypePointAsync(LocationTypePoint locationTypePoint)
        {
            if (_activitiesListPresenter == null) throw new InvalidOperationException("CalendarItems not loaded.");
            await _activitiesListPresenter.SetStartingLocationTypePointAsync(_actualDate, locationTypePoint);
        }

        public async Task<LocationTypePoint> GetStartingLocationTypePointAsync()
        {
            if (_activitiesListPresenter == null) throw new InvalidOperationException("CalendarItems not loaded.");
            return await _activitiesListPresenter.GetStartingLocationTypePointAsync(_actualDate);
        }

        public async Task SetEndingLocationTypePointAsync(LocationTypePoint locationTypePoint)
        {
            if (_activitiesListPresenter == null) throw new InvalidOperationException("CalendarItems not loaded.");
            await _activitiesListPresenter.SetEndingLocationTypePointAsync(_actualDate, locationTypePoint);
        }

        public async Task<LocationTypePoint> GetEndingLocationTypePointAsync()
        {
            if (_activitiesListPresenter == null) throw new InvalidOperationException("CalendarItems not loaded.");
            return await _activitiesListPresenter.GetEndingLocationTypePointAsync(_actualDate);
        }

        public async Task HidingActivityAsync(Activity activity)
        {
            if (_activitiesListPresenter == null) throw new InvalidOperationException("CalendarItems not loaded.");

            // The hidden state is stored first, so the cache refresh that follows sees the
            // activity as hidden.
            await HiddenTripItemStorage.Instance.HidingActivityAsync(activity);

            await this._activitiesListPresenter.RefreshCacheCalendarItems(activity, true, null);
        }
        public async Task HidingEndPointAsync()
        {
            if (_activitiesListPresenter == null) throw new InvalidOperationException("CalendarItems not loaded.");

            // Hides the end point for _actualDate, then rebuilds that day's cached items for the
            // current user.
            await HiddenTripItemStorage.Instance.HidingEndPointAsync(_actualDate);

            await this._activitiesListPresenter.RefreshCacheCalendarItemsForDay(ApplicationSessionContext.Instance.CurrentUser, _actualDate, null, true);
        }

        public async Task<OptimizeDailyActivitiesPresenter> GetOptimizeDailyActivitiesPresenterAsync()
        {
            if (_activitiesListPresenter == null) throw new InvalidOperationException("CalendarItems not loaded.");
            // Both optimisation settings are awaited before the presenter is built, so it receives
            // plain values, not tasks.
            return new OptimizeDailyActivitiesPresenter(_actualDate, 
                _calendarPresenter,
                _funcDayStartTime, 
                await _activitiesOptimisationSettings.GetIsOptimisationAvailableAsync(),
                await _activitiesOptimisationSettings.GetUseTravelTimesAsync());
        }

        public async Task<TimeSpan> GetTotalDurationAsync()
        {
            // Needs no prior load. The status set adds InProgress and Closed to the planned ones,
            // so finished work counts toward the day's total while Cancelled work does not.
            List<Activity> activities = new List<Activity>();
            List<ActivityStatus> statuses = new List<ActivityStatus>(new[] { ActivityStatus.Scheduled, ActivityStatus.Confirmed, ActivityStatus.Opened, ActivityStatus.InProgress, ActivityStatus.Closed });
            (Ixritec.BusinessLayer.Activities.ActivityCollection activityCollection, DateTime start, DateTime end) = await GetLoadedActivityCollectionAsync(statuses, false);
            await CustomTaskScheduler.Schedule(() =>
            {
                // Business activities are turned into application Activity objects on the
                // scheduler, like every other collection access in this class.
                activities.AddRange(activityCollection.Select(activity => _activityFactory.CreateActivity(activity, ApplicationSessionContext.Instance.CurrentUser, null, null)));
            });
            return await _calendarPresenter.GetTotalDurationDayOnlyDbActivitiesAsync(activities);
        }

        public async Task<TimeSpan> GetRemainingDurationAsync()
        {
            (Ixritec.BusinessLayer.Activities.ActivityCollection activityCollection, DateTime start, DateTime end) = await GetLoadedActivityCollectionAsync(new List<ActivityStatus>(new[] { ActivityStatus.Scheduled, ActivityStatus.Confirmed, ActivityStatus.Opened }), false);
            DateTime? endDay = null;

            // With travel times, the calendar presenter works out the end of the day; without
            // them, the End of the collection's last item is used.
            if (await _activitiesOptimisationSettings.GetUseTravelTimesAsync())
            {
                List<Activity> activities = new List<Activity>();
                await CustomTaskScheduler.Schedule(() =>
                {
                    activities.AddRange(activityCollection.Select(activity => _activityFactory.CreateActivity(activity, ApplicationSessionContext.Instance.CurrentUser, null, null)));
                });

                endDay = await _calendarPresenter.GetEndDayOnlyDbActivitiesAsync(activities);
            }
            else
            {
                endDay = null;

                // For an empty collection endDay stays null and the method returns a zero
                // TimeSpan.
                if (activityCollection.Count > 0)
                {
                    await CustomTaskScheduler.Schedule(() =>
                    {
                        // Takes whichever item the collection holds last; no sorting happens here.
                        endDay = activityCollection.Last().End;
                    });
                }
            }
            // Only a future end gives a positive value. Example: end 17:00, now 15:30, result
            // 1h30; if the end is 15:00 the result is zero. The current time is read twice, once
            // for the check and once for the subtraction.
            return endDay != null && endDay.Value > CurrentDateTime.Instance.Get() ?
                endDay.Value.Subtract(CurrentDateTime.Instance.Get()) : new TimeSpan();
        }

        public async Task<int> GetPlannedActivitiesCountAsync()
        {
            (Ixritec.BusinessLayer.Activities.ActivityCollection activityCollection, DateTime start, DateTime end) = await GetLoadedActivityCollectionAsync(new List<ActivityStatus>(new[] { ActivityStatus.Scheduled, ActivityStatus.Confirmed, ActivityStatus.Opened }), false);
            // Counts Scheduled, Confirmed and Opened activities; in trip mode this includes
            // activities without a trip.
            return activityCollection.Count;
        }

        public async Task<int> GetCompletedActivitiesCountAsync()
        {
            (Ixritec.BusinessLayer.Activities.ActivityCollection activityCollection, DateTime start, DateTime end) = await GetLoadedActivityCollectionAsync(new List<ActivityStatus>(new[] { ActivityStatus.Closed }), true);
            // onlyForTrip is true here, so in trip mode only the current trip's Closed activities
            // are counted, while other counts also take activities without a trip.
            return activityCollection.Count;
        }

        public void Dispose()
        {
            // Handlers are detached but the field is kept, so the "loaded" guard still passes
            // after Dispose.
            if (_activitiesListPresenter != null)
            {
                _activitiesListPresenter.LocationPointInserted -= OnLocationPointInserted;
                _activitiesListPresenter.LocationPointRemoved -= OnLocationPointRemoved;
                _activitiesListPresenter.TravelTimeInserted -= OnTravelTimeInserted;
                _activitiesListPresenter.TravelTimeRemoved -= OnTravelTimeRemoved;
                _activitiesListPresenter.ActivitiesChanged -= OnActivitiesChanged;
            }
        }

        private void OnLocationPointInserted(object sender, LocationPoint locationPoint)
        {
            // Copying the delegate to a local before the null check means a handler removed at
            // that moment cannot cause a null call; the event is re-raised with this object as
            // sender.
            var handler = LocationPointInserted;
            handler?.Invoke(this, locationPoint);
        }

        private void OnLocationPointRemoved(object sender, LocationPoint locationPoint)
        {
            var handler = LocationPointRemoved;
            handler?.Invoke(this, locationPoint);
        }

        private void OnTravelTimeInserted(object sender, TravelTime travelTime)
        {
            var handler = TravelTimeInserted;
            handler?.Invoke(this, travelTime);
        }

        private void OnTravelTimeRemoved(object sender, TravelTime travelTime)
        {
            var handler = TravelTimeRemoved;
            handler?.Invoke(this, travelTime);
        }

        /// <summary>
        /// The calendar date carried by the inner event is dropped; subscribers get EventArgs.Empty
        /// and must read the date themselves.
        /// </summary>
        private void OnActivitiesChanged(object sender, DateTime calendarDate)
        {
            var handler = ActivitiesChanged;
            handler?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Builds and runs the filter shared by all queries here and returns the loaded collection
        /// with the start and end of the span it covered.
        /// </summary>
        private async Task<Tuple<Ixritec.BusinessLayer.Activities.ActivityCollection, DateTime, DateTime>> GetLoadedActivityCollectionAsync(List<ActivityStatus> statuses, bool onlyForTrip, bool onlyActualDate = false)
        {
            Ixritec.BusinessLayer.Activities.ActivityCollection activityCollection = null;
            var filter = new ActivityCollectionFilterBuilder();
            var startDate = CalendarDate;

            var tripMode = await ApplicationSessionContext.Instance.CurrentUser.Configuration.GetTripModeAsync();
            // In the two multiday trip modes _actualDate is _defaultDate or the stored date for
            // now, while startDate may be the trip's own date, so the span can run from the trip
            // date to today. In any other mode both dates are CalendarDate and the span is one
            // day.
            _actualDate = tripMode == TripMode.MultidayStartDayTimeNotConsidered ||
                         tripMode == TripMode.MultidayStartDayTimeConsidered ?
                (_defaultDate.HasValue ?
                _defaultDate.Value :
                CalendarDateStorage.Instance.GetCalendarDate(
                           ApplicationSessionContext.Instance.CurrentUser,
                           CurrentDateTime.Instance.Get())) : startDate;
            (DateTime start, DateTime end) = onlyActualDate ?
                CalendarDateStorage.Instance.GetDayTime(ApplicationSessionContext.Instance.CurrentUser, _actualDate, _actualDate) :
                CalendarDateStorage.Instance.GetDayTime(ApplicationSessionContext.Instance.CurrentUser, startDate, _actualDate);

            // The span comes from CalendarDateStorage.GetDayTime: startDate to _actualDate
            // normally, or _actualDate to _actualDate when onlyActualDate is set.
            filter.FilterActivitiesWitihinTimeSpan(start, end);
            // Trip filter: exactly the current trip when onlyForTrip is set, otherwise that trip
            // or no trip; without an active trip, only activities that have no trip.
            if (ApplicationSessionContext.Instance.CurrentTrip != null)
            {
                if (onlyForTrip)
                {
                    filter.FilterActivitiesWhereTripIs(ApplicationSessionContext.Instance.CurrentTrip.BlTrip);
                }
                else
                {
                    filter.FilterActivitiesWhereTripIsEmptyOrIs(ApplicationSessionContext.Instance.CurrentTrip.BlTrip);
                }
            }
            else
            {
                filter.FilterActivitiesWhereTripIsEmpty();
            }

            filter.FilterActivitiesWithStatuses(ToBlContractActivityStatusCollection(statuses));
            filter.FilterActivitiesForUser(ApplicationSessionContext.Instance.CurrentUser.BlUser);
            // The collection is created and loaded inside the scheduled action; the variable is
            // read only after the await, when loading is done.
            await CustomTaskScheduler.Schedule(() =>
            {
                activityCollection = new Ixritec.BusinessLayer.Activities.ActivityCollection(ApplicationSessionContext.Instance.CurrentUser.BlUser);
                activityCollection.LoadItems(filter);
            });

            // Callers take the tuple apart positionally into the collection, start and end.
            return new Tuple<Ixritec.BusinessLayer.Activities.ActivityCollection, DateTime, DateTime>(activityCollection, start, end);
        }

        private IEnumerable<Ixritec.BusinessLayer.Activities.ActivityStatus> ToBlContractActivityStatusCollection(IEnumerable<ActivityStatus> statuses)
        {
            var result = new List<Ixritec.BusinessLayer.Activities.ActivityStatus>();
            // A null argument gives an empty list rather than an exception.
            if (statuses != null)
            {
                foreach (var status in statuses)
                {
                    // Converts by numeric value between the two enum types, so the application and
                    // business-layer status values must keep the same numbers.
                    result.Add((Ixritec.BusinessLayer.Activities.ActivityStatus)status);
                }
            }

            return result;
        }
    }
}
