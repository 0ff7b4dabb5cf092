/*
 * Turns a user's activities into one time-ordered list of ICalendarItem entries. It adds a travel
 * time before each dispatching customer activity and, for each calendar day, start and end
 * location points such as home, depot or current position. GetCalendarItemsAsync drives the flow:
 * it groups activities into days with SetDayAsync and resolves location types and coordinates with
 * GetCalendarLocationPointsAsync. The private SetStartDayAsync, GetTravelTimeAsync and
 * SetEndDayAsync then insert items into one shared result list. Travel durations come from
 * TravelTimeStorage with a 30-minute fallback, and per-day location choices come from
 * LocationPointStorage, falling back to the optimisation settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Infrastructure;
using Ixritec.ApplicationLayer.Users;
using Ixritec.ApplicationLayer.WorkingDay;

namespace Ixritec.ApplicationLayer.Activities
{
    class CalendarPresenter
    {
        /// <summary>
        /// Length in minutes of every start and end LocationPoint built here, both before the first
        /// activity and after the closing travel time.
        /// </summary>
        internal const int StartAndEnpPointDuration = 30;
        /// <summary>
        /// Fallback travel duration in minutes, used whenever TravelTimeStorage returns no data or
        /// no TravelTimeToActivity.
        /// </summary>
        internal const int TravelTimeDuration = 30;

        private readonly TravelTimeStorage _travelTimeStorage;
        private readonly ActivitiesOptimisationSettings _activitiesOptimisationSettings;
        private readonly LocationPointStorage _locationPointStorage;
        private readonly ActivityFactory _activityFactory;

        /// <summary>
        /// Each presenter creates its own storage and factory instances; only the optimisation
        /// settings are supplied by the caller.
        /// </summary>
        internal CalendarPresenter(ActivitiesOptimisationSettings activitiesOptimisationSettings)
        {
            this._activitiesOptimisationSettings = activitiesOptimisationSettings;
            this._travelTimeStorage = new TravelTimeStorage();
            this._locationPointStorage = new LocationPointStorage();
            this._activityFactory = new ActivityFactory();
        }

        internal bool CanChangeStartDay(User user, DateTime date)
        {
            bool result;
            var currentDate = CalendarDateStorage.Instance.GetCalendarDate(user, CurrentDateTime.Instance.Get());
            // Dates before today's calendar date (as CalendarDateStorage defines it for the user)
            // are always rejected.
            result = date.Date >= currentDate;
            // With the first check passed, this range can only match today's calendar date.
            // Example: today is the 10th and a trip started on the 9th, so the 10th is rejected
            // while the 11th is still allowed.
            if (result && ApplicationSessionContext.Instance.CurrentTrip is Trip currentTrip && date.Date >= currentTrip.CalendarDate && date.Date <= currentDate)
                result = false;
            return result;
        }
        internal async System.Threading.Tasks.Task<TimeSpan> GetTotalDurationDayOnlyDbActivitiesAsync(List<Activity> activities)
        {
            // Uses the current user and default arguments, so start and end points come from
            // stored or configured location types.
            var calendarItems = await GetCalendarItemsAsync(ApplicationSessionContext.Instance.CurrentUser, activities);
            return GetTotalDurationDay(calendarItems);
        }

        internal async System.Threading.Tasks.Task<DateTime?> GetEndDayOnlyDbActivitiesAsync(List<Activity> activities)
        {
            DateTime? result = null;
            var calendarItems = await GetCalendarItemsAsync(ApplicationSessionContext.Instance.CurrentUser, activities);
            // The last item may be an activity, the closing location point or a travel time; a
            // trailing TravelTime, or an empty list, yields null.
            var lastItem = calendarItems.LastOrDefault();
            if (lastItem is Activity lastActivity)
                result = lastActivity.End;
            else if (lastItem is LocationPoint lastLocation)
                result = lastLocation.Start;
            return result;
        }

        internal TimeSpan GetTotalDurationDay(List<ICalendarItem> calendarItems, DateTime? startDateTime = null)
        {
            var result = new TimeSpan(0);
            DateTime? startDay = null;
            DateTime? endDay = null;
            // Location points are ignored, so their 30-minute blocks never count towards the
            // total.
            var firstItem = calendarItems.FirstOrDefault(x => x.CalendarItemType.Equals(CalendarItemType.TravelTime) || x.CalendarItemType.Equals(CalendarItemType.Activity));
            var lastItem = calendarItems.LastOrDefault(x => x.CalendarItemType.Equals(CalendarItemType.TravelTime) || x.CalendarItemType.Equals(CalendarItemType.Activity));
            // Activity subclasses other than CustomerActivity and NonCustomerActivity leave
            // startDay null, and the result is then zero.
            if (firstItem is TravelTime startTravelTime)
                startDay = startTravelTime.Start;
            else if (firstItem is CustomerActivity startCustomerActivity)
                startDay = startCustomerActivity.Start;
            else if (firstItem is NonCustomerActivity startNonCustomerActivity)
                startDay = startNonCustomerActivity.Start;
            // A supplied start time replaces the first item's start. Example: items span 07:30 to
            // 16:00, giving 8:30; with startDateTime 08:00 the total is 8:00.
            if (startDateTime != null && startDateTime != default)
                startDay = startDateTime;
            if (lastItem is TravelTime endTravelTime)
                endDay = endTravelTime.End;
            else if (lastItem is CustomerActivity endCustomerActivity)
                endDay = endCustomerActivity.End;
            else if (lastItem is NonCustomerActivity endNonCustomerActivity)
                endDay = endNonCustomerActivity.End;
            if (endDay != null && startDay != null)
            {
                if (startDateTime != null && startDateTime != default)
                {
                    // With an explicit start, the total is only reported while the day's last item
                    // still ends in the future. Otherwise it stays zero.
                    if (endDay > CurrentDateTime.Instance.Get())
                        result = endDay.Value.Subtract(startDay.Value);
                }
                else
                    result = endDay.Value.Subtract(startDay.Value);
            }
            return result;
        }

        internal async System.Threading.Tasks.Task<List<ICalendarItem>> GetCalendarItemsAsync(User user, List<Activity> activities, Tuple<LocationTypePoint, LocationTypePoint> defaultStartAndEndLocationTypePoint = null, bool startPointIsCurrentLocation = false, DateTime? dateForStartAndEndPointsWithoutTravelTime = null,
            bool hiddingActivities = false, bool withoutLocationPopintsBetweenDays = false)
        {
            List<ICalendarItem> result = new List<ICalendarItem>();
            DateTime? calendaDay = null;
            Activity lastActivity = null;
            List<Activity> activitiesForDay = null;
            // Start and end points are only built for the session's own user. For anyone else only
            // a Current start point can appear on the first day.
            var dbActivities = user.Equals(ApplicationSessionContext.Instance.CurrentUser);
            CalendarLocationPoints calendarLocationPoints = null;
            if (hiddingActivities)
            {
                //Take the hidden activities for trip item
                var hiddenActivities = await HiddenTripItemStorage.Instance.GetHiddenActivitiesAsync();
                // Activities without an internal id are matched as id 0 against the hidden list.
                activities = activities.Where(x => !hiddenActivities.Contains(x.ActivityInternalId ?? 0)).ToList();
            }
            var activeTravelTime = await _activitiesOptimisationSettings.GetUseTravelTimesAsync();

            // Processing in ascending start order lets IsNewDayAsync check only the forward day
            // boundary, and lets travel times chain from the previous activity.
            foreach (Activity activity in activities.OrderBy(x => x.Start).ToList())
            {
                // Activities that fail this check are still added to the result, but they get no
                // travel time and do not become lastActivity.
                if (activeTravelTime && await IsActivityForTravelTimeAsync(user, activity))
                {
                    LocationPoint startLocation = null;
                    if (calendaDay == null)
                    {
                        // The first qualifying activity fixes the first calendar day, its list of
                        // qualifying activities and its location points.
                        var day = await SetDayAsync(user, activities, activity);
                        calendaDay = day.Item1;
                        activitiesForDay = day.Item2;
                        calendarLocationPoints = await GetCalendarLocationPointsAsync(dbActivities, calendaDay.Value, defaultStartAndEndLocationTypePoint, startPointIsCurrentLocation);
                        var isNextDayRunningTrip = await IsNextDayRunningTrip(user, calendaDay.Value, firstItem: true, lastItem: false);
                        // A requested current-location start bypasses both the running-trip and
                        // own-user conditions, but only for the first day.
                        if (startPointIsCurrentLocation || (!isNextDayRunningTrip && dbActivities))
                            startLocation = await SetStartDayAsync(calendaDay.Value, result, activity, activitiesForDay, calendarLocationPoints);
                    }
                    else if (IsNewDayAsync(user, calendaDay.Value, activity.Start))
                    {
                        var day = await SetDayAsync(user, activities, activity);
                        var isNextDayRunningTrip = await IsNextDayRunningTrip(user, day.Item1, firstItem: false, lastItem: false);
                        // The previous day is closed before the new day's start point is added, so
                        // its end travel and point land in the list first. lastActivity is
                        // non-null here because the previous day had at least one qualifying
                        // activity.
                        if (!withoutLocationPopintsBetweenDays && !isNextDayRunningTrip && dbActivities)
                            await SetEndDayAsync(calendaDay.Value, result, lastActivity.End, activitiesForDay, calendarLocationPoints, hiddingActivities);
                        calendaDay = day.Item1;
                        activitiesForDay = day.Item2;
                        calendarLocationPoints = await GetCalendarLocationPointsAsync(dbActivities, calendaDay.Value, defaultStartAndEndLocationTypePoint, startPointIsCurrentLocation);
                        lastActivity = null;
                        if (!withoutLocationPopintsBetweenDays && !isNextDayRunningTrip && dbActivities)
                            startLocation = await SetStartDayAsync(calendaDay.Value, result, activity, activitiesForDay, calendarLocationPoints);
                    }
                    // Without a start point, the first activity of a day gets no travel time;
                    // later activities always get one from the previous qualifying activity.
                    if (startLocation != null || lastActivity != null)
                    {
                        TravelTime travelTime = await GetTravelTimeAsync(calendaDay.Value, activity, lastActivity, activitiesForDay, calendarLocationPoints);
                        result.Add(travelTime);
                    }
                    lastActivity = activity;
                    startLocation = null;
                }
                result.Add(activity);
            }
            // A non-null day means at least one activity qualified, so lastActivity is set for the
            // closing SetEndDayAsync.
            if (calendaDay != null)
            {
                if (!await IsNextDayRunningTrip(user, calendaDay.Value, firstItem: false, lastItem: true) && dbActivities)
                    await SetEndDayAsync(calendaDay.Value, result, lastActivity.End, activitiesForDay, calendarLocationPoints, hiddingActivities);
            }
            else
            {
                // No activity qualified, for example because travel times are off, so only the
                // current-location case without travel times can add points.
                result = await AddStartAndEndPointsWithoutTravelTimeActivitiesAsync(user, result, defaultStartAndEndLocationTypePoint, startPointIsCurrentLocation, dateForStartAndEndPointsWithoutTravelTime, hiddingActivities);
            }
            return result;
        }

        /// <summary>
        /// Returns true to suppress a start or end point for days covered by a running multi-day
        /// trip. It applies only when the trip's calendar date differs from today's.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> IsNextDayRunningTrip(User user, DateTime calendarDate, bool firstItem, bool lastItem)
        {
            var result = false;
            var tripMode = await ApplicationSessionContext.Instance.CurrentUser.Configuration.GetTripModeAsync();
            if (tripMode == TripMode.MultidayStartDayTimeConsidered || tripMode == TripMode.MultidayStartDayTimeNotConsidered)
                if (ApplicationSessionContext.Instance.CurrentTrip is Trip currentTrip)
                {
                    var currentTripCalendarDay = currentTrip.CalendarDate;
                    var calendarDay = CalendarDateStorage.Instance.GetCalendarDate(user, CurrentDateTime.Instance.Get());
                    if (currentTripCalendarDay != calendarDay)
                    {
                        // Ranges for trip start 9th and today 11th: a start point is suppressed
                        // for days 10 to 11, an end point for days 9 to 10, and a mid-list day
                        // change for days 9 to 11.
                        if (firstItem)
                        {
                            if (calendarDate > currentTripCalendarDay && calendarDate <= calendarDay)
                                result = true;
                        }
                        else if (lastItem)
                        {
                            if (calendarDate >= currentTripCalendarDay && calendarDate < calendarDay)
                                result = true;
                        }
                        else if (calendarDate >= currentTripCalendarDay && calendarDate <= calendarDay)
                            result = true;
                    }
                }
            return result;
        }

        internal async System.Threading.Tasks.Task<GeographicCoordinates> GetGeographicCoordinatesAsync(LocationTypePoint locationTypePoint)
        {
            GeographicCoordinates result = null;
            // Only Home and Depot have stored coordinates; Customer, Current and any other type
            // return null.
            switch (locationTypePoint)
            {
                case LocationTypePoint.Home:
                    var home = await _activitiesOptimisationSettings.GetHomeAsync();
                    result = home?.GeographicCoordinates;
                    break;
                case LocationTypePoint.Depot:
                    var depot = await _activitiesOptimisationSettings.GetDepotAsync();
                    result = depot?.GeographicCoordinates;
                    break;
            }
            return result;
        }

        /// <summary>
        /// Maps the chosen first and last calendar items to location types. A home or depot point
        /// keeps its type and an activity means Customer. Anything else, such as a Current point,
        /// stores null, and the settings default then applies on read.
        /// </summary>
        internal async System.Threading.Tasks.Task SetLocationPointsAsync(DateTime date, ICalendarItem startingPoint, ICalendarItem endingPoint)
        {
            LocationTypePoint? startingPointsLocationType = null;
            LocationTypePoint? endingPointsLocationType = null;
            if (startingPoint is LocationPoint startingLocationPoint)
                if (startingLocationPoint.LocationTypePoint.Equals(LocationTypePoint.Depot) || startingLocationPoint.LocationTypePoint.Equals(LocationTypePoint.Home))
                    startingPointsLocationType = startingLocationPoint.LocationTypePoint;
            if (startingPoint is Activity startingPointActivity)
                startingPointsLocationType = LocationTypePoint.Customer;
            if (endingPoint is LocationPoint endingLocationPoint)
                if (endingLocationPoint.LocationTypePoint.Equals(LocationTypePoint.Depot) || endingLocationPoint.LocationTypePoint.Equals(LocationTypePoint.Home))
                    endingPointsLocationType = endingLocationPoint.LocationTypePoint;
            if (endingPoint is Activity endingPointActivity)
                endingPointsLocationType = LocationTypePoint.Customer;
            await SetLocationPointsAsync(date, startingPointsLocationType, endingPointsLocationType);
        }

        internal async System.Threading.Tasks.Task SetLocationPointsAsync(DateTime date, LocationTypePoint? startingLocationTypePoint, LocationTypePoint? endingLocationTypePoint)
        {
            await _locationPointStorage.SetLocationTypePointsAsync(date, startingLocationTypePoint, endingLocationTypePoint);
        }

        internal async System.Threading.Tasks.Task<LocationTypePoint> GetStartLocationPointsAsync(DateTime date)
        {
            var locationPoinstDay = await _locationPointStorage.GetLocationTypePointsAsync(date);
            // A stored value for the date wins; otherwise the settings' daily start default is
            // returned. The end variant below follows the same rule.
            return locationPoinstDay != null && locationPoinstDay.Item1.HasValue ? locationPoinstDay.Item1.Value : await _activitiesOptimisationSettings.GetStartDailyActivitiesAsync();
        }
        internal async System.Threading.Tasks.Task<LocationTypePoint> GetEndLocationPointsAsync(DateTime date)
        {
            var locationPoinstDay = await _locationPointStorage.GetLocationTypePointsAsync(date);
            return locationPoinstDay != null && locationPoinstDay.Item2.HasValue ? locationPoinstDay.Item2.Value : await _activitiesOptimisationSettings.GetEndDailyActivitiesAsync();
        }

        internal async System.Threading.Tasks.Task CopyLocationPointsAsync(DateTime fromDate, DateTime toDate)
        {
            // When nothing is stored for the source date, the target date keeps whatever it had.
            var locationPoinstDay = await _locationPointStorage.GetLocationTypePointsAsync(fromDate);
            if (locationPoinstDay != null)
                await SetLocationPointsAsync(toDate, locationPoinstDay.Item1, locationPoinstDay.Item2);
        }

        /// <summary>
        /// Public entry that only records a day start in LocationPointStorage; it is unrelated to
        /// the private overload that builds a start point.
        /// </summary>
        internal async System.Threading.Tasks.Task SetStartDayAsync(DateTime dateTime)
        {
            await _locationPointStorage.SetStartDayAsync(dateTime);
        }

        private async System.Threading.Tasks.Task<Tuple<DateTime, List<Activity>>> SetDayAsync(User user, List<Activity> allActivities, Activity firstActivity)
        {
            var activitiesForDay = new List<Activity>();
            // The calendar day can differ from the start's date when the user's day window is
            // shifted. Example: if the 12th's window opens at 05:00, an activity at 02:00 on the
            // 12th belongs to the 11th. Only one step back or forward is tried.
            var calendaDay = firstActivity.Start.Date;
            var startEndDay = CalendarDateStorage.Instance.GetDayTime(user, calendaDay, calendaDay);
            if (startEndDay.Item1 > firstActivity.Start)
            {
                calendaDay = firstActivity.Start.Date.AddDays(-1);
                startEndDay = CalendarDateStorage.Instance.GetDayTime(user, calendaDay, calendaDay);
            }
            else if (startEndDay.Item2 < firstActivity.Start)
            {
                calendaDay = firstActivity.Start.Date.AddDays(1);
                startEndDay = CalendarDateStorage.Instance.GetDayTime(user, calendaDay, calendaDay);
            }
            // Collects every qualifying activity inside the day window from the hidden-filtered
            // list, not just those already processed. Travel-time lookups therefore see the whole
            // day.
            foreach (Activity activity in allActivities.Where(x => x.Start >= startEndDay.Item1 && x.Start <= startEndDay.Item2).OrderBy(x => x.Start).ToList())
            {
                if (await IsActivityForTravelTimeAsync(user, activity))
                    activitiesForDay.Add(activity);
            }
            return new Tuple<DateTime, List<Activity>>(calendaDay, activitiesForDay);
        }

        private async System.Threading.Tasks.Task<LocationPoint> SetStartDayAsync(DateTime calendarDay, List<ICalendarItem> result, Activity locationActivity, List<Activity> activitiesForDay, CalendarLocationPoints calendarLocationPoints)
        {
            LocationPoint locationPoint = null;
            // A Home start needs at least one activity that day. Depot and Current starts are
            // always added, while Customer adds nothing and returns null.
            if ((activitiesForDay.Count > 0 && calendarLocationPoints.StartLocationTypePoint.Equals(LocationTypePoint.Home)) ||
                calendarLocationPoints.StartLocationTypePoint.Equals(LocationTypePoint.Depot) ||
                calendarLocationPoints.StartLocationTypePoint.Equals(LocationTypePoint.Current))
            {
                var travelTimeData = await GetTravelTimeActivity(activitiesForDay, locationActivity.ActivityInternalId ?? 0, calendarLocationPoints.StartPointGeographicCoordinates, calendarLocationPoints.EndPointGeographicCoordinates);
                var defaultTravelTime = travelTimeData?.TravelTimeToActivity ?? new TimeSpan(0, TravelTimeDuration, 0);
                var locationActivityStart = locationActivity.Start.Subtract(defaultTravelTime);
                // The current activity has not been added yet, so this finds an earlier
                // non-qualifying activity of the same day. An earlier start there moves the point
                // before it.
                var frmAct = result.FirstOrDefault(x => x.CalendarDate.Equals(calendarDay) && x.CalendarItemType.Equals(CalendarItemType.Activity)) as Activity;
                if (frmAct != null)
                {
                    if (frmAct.Start < locationActivityStart)
                        locationActivityStart = frmAct.Start;
                }
                // Example: activity at 09:00 with 20 minutes of travel gives a point from 08:10 to
                // 08:40. GetTravelTimeAsync then fills 08:40 to 09:00.
                locationPoint = new LocationPoint(locationActivityStart.AddMinutes(-StartAndEnpPointDuration), locationActivityStart, calendarDay, calendarLocationPoints.StartLocationTypePoint);
                // Inserting before that earlier activity keeps the list in time order; otherwise
                // the point is appended just before the current activity.
                var index = result.IndexOf(frmAct);
                if (index > -1)
                    result.Insert(index, locationPoint);
                else
                    result.Add(locationPoint);
            }
            return locationPoint;
        }

        private async System.Threading.Tasks.Task SetEndDayAsync(DateTime calendarDay, List<ICalendarItem> result, DateTime lastItemEnd, List<Activity> activitiesForDay, CalendarLocationPoints calendarLocationPoints, bool hiddingActivities)
        {
            var addItem = calendarLocationPoints.EndLocationTypePoint.Equals(LocationTypePoint.Home) || calendarLocationPoints.EndLocationTypePoint.Equals(LocationTypePoint.Depot);
            if (addItem)
                addItem = !hiddingActivities || (hiddingActivities && !(await HiddenTripItemStorage.Instance.IsHiddenEndPointAsync()));
            if (addItem)
            {
                TravelTimeData travelTimeData;
                if (activitiesForDay.Count > 0)
                    travelTimeData = await GetTravelTimeActivity(activitiesForDay, -2, calendarLocationPoints.StartPointGeographicCoordinates, calendarLocationPoints.EndPointGeographicCoordinates);
                else
                    travelTimeData = await _travelTimeStorage.GetTravelTimeDataAsync(calendarDay, calendarLocationPoints.StartPointGeographicCoordinates, calendarLocationPoints.EndPointGeographicCoordinates);
                var defaultTravelTime = travelTimeData?.TravelTimeToActivity ?? new TimeSpan(0, TravelTimeDuration, 0);
                // Travel starts at the last qualifying activity's end. Example: end 16:00 and 25
                // minutes gives travel 16:00 to 16:25 and a point 16:25 to 16:55.
                var end = lastItemEnd.Add(defaultTravelTime);
                var travelTimeStart = end.Subtract(defaultTravelTime);
                if (lastItemEnd > travelTimeStart)
                    travelTimeStart = lastItemEnd;
                if (travelTimeStart > end)
                    travelTimeStart = end;
                var lastAct = result.LastOrDefault(x => x.CalendarDate.Equals(calendarDay) && x.CalendarItemType.Equals(CalendarItemType.Activity)) as Activity;
                if (lastAct != null)
                {
                    // A later-ending activity of that day pushes the whole block back. If it ends
                    // at 17:00, travel becomes 16:35 to 17:00 and the point 17:00 to 17:30.
                    if (lastAct.End > end)
                    {
                        end = lastAct.End;
                        travelTimeStart = end.Subtract(defaultTravelTime);
                    }
                }
                LocationPoint locationPoint = new LocationPoint(end, end.AddMinutes(StartAndEnpPointDuration), calendarDay, calendarLocationPoints.EndLocationTypePoint);
                TravelTime travelTime = new TravelTime(travelTimeStart, end, calendarDay, travelTimeData, locationPoint);
                // Both items are appended, so this must run before the next day's items are added.
                result.Add(travelTime);
                result.Add(locationPoint);
            }
        }

        private async System.Threading.Tasks.Task<TravelTime> GetTravelTimeAsync(DateTime calendarDate, Activity activity, Activity lastActivity, List<Activity> activitiesForDay, CalendarLocationPoints calendarLocationPoints)
        {
            // The storage receives a copy rather than the shared day list.
            var activitiesForDayCopy = activitiesForDay.ToList();
            var travelTimeData = await GetTravelTimeActivity(activitiesForDayCopy, activity.ActivityInternalId ?? 0, calendarLocationPoints.StartPointGeographicCoordinates, calendarLocationPoints.EndPointGeographicCoordinates);
            var defaultTravelTime = travelTimeData?.TravelTimeToActivity ?? new TimeSpan(0, TravelTimeDuration, 0);
            // Travel is not allowed to start on the previous date. For an activity at 00:20 with
            // 30 minutes, the start is clamped to midnight.
            DateTime? startTravelTime = activity.Start.Subtract(defaultTravelTime).Date == activity.Start.Date ? activity.Start.Subtract(defaultTravelTime) : activity.Start.Date;
            if (lastActivity != null)
            {
                // Travel is shortened so it does not overlap the previous activity on the same
                // date. Example: previous ends 10:50, next starts 11:00, travel 30 gives 10:50 to
                // 11:00.
                if (lastActivity.Start.Date == startTravelTime.Value.Date && lastActivity.End > startTravelTime.Value)
                    startTravelTime = lastActivity.End;
            }
            // If the previous activity ends after this one starts, travel collapses to zero length
            // at the activity's start.
            if (startTravelTime > activity.Start)
                startTravelTime = activity.Start;
            return new TravelTime(startTravelTime.Value, activity.Start, calendarDate, travelTimeData, activity);
        }

        /// <summary>
        /// Static, so the main loop and SetDayAsync apply the same filter when building each day's
        /// activity list.
        /// </summary>
        internal static async System.Threading.Tasks.Task<bool> IsActivityForTravelTimeAsync(User user, Activity activity)
        {
            var activityForTravelTime = false;
            if (activity.RelatedEntity.Equals(RelatedEntity.Customer))
            {
                var activityType = await activity.GetTypeAsync();
                var currentTrip = ApplicationSessionContext.Instance.CurrentTrip;
                // Uses the running trip's calendar date when a trip exists, so earlier activities
                // of a multi-day trip still qualify.
                var calendarDate = currentTrip != null ? currentTrip.CalendarDate : CalendarDateStorage.Instance.GetCalendarDate(user, CurrentDateTime.Instance.Get());
                // An activity qualifies only if it is a customer activity, is not cancelled, has a
                // type with the Dispatching flag, and is dated no earlier than the running trip's date,
                // or today's calendar date when there is no trip.
                activityForTravelTime = activity.Status != ActivityStatus.Cancelled && activityType != null && activityType.Flags.IsSet(ActivityTypeFlags.Dispatching) && activity.CalendarDate >= calendarDate;
            }
            return activityForTravelTime;
        }

        internal async System.Threading.Tasks.Task<CalendarLocationPoints> GetCalendarLocationPointsAsync(bool dbActivities, DateTime date, Tuple<LocationTypePoint, LocationTypePoint> defaultStartAndEndLocationTypePoint, bool startPointIsCurrentLocation)
        {
            CalendarLocationPoints result;
            // The else branch only uses Customer and Current types, so for another user no home or
            // depot point is built.
            if (dbActivities && await _activitiesOptimisationSettings.GetUseTravelTimesAsync())
            {
                LocationTypePoint startLocationTypePoint;
                if (startPointIsCurrentLocation)
                    startLocationTypePoint = LocationTypePoint.Current;
                else
                    startLocationTypePoint = defaultStartAndEndLocationTypePoint != null ? defaultStartAndEndLocationTypePoint.Item1 : await GetStartLocationPointsAsync(date);

                // Current reads the device position from the session; the end can never be
                // Current, so it only uses the Home and Depot lookups.
                var startPointGeographicCoordinates = startLocationTypePoint.Equals(LocationTypePoint.Current) ? await ApplicationSessionContext.Instance.GetCurrentGeographicCoordinatesAsync() : await GetGeographicCoordinatesAsync(startLocationTypePoint);
                var endLocationTypePoint = defaultStartAndEndLocationTypePoint != null ? defaultStartAndEndLocationTypePoint.Item2 : await GetEndLocationPointsAsync(date);
                var endPointGeographicCoordinates = await GetGeographicCoordinatesAsync(endLocationTypePoint);
                // Home, Depot and Current types get an empty coordinates object when none are
                // known, while other types keep null.
                result = new CalendarLocationPoints(startLocationTypePoint, startPointGeographicCoordinates ?? ((startLocationTypePoint.Equals(LocationTypePoint.Home) || startLocationTypePoint.Equals(LocationTypePoint.Depot) || startLocationTypePoint.Equals(LocationTypePoint.Current)) ? new GeographicCoordinates() : null),
                    endLocationTypePoint, endPointGeographicCoordinates ?? ((endLocationTypePoint.Equals(LocationTypePoint.Home) || endLocationTypePoint.Equals(LocationTypePoint.Depot)) ? new GeographicCoordinates() : null));
            }
            else
            {
                if (startPointIsCurrentLocation)
                    result = new CalendarLocationPoints(LocationTypePoint.Current, null, LocationTypePoint.Customer, null);
                else
                    result = new CalendarLocationPoints(LocationTypePoint.Customer, null, LocationTypePoint.Customer, null);
            }
            return result;
        }

        private async System.Threading.Tasks.Task<List<ICalendarItem>> AddStartAndEndPointsWithoutTravelTimeActivitiesAsync(User user, List<ICalendarItem> calendarItems, Tuple<LocationTypePoint, LocationTypePoint> defaultStartAndEndLocationTypePoint, bool startPointIsCurrentLocation, DateTime? dateForStartAndEndPointsWithoutTravelTime, bool hiddingActivities)
        {
            // Only applies when a date is given and the start is the current location. Even then,
            // the user must have at least one location-type activity in that day's window.
            if (dateForStartAndEndPointsWithoutTravelTime != null && startPointIsCurrentLocation)
            {
                var locationActivitiesForToday = await GetLocationActivities(dateForStartAndEndPointsWithoutTravelTime.Value);
                if (locationActivitiesForToday.Any())
                {
                    // Passing true makes the start type Current in both branches of
                    // GetCalendarLocationPointsAsync.
                    var calendarLocationPoints = await GetCalendarLocationPointsAsync(user.Equals(ApplicationSessionContext.Instance.CurrentUser), dateForStartAndEndPointsWithoutTravelTime.Value, defaultStartAndEndLocationTypePoint, true);
                    var current = CurrentDateTime.Instance.Get();
                    // The start point runs from now for 30 minutes and goes to the head of the
                    // list. The end travel then starts when this point ends.
                    LocationPoint locationPoint = new LocationPoint(current, current.AddMinutes(StartAndEnpPointDuration), dateForStartAndEndPointsWithoutTravelTime.Value, calendarLocationPoints.StartLocationTypePoint);
                    calendarItems.Insert(0, locationPoint);
                    // An empty activity list makes SetEndDayAsync look up travel by date and
                    // coordinates instead of by activity.
                    await SetEndDayAsync(dateForStartAndEndPointsWithoutTravelTime.Value, calendarItems, locationPoint.End, new List<Activity>(), calendarLocationPoints, hiddingActivities);
                }
            }
            return calendarItems;
        }

        private async System.Threading.Tasks.Task<List<Activity>> GetLocationActivities(DateTime date)
        {
            var result = new List<Activity>();
            List<Activity> activities = new List<Activity>();
            var startEndDay = CalendarDateStorage.Instance.GetDayTime(ApplicationSessionContext.Instance.CurrentUser, date.Date, date.Date);
            // The business-layer load runs through CustomTaskScheduler and fills the captured
            // list, which is read only after the await.
            await CustomTaskScheduler.Schedule(() =>
            {
                Ixritec.BusinessLayer.Activities.ActivityCollection activityCollection = new Ixritec.BusinessLayer.Activities.ActivityCollection(ApplicationSessionContext.Instance.CurrentUser.BlUser);
                Ixritec.BusinessLayer.Activities.ActivityCollectionFilterBuilder filter = new Ixritec.BusinessLayer.Activities.ActivityCollectionFilterBuilder();
                filter.FilterActivitiesWitihinTimeSpan(startEndDay.Item1, startEndDay.Item2);
                filter.FilterActivitiesForUser(ApplicationSessionContext.Instance.CurrentUser.BlUser);
                activityCollection.LoadItems(filter);
                activities.AddRange(activityCollection.Select(activity => _activityFactory.CreateActivity(activity, ApplicationSessionContext.Instance.CurrentUser)));
            });
            foreach (var activity in activities)
            {
                var activityType = await activity.GetTypeAsync();
                // Activities whose type cannot be resolved are skipped rather than counted as
                // location activities.
                if (activityType != null)
                    if (activityType.IsLocation)
                        result.Add(activity);
            }
            return result;
        }

        private bool IsNewDayAsync(User user, DateTime calendaDay, DateTime activityTime)
        {
            var startEndDay = CalendarDateStorage.Instance.GetDayTime(user, calendaDay, calendaDay);
            // Only the end of the current day's window is checked, because activities arrive in
            // ascending start order.
            return startEndDay.Item2 < activityTime;
        }

        private async System.Threading.Tasks.Task<TravelTimeData> GetTravelTimeActivity(List<Activity> activities, int activityInternlId, GeographicCoordinates startPointGeographicCoordinates,
            GeographicCoordinates endPointGeographicCoordinates)
        {
            // All travel lookups go through this wrapper, with an activity's internal id, 0 when
            // it has none, or -2 for the end of the day.
            return await _travelTimeStorage.GetTravelTimeDataAsync(activityInternlId, activities, startPointGeographicCoordinates, endPointGeographicCoordinates);
        }
    }
}
