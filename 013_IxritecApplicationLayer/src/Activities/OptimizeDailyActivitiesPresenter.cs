/*
 * Holds one day's schedule for the current user while route optimization reorders it, then writes
 * the accepted order back. LoadOriginalItemsAsync runs once under a semaphore: it loads the day's
 * scheduled and confirmed activities, builds calendar items through CalendarPresenter, picks the
 * start and end points and copies the items into a working list with the location points removed.
 * The duration getters read that working list, the start and end setters edit it and raise events,
 * and OptimizeAsync replaces it with the route from TravelTimeStorage. AcceptAsync saves the
 * working list, removes original customer activities missing from it and stores the points and
 * start day. The set-point methods need the working list loaded first; most other methods load it
 * themselves.
 */
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Infrastructure;
using Ixritec.ApplicationLayer.WorkingDay;
using Ixritec.BusinessLayer.Activities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Ixritec.ApplicationLayer.Activities
{
    public class OptimizeDailyActivitiesPresenter
    {
        private readonly ActivityFactory _activityFactory;
        private readonly Task<TimeSpan> _funcDayStartTime;
        private readonly CalendarPresenter _calendarPresenter;
        private readonly TravelTimeStorage _travelTimeStorage;
        /// <summary>
        /// The count of one makes LoadOriginalItemsAsync bodies run one at a time, so concurrent
        /// callers wait rather than loading the day twice.
        /// </summary>
        private readonly SemaphoreSlim _lockLoadOriginalItems = new SemaphoreSlim(1);
        
        /// <summary>
        /// Cached result of GetOriginalActivitiesAsync. Once it is non-null it is returned as is,
        /// so the day's activities are queried from the business layer only once per presenter.
        /// </summary>
        private List<Activity> _originalActivitiesItems;
        /// <summary>
        /// Calendar items built from the loaded activities, with travel times and location points.
        /// A non-null value marks that loading has run, and AcceptAsync compares against it to find
        /// customer activities that no longer appear in the working list.
        /// </summary>
        private List<ICalendarItem> _originalCalendarItems;
        /// <summary>
        /// Working list that the getters, point setters and OptimizeAsync read and edit. Location
        /// points are kept out of it; the start and end are held in _startingPoint and _endingPoint
        /// instead.
        /// </summary>
        private List<ICalendarItem> _optimizeCalendarItems;
        private TimeSpan? _originalTraveling;
        /// <summary>
        /// Cached by GetTotalDurationAsync and reset to null after a successful optimization, so
        /// the next call recomputes from the new order.
        /// </summary>
        private TimeSpan? _totalDuration;
        private TimeSpan? _travelingAfterOptimization;
        /// <summary>
        /// Either a LocationPoint or a customer Activity; it stays null when the day has no
        /// activities.
        /// </summary>
        private ICalendarItem _startingPoint;
        private ICalendarItem _endingPoint;
        private ActivityCollection _activityCollection;
        /// <summary>
        /// Holds three things: the first customer activity that needs a travel time, the start
        /// location type in force when it was recorded (null if the start was an activity), and the
        /// last travel time seen before that activity. SetStartingPoint uses it to place a new
        /// start point.
        /// </summary>
        private Tuple<CustomerActivity, LocationTypePoint?, TravelTime> _firstOriginalTravelTime;
        /// <summary>
        /// Mirror of _firstOriginalTravelTime for the last such activity, recorded with the end
        /// location type and a travel time met while scanning from the list's end. SetEndingPoint
        /// uses it.
        /// </summary>
        private Tuple<CustomerActivity, LocationTypePoint?, TravelTime> _lastOriginalTravelTime;
        /// <summary>
        /// Start-of-day override set by SetStartDay. It is applied temporarily while routes are
        /// computed and is persisted only by AcceptAsync.
        /// </summary>
        private TimeSpan? _startDay;
        private bool _afterOptimization;
        private readonly bool _useTravelTimes;
        private readonly bool _isOptimisationAvailable;

        internal OptimizeDailyActivitiesPresenter(DateTime date, 
            CalendarPresenter calendarPresenter, 
            Task<TimeSpan> funcDayStartTime, 
            bool isOptimisationAvailable,
            bool useTravelTimes)
        {
            // The time of day is dropped, so every day lookup and Date.Add(GetStartDay()) starts
            // from midnight.
            Date = date.Date;
            _calendarPresenter = calendarPresenter;
            _travelTimeStorage = new TravelTimeStorage();
            _activityFactory = new ActivityFactory();
            _funcDayStartTime = funcDayStartTime;
            _afterOptimization = false;
            _isOptimisationAvailable = isOptimisationAvailable;
            _useTravelTimes = useTravelTimes;
        }

        /// <summary>
        /// Raised by ExecuteSetPoitActionAsync once for each activity whose removability differs
        /// after a start or end change.
        /// </summary>
        public event EventHandler<CanRemoveActivityChangedEventArgs> CanRemoveActivityChanged;
        /// <summary>
        /// Raised by the start and end setters when they add or remove a leading or trailing travel
        /// time in the working list.
        /// </summary>
        public event EventHandler<TravelTime> TravelTimeInserted;
        public event EventHandler<TravelTime> TravelTimeRemoved;
        public event EventHandler<ICalendarItem> EndingPointChanged;
        public DateTime Date { get; }

        public bool CanChangeStartDay()
        {
            return _calendarPresenter.CanChangeStartDay(ApplicationSessionContext.Instance.CurrentUser, Date.Date);
        }

        /// <summary>
        /// Returns true only when optimization was enabled at construction, the day is not before
        /// today's calendar date, and at least one original activity has a type marked IsLocation.
        /// The loop stops at the first such activity, and days before today always return false.
        /// </summary>
        public async Task<bool> IsOptimizationAvailableAsync()
        {
            var result = false;
            var today = CalendarDateStorage.Instance.GetCalendarDate(ApplicationSessionContext.Instance.CurrentUser, CurrentDateTime.Instance.Get());
            if (_isOptimisationAvailable)
            {
                if (Date.Date >= today.Date)
                {
                    var originalActivities = await GetOriginalActivitiesAsync();
                    foreach (var activity in originalActivities)
                    {
                        var type = await activity.GetTypeAsync();
                        if (type != null && type.IsLocation)
                        {
                            result = true;
                            break;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Sums ExpectedDuration over the original travel times and skips those without a value;
        /// for example, 20 and 15 minutes give 35 minutes. The total stays null when no travel time
        /// has a duration. _originalCalendarItems is only assigned during loading, so the sum does
        /// not follow later optimizations.
        /// </summary>
        public async Task<TimeSpan?> GetOriginalTravelingAsync()
        {
            await LoadOriginalItemsAsync();
            if (!_originalTraveling.HasValue)
            {
                foreach (var travelTime in _originalCalendarItems.Where(x => x.CalendarItemType.Equals(CalendarItemType.TravelTime)).Select(x => (TravelTime)x))
                {
                    if (travelTime.ExpectedDuration.HasValue)
                    {
                        _originalTraveling = (_originalTraveling ?? new TimeSpan()) + travelTime.ExpectedDuration.Value;
                    }
                }
            }
            return _originalTraveling;
        }

        public TimeSpan? TravelingAfterOptimization => _travelingAfterOptimization;

        /// <summary>
        /// Uses the same test that loading and optimization apply when they start the route from
        /// the current location and the current time.
        /// </summary>
        public bool IsOptimizingCurrentRunningTrip => IsTodayAndExistsCurrentTrip();

        /// <summary>
        /// Computed once from the working list. When CurrentTrip is non-null the current time is
        /// passed to CalendarPresenter, otherwise null. OptimizeAsync clears the cache, so the
        /// value follows the newest order.
        /// </summary>
        public async Task<TimeSpan> GetTotalDurationAsync()
        {
            await LoadOriginalItemsAsync();
            if (!_totalDuration.HasValue)
            {
                _totalDuration = _calendarPresenter.GetTotalDurationDay(_optimizeCalendarItems, ApplicationSessionContext.Instance.CurrentTrip == null ? null : (DateTime?)CurrentDateTime.Instance.Get());
            }
            return _totalDuration.Value;
        }

        /// <summary>
        /// Uses the end of the last item in the working list. If the list is empty, or the last
        /// item is neither an Activity nor a TravelTime, the result is zero. Example: the last item
        /// ends at 17:30 and it is 15:00, which gives 2:30. An end already in the past also gives
        /// zero, never a negative value.
        /// </summary>
        public async Task<TimeSpan> GetRemainingDurationAsync()
        {
            await LoadOriginalItemsAsync();
            DateTime? lastItemEnd = null;
            var lastItem = _optimizeCalendarItems.LastOrDefault();
            if (lastItem != null)
            {
                var act = lastItem as Activity;
                if (act != null)
                {
                    lastItemEnd = act.End;
                }
                else
                {
                    var travel = lastItem as TravelTime;
                    if (travel != null)
                    {
                        lastItemEnd = travel.End;
                    }
                }
            }
            return lastItemEnd.HasValue && lastItemEnd.Value > CurrentDateTime.Instance.Get() ? lastItemEnd.Value.Subtract(CurrentDateTime.Instance.Get()) : new TimeSpan();
        }

        /// <summary>
        /// Nonzero only while the day is covered by the current trip. It is then the time since the
        /// trip started; a trip started at 07:45 gives 2:15 at 10:00. A trip start in the future
        /// yields zero.
        /// </summary>
        public async Task<TimeSpan> GetElapsedDurationAsync()
        {
            await LoadOriginalItemsAsync();
            TimeSpan result;
            if (IsTodayAndExistsCurrentTrip())
            {
                var start = ApplicationSessionContext.Instance.CurrentTrip.Start;
                result = start < CurrentDateTime.Instance.Get()
                    ? CurrentDateTime.Instance.Get().Subtract(start)
                    : new TimeSpan();
            }
            else
            {
                result = new TimeSpan();
            }
            return result;
        }

        /// <summary>
        /// Measures how far the end of the last item runs past the configured work end.
        /// workingStart comes from the start-day override, or else from the day's start truncated
        /// to whole minutes.
        /// </summary>
        public async Task<TimeSpan> GetExceededWorkingHoursAsync()
        {
            var result = new TimeSpan();

            var dayTime = CalendarDateStorage.Instance.GetDayTime(ApplicationSessionContext.Instance.CurrentUser, Date, Date);
            var workingStart = _startDay == null ? GetTimeSpanFromDateTime(dayTime.Item1) : _startDay.Value;
            var workingEnd = await ApplicationSessionContext.Instance.CurrentUser.Configuration.GetWorkEndAsync();

            await LoadOriginalItemsAsync();
            DateTime? endDay = null;
            var lastItem = _optimizeCalendarItems.LastOrDefault();
            if (lastItem != null)
            {
                var act = lastItem as Activity;
                if (act != null)
                {
                    endDay = act.End;
                }
                else
                {
                    var travel = lastItem as TravelTime;
                    if (travel != null)
                    {
                        endDay = travel.End;
                    }
                }
            }

            if (endDay.HasValue)
            {
                var tripMode = await ApplicationSessionContext.Instance.CurrentUser.Configuration.GetTripModeAsync();
                // In overnight mode with the start after the work end (for example start 22:00,
                // end 06:00), the limit is the day's end from CalendarDateStorage. Otherwise the
                // limit is the start's date plus the work end: with an end of 17:00 and a last
                // item ending at 18:20, the result is 1:20. If the mode is not overnight and the
                // work end is not after the start, the result stays zero.
                if (tripMode == TripMode.OvernightStartDayTimeConsidered && workingStart > workingEnd)
                {
                    if (endDay.Value > dayTime.Item2)
                    {
                        result = endDay.Value - dayTime.Item2;
                    }
                }
                else if (workingEnd > workingStart)
                {
                    if (endDay.Value > dayTime.Item1.Date.Add(workingEnd))
                    {
                        result = endDay.Value - dayTime.Item1.Date.Add(workingEnd);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Keeps only the hours and minutes of the time of day, so 08:15:42 becomes 08:15; the date
        /// part is discarded.
        /// </summary>
        private TimeSpan GetTimeSpanFromDateTime(DateTime time)
        {
            var temp = time.TimeOfDay;
            return new TimeSpan(temp.Hours, temp.Minutes, 0);
        }

        /// <summary>
        /// Takes the same last-item end as GetExceededWorkingHoursAsync but compares it with the
        /// day's end from CalendarDateStorage, regardless of working hours or trip mode. The result
        /// is zero when no end is found or the end does not pass the day's end.
        /// </summary>
        public async Task<TimeSpan> GetExceededWorkingDayAsync()
        {
            var dayTime = CalendarDateStorage.Instance.GetDayTime(ApplicationSessionContext.Instance.CurrentUser, Date, Date);

            await LoadOriginalItemsAsync();
            DateTime? endDay = null;
            var lastItem = _optimizeCalendarItems.LastOrDefault();
            if (lastItem != null)
            {
                var act = lastItem as Activity;
                if (act != null)
                {
                    endDay = act.End;
                }
                else
                {
                    var travel = lastItem as TravelTime;
                    if (travel != null)
                    {
                        endDay = travel.End;
                    }
                }
            }

            return endDay.HasValue && endDay.Value > dayTime.Item2
                ? endDay.Value.Subtract(dayTime.Item2)
                : new TimeSpan();
        }

        public DateTime GetWorkingDayEnd()
        {
            return CalendarDateStorage.Instance.GetDayTime(ApplicationSessionContext.Instance.CurrentUser, Date, Date).Item2;
        }

        /// <summary>
        /// Returns the working list wrapped for display. The loaded flag is captured before
        /// loading, so the first call only loads. Later calls rebuild the list through
        /// CalendarPresenter when any travel time in it still has the NoLoaded status.
        /// </summary>
        public async Task<CollectionPresenter<ICalendarItem>> GetCalendarItemsAsync()
        {
            await TravelTimeStorage.ClearFailedTravelTimesCacheAsync();
            var loadedOptimizeCalendarItems = _optimizeCalendarItems != null;
            await LoadOriginalItemsAsync();
            if (loadedOptimizeCalendarItems)
            {
                var loadTravelTimes = _optimizeCalendarItems.FirstOrDefault(x => x.CalendarItemType.Equals(CalendarItemType.TravelTime) &&
                                                ((TravelTime)x).Status.Equals(TravelTimeStatus.NoLoaded)) != null;

                if (loadTravelTimes)
                {
                    bool temporarilyStartDayAdded = false;
                    // The start-day override is registered with CalendarDateStorage only for the
                    // rebuild and removed afterwards; OptimizeAsync wraps its route computation
                    // the same way.
                    if (_startDay != null)
                    {
                        CalendarDateStorage.Instance.ChangeTemporarilyStartTime(Date, _startDay.Value);
                        temporarilyStartDayAdded = true;
                    }

                    // Only customer activities are passed in, and the travel times come back
                    // recomputed. The start and end are given as location types, and an activity
                    // endpoint is sent as LocationTypePoint.Customer. Both _startingPoint and
                    // _endingPoint must be non-null here.
                    var customerActivities = _optimizeCalendarItems.Where(x => x.CalendarItemType.Equals(CalendarItemType.Activity) && ((Activity)x).RelatedEntity.Equals(RelatedEntity.Customer)).Select(x => (Activity)x).ToList();
                    _optimizeCalendarItems =
                        await _calendarPresenter.GetCalendarItemsAsync(ApplicationSessionContext.Instance.CurrentUser,
                                                                    customerActivities,
                                                                    new Tuple<LocationTypePoint, LocationTypePoint>(_startingPoint.CalendarItemType.Equals(CalendarItemType.LocationPoint) ? ((LocationPoint)_startingPoint).LocationTypePoint : LocationTypePoint.Customer,
                                                                    _endingPoint.CalendarItemType.Equals(CalendarItemType.LocationPoint) ? ((LocationPoint)_endingPoint).LocationTypePoint : LocationTypePoint.Customer),
                                                                    IsTodayAndExistsCurrentTrip());                    

                    // The rebuilt list can contain location points, as the loaded one does.
                    // Removing them restores the rule that the working list holds none.
                    RemoveAllLocationPoints();

                    if (temporarilyStartDayAdded)
                    {
                        CalendarDateStorage.Instance.RemoveTemporarilyStartTime();
                    }
                }
            }
            return new CollectionPresenter<ICalendarItem>(_optimizeCalendarItems);
        }

        public async Task<ICalendarItem> GetStartingPointAsync()
        {
            await LoadOriginalItemsAsync();
            return _startingPoint;
        }

        public async Task<ICalendarItem> GetEndingPointAsync()
        {
            await LoadOriginalItemsAsync();
            return _endingPoint;
        }

        /// <summary>
        /// Sets a customer activity as the start; a start at the current location cannot be
        /// replaced. When the old start was a LocationPoint and the list opens with a travel time,
        /// that travel time is removed and TravelTimeRemoved is raised. No new travel time is
        /// inserted.
        /// </summary>
        public async Task SetStartingPointAsync(CustomerActivity activity)
        {
            await ExecuteSetPoitActionAsync(() =>
            {
                if (_optimizeCalendarItems == null)
                {
                    throw new InvalidOperationException("CalendarItems not loaded.");
                }
                if (_startingPoint != null && _startingPoint is LocationPoint)
                {
                    if (((LocationPoint)_startingPoint).LocationTypePoint.Equals(LocationTypePoint.Current))
                    {
                        throw new InvalidOperationException("Start point is current. Local point is not allowed to change.");
                    }
                }

                var startingPoint = _startingPoint as LocationPoint;

                var firstTravelTime = _optimizeCalendarItems.ElementAtOrDefault(0) as TravelTime;

                if (startingPoint != null && firstTravelTime != null)
                {
                    _optimizeCalendarItems.Remove(firstTravelTime);
                    OnTravelTimeRemoved(firstTravelTime);
                }

                _startingPoint = activity;
            });
        }

        /// <summary>
        /// Works like SetStartingPointAsync but also requires travel times to be enabled.
        /// SetStartingPoint then builds a depot point and may insert a leading travel time.
        /// </summary>
        public async Task SetStartingPointToDepotAsync()
        {
            await ExecuteSetPoitActionAsync(() =>
            {
                if (_optimizeCalendarItems == null)
                {
                    throw new InvalidOperationException("CalendarItems not loaded.");
                }
                if (_startingPoint != null && _startingPoint is LocationPoint)
                {
                    if (((LocationPoint)_startingPoint).LocationTypePoint.Equals(LocationTypePoint.Current))
                    {
                        throw new InvalidOperationException("Start point is current. Local point is not allowed to change.");
                    }
                }
                if (!_useTravelTimes)
                {
                    throw new InvalidOperationException("Set starting point to depot is not allowed because use travel times option is disabled");
                }
                SetStartingPoint(LocationTypePoint.Depot);
            });
        }

        /// <summary>
        /// Applies the same checks as the depot variant and builds a home point instead.
        /// </summary>
        public async Task SetStartingPointToHomeAsync()
        {
            await ExecuteSetPoitActionAsync(() =>
            {
                if (_optimizeCalendarItems == null)
                {
                    throw new InvalidOperationException("CalendarItems not loaded.");
                }
                if (_startingPoint != null && _startingPoint is LocationPoint)
                {
                    if (((LocationPoint)_startingPoint).LocationTypePoint.Equals(LocationTypePoint.Current))
                    {
                        throw new InvalidOperationException("Start point is current. Local point is not allowed to change.");
                    }
                }
                if (!_useTravelTimes)
                {
                    throw new InvalidOperationException("Set starting point to home is not allowed because use travel times option is disabled");
                }
                SetStartingPoint(LocationTypePoint.Home);
            });
        }

        /// <summary>
        /// No current-location check applies to the end. lastIndex - 1 addresses the last item; on
        /// an empty list ElementAtOrDefault(-1) returns null, so nothing is removed. A trailing
        /// travel time is dropped only when the old end was a LocationPoint.
        /// </summary>
        public async Task SetEndingPointAsync(CustomerActivity activity)
        {
            await ExecuteSetPoitActionAsync(() =>
            {
                if (_optimizeCalendarItems == null)
                {
                    throw new InvalidOperationException("CalendarItems not loaded.");
                }

                var lastIndex = _optimizeCalendarItems.Count;
                var lastPoint = _endingPoint as LocationPoint;
                var lastTravelTime = _optimizeCalendarItems.ElementAtOrDefault(lastIndex - 1) as TravelTime;
                if (lastPoint != null && lastTravelTime != null)
                {
                    _optimizeCalendarItems.Remove(lastTravelTime);
                    OnTravelTimeRemoved(lastTravelTime);
                }

                _endingPoint = activity;
            });
        }

        /// <summary>
        /// Requires loaded items and enabled travel times; unlike the start setters there is no
        /// current-location restriction.
        /// </summary>
        public async Task SetEndingPointToDepotAsync()
        {
            await ExecuteSetPoitActionAsync(() =>
            {
                if (_optimizeCalendarItems == null)
                {
                    throw new InvalidOperationException("CalendarItems not loaded.");
                }
                if (!_useTravelTimes)
                {
                    throw new InvalidOperationException("Set ending point to depot is not allowed because use travel times option is disabled");
                }
                SetEndingPoint(LocationTypePoint.Depot);
            });
        }

        public async Task SetEndingPointToHomeAsync()
        {
            await ExecuteSetPoitActionAsync(() =>
            {
                if (_optimizeCalendarItems == null)
                {
                    throw new InvalidOperationException("CalendarItems not loaded.");
                }
                if (!_useTravelTimes)
                {
                    throw new InvalidOperationException("Set ending point to home is not allowed because use travel times option is disabled");
                }
                SetEndingPoint(LocationTypePoint.Home);
            });
        }

        /// <summary>
        /// Returns the override when one is set, otherwise the stored start for this date.
        /// OptimizeAsync adds it to Date to get the route start, and AcceptAsync saves the same
        /// value.
        /// </summary>
        public TimeSpan GetStartDay()
        {
            return _startDay ?? CalendarDateStorage.Instance.GetStartDay(ApplicationSessionContext.Instance.CurrentUser,
                    Date);
        }

        /// <summary>
        /// Only stores the value. GetExceededWorkingHoursAsync reads it directly, and it is applied
        /// at the next rebuild in GetCalendarItemsAsync, in OptimizeAsync or in AcceptAsync.
        /// </summary>
        public void SetStartDay(TimeSpan time)
        {
            _startDay = time;
        }

        /// <summary>
        /// An activity is removable only if its own delete rule allows it and it is neither the
        /// start nor the end point. Changing a point can therefore change removability, and
        /// ExecuteSetPoitActionAsync reports such changes.
        /// </summary>
        public async Task<bool> CanRemoveActivityAsync(Activity activity)
        {
            var canDelete = (await activity.CanDeleteActivityAsync()).Result;
            if (canDelete)
            {
                canDelete = !(activity.Equals(_startingPoint) || activity.Equals(_endingPoint));
            }
            return canDelete;
        }
        
        /// <summary>
        /// Works on a copy, so a rejected removal throws before the working list is touched. Every
        /// activity to remove must pass CanRemoveActivityAsync and be in the list, and a single
        /// failure rejects the whole call. Endpoints can never be removed here, because
        /// CanRemoveActivityAsync rejects them.
        /// </summary>
        public async Task<OptimizationResultType> OptimizeAsync(IEnumerable<Activity> removeActivities)
        {
            await LoadOriginalItemsAsync();

            var optimizeCalendarItemsForOptimize = _optimizeCalendarItems.ToList();

            if (removeActivities != null)
            {
                foreach (var removeActivity in removeActivities)
                {
                    if (!(await CanRemoveActivityAsync(removeActivity) && optimizeCalendarItemsForOptimize.Contains(removeActivity)))
                    {
                        throw new InvalidOperationException("Activities can not remove.");
                    }
                    optimizeCalendarItemsForOptimize.Remove(removeActivity);
                }
            }

            var activities = optimizeCalendarItemsForOptimize.Where(x => x.CalendarItemType.Equals(CalendarItemType.Activity)).Select(x => (Activity)x).ToList();

            // Endpoint activities are pinned: the end is moved last, then the start is moved
            // first. If both are the same activity A, the first Remove/Add puts A last and the
            // second pair moves that single copy to index 0, so A appears once, at the front.
            if (_endingPoint.CalendarItemType.Equals(CalendarItemType.Activity))
            {
                activities.Remove((Activity)_endingPoint);
                activities.Add((Activity)_endingPoint);
            }

            if (_startingPoint.CalendarItemType.Equals(CalendarItemType.Activity))
            {
                activities.Remove((Activity)_startingPoint);
                activities.Insert(0, (Activity)_startingPoint);
            }

            GeographicCoordinates startGeographicCoordinates = null;
            GeographicCoordinates endGeographicCoordinates = null;

            if (_startingPoint != null)
            {
                // A location-point start is turned into coordinates: the current location comes
                // from the session, home or depot from CalendarPresenter. A missing result becomes
                // an empty GeographicCoordinates rather than null, and activity endpoints leave
                // the coordinates null.
                if (_startingPoint.CalendarItemType.Equals(CalendarItemType.LocationPoint))
                {
                    startGeographicCoordinates =
                        ((LocationPoint)_startingPoint).LocationTypePoint.Equals(LocationTypePoint.Current) 
                            ? await ApplicationSessionContext.Instance.GetCurrentGeographicCoordinatesAsync(false) 
                            : await _calendarPresenter.GetGeographicCoordinatesAsync(((LocationPoint)_startingPoint).LocationTypePoint);
                    startGeographicCoordinates = startGeographicCoordinates ?? new GeographicCoordinates();
                }
            }

            if (_endingPoint != null)
            {
                if (_endingPoint.CalendarItemType.Equals(CalendarItemType.LocationPoint))
                {
                    endGeographicCoordinates =
                        await _calendarPresenter.GetGeographicCoordinatesAsync(((LocationPoint) _endingPoint).LocationTypePoint);
                    endGeographicCoordinates = endGeographicCoordinates ?? new GeographicCoordinates();
                }
            }

            bool temporarilyStartDayAdded = false;
            if (_startDay != null)
            {
                CalendarDateStorage.Instance.ChangeTemporarilyStartTime(Date, _startDay.Value);
                temporarilyStartDayAdded = true;
            }

            // The route starts now when the day is covered by the current trip; otherwise it
            // starts at midnight of Date plus GetStartDay(), so a start day of 07:30 gives 07:30
            // on that date.
            var optimizeResult = await _travelTimeStorage.OptimizeAsync(Date.Date,
                                                                        IsTodayAndExistsCurrentTrip() ? CurrentDateTime.Instance.Get() : Date.Add(GetStartDay()),
                                                                        activities,
                                                                        startGeographicCoordinates,
                                                                        endGeographicCoordinates,
                                                                        _startingPoint.CalendarItemType.Equals(CalendarItemType.LocationPoint) ? ((LocationPoint)_startingPoint).LocationTypePoint : LocationTypePoint.Customer,
                                                                        _endingPoint.CalendarItemType.Equals(CalendarItemType.LocationPoint) ? ((LocationPoint)_endingPoint).LocationTypePoint : LocationTypePoint.Customer,
                                                                        _calendarPresenter);
            // Only a successful result, or one that exceeds the day, replaces the working list.
            // Any other result type leaves the list and its derived values unchanged but is still
            // returned.
            if (optimizeResult.Item1 == OptimizationResultType.Successfully || optimizeResult.Item1 == OptimizationResultType.OptimizedActivitiesExceededDay)
            {
                _optimizeCalendarItems = optimizeResult.Item2; 
                // The first and last travel-time tuples are refreshed from the new order, location
                // points are stripped, and the travel total is summed again. The total stays null
                // when no travel time has a duration.
                await SetTravelTimeCustomerActivity();
                RemoveAllLocationPoints();
                _travelingAfterOptimization = null;
                foreach (var travelTime in _optimizeCalendarItems.Where(x => x.CalendarItemType.Equals(CalendarItemType.TravelTime)).Select(x => (TravelTime)x))
                {
                    if (travelTime.ExpectedDuration.HasValue)
                    {
                        _travelingAfterOptimization = (_travelingAfterOptimization ?? new TimeSpan(0)) + travelTime.ExpectedDuration.Value;
                    }
                }
                _totalDuration = null;
                // When the same activity is both start and end, the end moves to the last customer
                // activity of location type in the new order, which the reversed scan finds first,
                // and EndingPointChanged is raised. If no such activity is found, the end stays
                // equal to the start.
                if (_endingPoint.CalendarItemType.Equals(CalendarItemType.Activity))
                {
                    if (_startingPoint.Equals(_endingPoint))
                    {
                        var items = _optimizeCalendarItems.ToList();
                        items.Reverse();

                        foreach (var ca in items.Where(x => x.CalendarItemType.Equals(CalendarItemType.Activity) && ((Activity)x).RelatedEntity.Equals(RelatedEntity.Customer)).Cast<CustomerActivity>())
                        {
                            var type = await ca.GetTypeAsync();
                            if (type != null && type.IsLocation)
                            {
                                _endingPoint = ca;
                                OnEndPointChanged(ca);
                                break;
                            }
                        }
                    }
                }
            }
            // The temporary start time is removed after the result is handled, whatever the result
            // type.
            if (temporarilyStartDayAdded)
            {
                CalendarDateStorage.Instance.RemoveTemporarilyStartTime();
            }
            _afterOptimization = true;
            return optimizeResult.Item1;
        }

        /// <summary>
        /// Persists the working list. On CustomTaskScheduler every customer activity in it is
        /// saved, and every original customer activity missing from it is removed from the
        /// ActivityCollection that GetOriginalActivitiesAsync created. The start and end points and
        /// the start day are then stored, and hidden-item entries for all activities in the list
        /// are deleted.
        /// </summary>
        public async Task AcceptAsync()
        {
            await CustomTaskScheduler.Schedule(() =>
            {
                var customerActivities = _optimizeCalendarItems.Where(x => x.CalendarItemType.Equals(CalendarItemType.Activity) && ((Activity)x).RelatedEntity.Equals(RelatedEntity.Customer)).Select(x => (CustomerActivity)x).ToList();
                foreach (var ca in customerActivities.ToList())
                {
                    ca.CustomerActivityBl.Save(ApplicationSessionContext.Instance.CurrentUser.BlUser);
                }

                var removeActivities = _originalCalendarItems.Where(x =>
                {
                    if (x.CalendarItemType.Equals(CalendarItemType.Activity))
                    {
                        if (((Activity) x).RelatedEntity.Equals(RelatedEntity.Customer))
                        {
                            return !_optimizeCalendarItems.Contains(x);
                        }
                    }

                    return false;
                }).Select(x => (CustomerActivity)x).ToList();

                foreach (var ca in removeActivities)
                {
                    _activityCollection.RemoveActivity(ca.CustomerActivityBl, ApplicationSessionContext.Instance.CurrentUser.BlUser);
                }
            });
            await _calendarPresenter.SetLocationPointsAsync(Date, _startingPoint, _endingPoint);
            await _calendarPresenter.SetStartDayAsync(Date.Date.Add(GetStartDay()));

            var activities = _optimizeCalendarItems.Where(x => x.CalendarItemType.Equals(CalendarItemType.Activity)).Select(x => (Activity)x).ToList();
            await HiddenTripItemStorage.Instance.DeleteHiddenActivitiesAsync(activities);
        }

        protected virtual void OnCanRemoveActivityChanged(CanRemoveActivityChangedEventArgs e)
        {
            CanRemoveActivityChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Loads once: the list is assigned before the query runs, so later calls return the same
        /// instance. The query covers the day's start-to-end window from CalendarDateStorage, the
        /// Scheduled and Confirmed statuses and the current user, and runs on CustomTaskScheduler.
        /// ActivityFactory wraps each business activity with the empty DeleteAction, and the
        /// ActivityCollection kept here is the one AcceptAsync removes from.
        /// </summary>
        private async Task<List<Activity>> GetOriginalActivitiesAsync()
        {
            if (_originalActivitiesItems == null)
            {
                _originalActivitiesItems = new List<Activity>();

                var startEndDay = CalendarDateStorage.Instance.GetDayTime(ApplicationSessionContext.Instance.CurrentUser,
                    Date, Date);
                await CustomTaskScheduler.Schedule(() =>
                {
                    var statuses = new[] { ActivityStatus.Scheduled, ActivityStatus.Confirmed };
                    var filter = new ActivityCollectionFilterBuilder();
                    filter.FilterActivitiesWitihinTimeSpan(startEndDay.Item1, startEndDay.Item2);
                    filter.FilterActivitiesWithStatuses(ToBlContractActivityStatusCollection(statuses));
                    filter.FilterActivitiesForUser(ApplicationSessionContext.Instance.CurrentUser.BlUser);
                    _activityCollection = new ActivityCollection(ApplicationSessionContext.Instance.CurrentUser.BlUser);
                    _activityCollection.LoadItems(filter);

                    _originalActivitiesItems.AddRange(_activityCollection.Select(activity =>
                                                                            _activityFactory.CreateActivity(activity,
                                                                                        ApplicationSessionContext.Instance.CurrentUser, 
                                                                                        DeleteAction,
                                                                                        null)));
                });
            }
            return _originalActivitiesItems;
        }

        // asynchronously load list of original calendar items
        private async Task LoadOriginalItemsAsync()
        {
            try
            {
                // only one method at time can be started
                await _lockLoadOriginalItems.WaitAsync();

                // Loading happens once; later calls find _originalCalendarItems set and do
                // nothing. With no activities the lists stay empty and both endpoints stay null.
                if (_originalCalendarItems == null)
                {
                    _originalCalendarItems = new List<ICalendarItem>();

                    var originalActivities = await GetOriginalActivitiesAsync();

                    if (originalActivities.Count > 0)
                    {
                        // When the day is covered by the current trip, the items start from the
                        // current location. Date is passed for start and end points that have no
                        // travel time.
                        var originalCalendarItems = await _calendarPresenter.GetCalendarItemsAsync(ApplicationSessionContext.Instance.CurrentUser, originalActivities, startPointIsCurrentLocation: IsTodayAndExistsCurrentTrip(), dateForStartAndEndPointsWithoutTravelTime: Date.Date);                        
                        _originalCalendarItems = originalCalendarItems;

                        var calendarLocationPoints = await _calendarPresenter.GetCalendarLocationPointsAsync(dbActivities: true, date: Date, defaultStartAndEndLocationTypePoint: null, startPointIsCurrentLocation: IsTodayAndExistsCurrentTrip());
                        // A Customer start type means the start is an activity: the first customer
                        // activity whose type is IsLocation. Otherwise the start is the first
                        // location point of the stored type, falling back to the first customer
                        // activity when no such point exists.
                        if (calendarLocationPoints.StartLocationTypePoint == LocationTypePoint.Customer)
                        {
                            foreach (var activity in _originalCalendarItems.Where(x => x.CalendarItemType.Equals(CalendarItemType.Activity) && ((Activity)x).RelatedEntity.Equals(RelatedEntity.Customer)).Cast<Activity>())
                            {
                                var type = await activity.GetTypeAsync();
                                if (type != null && type.IsLocation)
                                {
                                    _startingPoint = activity;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            _startingPoint = _originalCalendarItems.FirstOrDefault(x => x.CalendarItemType.Equals(CalendarItemType.LocationPoint) && ((LocationPoint)x).LocationTypePoint.Equals(calendarLocationPoints.StartLocationTypePoint));

                            if (_startingPoint == null)
                            {
                                _startingPoint = _originalCalendarItems.FirstOrDefault(x => x.CalendarItemType.Equals(CalendarItemType.Activity) && ((Activity)x).RelatedEntity.Equals(RelatedEntity.Customer));
                            }
                        }
                        // The end loop has no break, so it keeps the last customer activity of
                        // location type in list order. Otherwise the end is the last location
                        // point of the stored type, falling back to the last customer activity.
                        if (calendarLocationPoints.EndLocationTypePoint == LocationTypePoint.Customer)
                        {
                            foreach (var activity in _originalCalendarItems.Where(x => x.CalendarItemType.Equals(CalendarItemType.Activity) && ((Activity)x).RelatedEntity.Equals(RelatedEntity.Customer)).Cast<Activity>())
                            {
                                var type = await activity.GetTypeAsync();
                                if (type != null && type.IsLocation)
                                {
                                    _endingPoint = activity;
                                }
                            }
                        }
                        else
                        {
                            _endingPoint = _originalCalendarItems.LastOrDefault(x => x.CalendarItemType.Equals(CalendarItemType.LocationPoint) && ((LocationPoint)x).LocationTypePoint.Equals(calendarLocationPoints.EndLocationTypePoint));

                            if (_endingPoint == null)
                            {
                                _endingPoint = _originalCalendarItems.LastOrDefault(x => x.CalendarItemType.Equals(CalendarItemType.Activity) && ((Activity)x).RelatedEntity.Equals(RelatedEntity.Customer));
                            }
                        }
                    }
                    // The working list starts as a copy, so later edits never touch the original
                    // items.
                    _optimizeCalendarItems = _originalCalendarItems.ToList();
                    await SetTravelTimeCustomerActivity();
                    RemoveAllLocationPoints();
                }
            }
            finally
            {
                _lockLoadOriginalItems.Release();
            }
        }

        /// <summary>
        /// Location points are collected first and removed afterwards, because removing them while
        /// enumerating the list would throw.
        /// </summary>
        private void RemoveAllLocationPoints()
        {
            var points = _optimizeCalendarItems.Where(x => x.CalendarItemType.Equals(CalendarItemType.LocationPoint)).ToList();
            foreach (var point in points)
            {
                _optimizeCalendarItems.Remove(point);
            }
        }

        /// <summary>
        /// Casts each value by its underlying number, so both enums must share their values; null
        /// input gives an empty list.
        /// </summary>
        private IEnumerable<Ixritec.BusinessLayer.Activities.ActivityStatus> ToBlContractActivityStatusCollection(IEnumerable<ActivityStatus> statuses)
        {
            var result = new List<Ixritec.BusinessLayer.Activities.ActivityStatus>();

            if (statuses != null)
            {
                foreach (var status in statuses)
                {
                    result.Add((Ixritec.BusinessLayer.Activities.ActivityStatus)status);
                }
            }

            return result;
        }

        /// <summary>
        /// Removes the first travel time anywhere in the working list, not only at index 0, when
        /// the old start is a LocationPoint. With a recorded first tuple, a point of the requested
        /// type is built. If the tuple recorded this same type and a travel time with a duration,
        /// the point ends that duration before the activity; otherwise it ends at the activity
        /// start. Example: an activity at 09:00 with a recorded 25-minute depot leg, with Depot
        /// requested, gives a point ending at 08:35.
        /// </summary>
        private void SetStartingPoint(LocationTypePoint point)
        {
            var startPointForRemove = _startingPoint as LocationPoint;
            var travelTimeForRemove = _optimizeCalendarItems.FirstOrDefault(x => x.CalendarItemType.Equals(CalendarItemType.TravelTime)) as TravelTime;

            if (startPointForRemove != null && travelTimeForRemove != null)
            {
                _optimizeCalendarItems.Remove(travelTimeForRemove);
                OnTravelTimeRemoved(travelTimeForRemove);
            }

            if (_firstOriginalTravelTime != null)
            {
                var startPoint = _firstOriginalTravelTime.Item2.HasValue && _firstOriginalTravelTime.Item2.Equals(point)
                                && _firstOriginalTravelTime.Item3 != null && _firstOriginalTravelTime.Item3.ExpectedDuration.HasValue
                                ? _firstOriginalTravelTime.Item1.Start.Subtract(_firstOriginalTravelTime.Item3.ExpectedDuration.Value)
                                : _firstOriginalTravelTime.Item1.Start;

                // The point spans StartAndEnpPointDuration minutes ending at the computed time.
                var start = startPoint.AddMinutes(-CalendarPresenter.StartAndEnpPointDuration);
                var end = startPoint;

                startPointForRemove = new LocationPoint(start, end, Date.Date, point);

                // The recorded travel time is reused only when its type matches; otherwise a
                // zero-length travel time at the activity start is built. Either one is inserted
                // at index 0.
                var travelTime = _firstOriginalTravelTime.Item2.HasValue && _firstOriginalTravelTime.Item2.Equals(point) ? _firstOriginalTravelTime.Item3 :
                    new TravelTime(_firstOriginalTravelTime.Item1.Start, _firstOriginalTravelTime.Item1.Start, Date.Date, null, _firstOriginalTravelTime.Item1);

                _optimizeCalendarItems.Insert(0, travelTime);
                OnTravelTimeInserted(travelTime);
            }

            // Without a recorded tuple no point is built, so the start becomes the old
            // LocationPoint, or null if the old start was an activity.
            _startingPoint = startPointForRemove;
        }

        /// <summary>
        /// Mirrors SetStartingPoint for the end. It removes the last travel time when the old end
        /// is a LocationPoint, then places the point after the recorded activity's end, adding the
        /// recorded leg's duration when the type matches. For example, an end of 16:00 plus 30
        /// minutes gives a point from 16:30 lasting StartAndEnpPointDuration minutes.
        /// </summary>
        private void SetEndingPoint(LocationTypePoint point)
        {
            var endingPointForRemove = _endingPoint as LocationPoint;
            var travelTimeForRemove = _optimizeCalendarItems.LastOrDefault(x => x.CalendarItemType.Equals(CalendarItemType.TravelTime)) as TravelTime;

            if (endingPointForRemove != null && travelTimeForRemove != null)
            {
                _optimizeCalendarItems.Remove(travelTimeForRemove);
                OnTravelTimeRemoved(travelTimeForRemove);
            }

            if (_lastOriginalTravelTime != null)
            {
                var startPoint = _lastOriginalTravelTime.Item2.HasValue && _lastOriginalTravelTime.Item2.Equals(point)
                                && _lastOriginalTravelTime.Item3 != null && _lastOriginalTravelTime.Item3.ExpectedDuration.HasValue
                                ? _lastOriginalTravelTime.Item1.End.Add(_lastOriginalTravelTime.Item3.ExpectedDuration.Value)
                                : _lastOriginalTravelTime.Item1.End;

                var start = startPoint;
                var end = startPoint.AddMinutes(CalendarPresenter.StartAndEnpPointDuration);

                endingPointForRemove = new LocationPoint(start, end, Date.Date, point);

                // A non-matching type gets a zero-length travel time at the activity end, created
                // with the new end point and appended to the list.
                var travelTime = _lastOriginalTravelTime.Item2.HasValue && _lastOriginalTravelTime.Item2.Equals(point)
                    ? _lastOriginalTravelTime.Item3 :
                    new TravelTime(_lastOriginalTravelTime.Item1.End, _lastOriginalTravelTime.Item1.End, Date.Date, null, endingPointForRemove);

                _optimizeCalendarItems.Add(travelTime);
                OnTravelTimeInserted(travelTime);
            }

            // As in SetStartingPoint, a missing tuple leaves the end as the old LocationPoint or
            // null.
            _endingPoint = endingPointForRemove;
        }

        /// <summary>
        /// Returns true when a trip is running and Date lies between the trip's calendar date and
        /// today's calendar date, both inclusive. For example, a trip started on Monday still
        /// covers Monday when the calendar date is Tuesday.
        /// </summary>
        private bool IsTodayAndExistsCurrentTrip()
        {
            bool result = false;
            if (ApplicationSessionContext.Instance.CurrentTrip != null)
            {
                var today = CalendarDateStorage.Instance.GetCalendarDate(ApplicationSessionContext.Instance.CurrentUser, CurrentDateTime.Instance.Get());

                if (Date.Date >= ApplicationSessionContext.Instance.CurrentTrip.CalendarDate)
                {
                    if (Date.Date <= today)
                    {
                        result = true;
                    }
                }
            }
            return result;

        }

        /// <summary>
        /// Collects, keyed by ActivityInternalId, the activities that CanRemoveActivityAsync
        /// rejects. Each of these activities needs a non-null id, and a repeated id makes Add
        /// throw.
        /// </summary>
        private async Task<Dictionary<int, Activity>> GetActivitiesWhichCanBeRemovedAsync()
        {
            var result = new Dictionary<int, Activity>();

            foreach (var calendarItem in _optimizeCalendarItems)
            {
                if (calendarItem.CalendarItemType == CalendarItemType.Activity && calendarItem is Activity)
                {
                    var customerActivity = (Activity)calendarItem;
                    if (!await CanRemoveActivityAsync(customerActivity))
                    {
                        result.Add(customerActivity.ActivityInternalId.Value, customerActivity);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Compares removability before and after the action: an activity whose key is in only one
        /// of the two sets gets a CanRemoveActivityChanged event. Moving the start from A to B
        /// makes A removable and B not, so both are reported. If the action throws, the exception
        /// propagates and no events are raised.
        /// </summary>
        private async Task ExecuteSetPoitActionAsync(Action setpointAction)
        {
            var activitiesWhichCanBeRemovedBeforeSetPoint = await GetActivitiesWhichCanBeRemovedAsync();
            setpointAction();
            var activitiesWhichCanBeRemovedAfterSetPoint = await GetActivitiesWhichCanBeRemovedAsync();

            foreach (var removedActivity in activitiesWhichCanBeRemovedBeforeSetPoint.Values)
            {
                if (!activitiesWhichCanBeRemovedAfterSetPoint.ContainsKey(removedActivity.ActivityInternalId.Value))
                {
                    OnCanRemoveActivityChanged(new CanRemoveActivityChangedEventArgs(removedActivity));
                }
            }

            foreach (var addActivity in activitiesWhichCanBeRemovedAfterSetPoint.Values)
            {
                if (!activitiesWhichCanBeRemovedBeforeSetPoint.ContainsKey(addActivity.ActivityInternalId.Value))
                {
                    OnCanRemoveActivityChanged(new CanRemoveActivityChangedEventArgs(addActivity));
                }
            }
        }

        private void OnTravelTimeInserted(TravelTime travelTime)
        {
            TravelTimeInserted?.Invoke(this, travelTime);
        }

        private void OnTravelTimeRemoved(TravelTime travelTime)
        {
            TravelTimeRemoved?.Invoke(this, travelTime);
        }

        private void OnEndPointChanged(CustomerActivity customerActivity)
        {
            EndingPointChanged?.Invoke(this, customerActivity);
        }

        /// <summary>
        /// Passed to ActivityFactory as the delete callback; its body is empty, so the callback
        /// does nothing here.
        /// </summary>
        private void DeleteAction(Ixritec.BusinessLayer.Activities.CustomerActivity customerActivity)
        {
            // empty
        }

        /// <summary>
        /// Records the first and last customer activities that CalendarPresenter says need a travel
        /// time. The forward pass remembers the most recent travel time before the first one, and
        /// the reverse pass does the same from the end. Example: [T1, A, T2, B, T3] with A and B
        /// qualifying gives (A, start type, T1) and (B, end type, T3).
        /// </summary>
        private async Task SetTravelTimeCustomerActivity()
        {
            // Both tuples are reset first, so a list without qualifying activities leaves them
            // null and the point setters then build no new points.
            _firstOriginalTravelTime = null;
            _lastOriginalTravelTime = null;

            TravelTime travelTime = null;
            // A copy is scanned so that the in-place Reverse does not change the order of the
            // working list.
            var calendarItems = _optimizeCalendarItems.ToList();
            foreach (var calendarItem in calendarItems)
            {
                if (calendarItem.CalendarItemType.Equals(CalendarItemType.TravelTime))
                {
                    travelTime = (TravelTime)calendarItem;
                }

                if (calendarItem.CalendarItemType.Equals(CalendarItemType.Activity) && ((Activity)calendarItem).RelatedEntity.Equals(RelatedEntity.Customer)
                    && await CalendarPresenter.IsActivityForTravelTimeAsync(ApplicationSessionContext.Instance.CurrentUser, ((CustomerActivity)calendarItem)))
                {
                    var startLocationPoint = _startingPoint as LocationPoint;
                    _firstOriginalTravelTime = new Tuple<CustomerActivity, LocationTypePoint?, TravelTime>(((CustomerActivity)calendarItem), 
                        startLocationPoint == null ? null : (LocationTypePoint?)startLocationPoint.LocationTypePoint, travelTime);

                    break;
                }
            }

            calendarItems.Reverse();
            foreach (var calendarItem in calendarItems)
            {
                if (calendarItem.CalendarItemType.Equals(CalendarItemType.TravelTime))
                {
                    travelTime = (TravelTime)calendarItem;
                }

                if (calendarItem.CalendarItemType.Equals(CalendarItemType.Activity) && ((Activity)calendarItem).RelatedEntity.Equals(RelatedEntity.Customer)
                    && await CalendarPresenter.IsActivityForTravelTimeAsync(ApplicationSessionContext.Instance.CurrentUser, ((CustomerActivity)calendarItem)))
                {
                    var endLocationPoint = _endingPoint as LocationPoint;
                    _lastOriginalTravelTime = new Tuple<CustomerActivity, LocationTypePoint?, TravelTime>(((CustomerActivity)calendarItem),
                        endLocationPoint == null ? null : (LocationTypePoint?)endLocationPoint.LocationTypePoint, travelTime);

                    break;
                }
            }
        }
    }
}
