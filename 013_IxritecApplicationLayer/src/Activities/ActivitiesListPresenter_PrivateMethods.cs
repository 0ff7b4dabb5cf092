/*
 * Loads, merges, schedules and stores activities for the presenter. Queries use three sources:
 * business-layer activities for the current user loaded through filters on CustomTaskScheduler,
 * service activities filtered from the in-memory per-user lists, and calendar activities;
 * GetActivitiesPrivateAsync merges them, and GetCalendarItemsPrivateAsync either hands them to the
 * calendar presenter, which adds travel times and location points and fills the per-day cache, or
 * returns them plain. Planning and reordering chain start and end times from a start point, travel
 * times and durations, then save each activity through the business layer or the planning web
 * service. Deleting, swapping and start-day changes finish by rebuilding the affected cached days.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Activities;
using Ixritec.ApplicationLayer.Activities.ActivityCalendarPlanningService;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Gamification;
using Ixritec.ApplicationLayer.Gamification.JsonSerializableData;
using Ixritec.ApplicationLayer.Recommendations;
using Ixritec.ApplicationLayer.Users;
using Ixritec.BusinessLayer.Activities;

namespace Ixritec.ApplicationLayer.Activities
{
    public partial class ActivitiesListPresenter
    {
        /// <summary>
        /// Turns a calendar day into the current user's real start and end times (the tuple's Item1
        /// and Item2) and loads that user's stored activities in it.
        /// </summary>
        private async Task<List<Activity>> GetDbActivitiesForDate(DateTime day, ActivityStatus[] statuses,
            Func<Activity, bool, DateTime?, Task> activityChanged)
        {
            var dayTime = CalendarDateStorage.Instance.GetDayTime(ApplicationSessionContext.Instance.CurrentUser, day, day);
            return await GetActivitiesForDateRangeAsync(dayTime.Item1, dayTime.Item2, statuses, activityChanged);
        }

        /// <summary>
        /// Loads into a new ActivityCollection, so _loadedActivityCollection keeps its contents. An
        /// empty statuses array adds no status filter here, while GetDbActivitiesPrivateAsync
        /// always applies one.
        /// </summary>
        private async Task<List<Activity>> GetActivitiesForDateRangeAsync(DateTime startTime, DateTime endTime, ActivityStatus[] statuses,
            Func<Activity, bool, DateTime?, Task> activityChanged)
        {
            var result = new List<Activity>();
            var filter = new ActivityCollectionFilterBuilder();
            filter.FilterActivitiesWitihinTimeSpan(startTime, endTime);
            if (statuses.Length > 0)
            {
                filter.FilterActivitiesWithStatuses(ToBlContractActivityStatusCollection(statuses));
            }
            filter.FilterActivitiesForUser(ApplicationSessionContext.Instance.CurrentUser.BlUser);

            // The list is filled inside the scheduled delegate and only read once the await has
            // completed.
            await CustomTaskScheduler.Schedule(() =>
            {
                var bl = new ActivityCollection(ApplicationSessionContext.Instance.CurrentUser.BlUser);
                bl.LoadItems(filter);

                result.AddRange(bl.Select(x =>
                    _activityFactory.CreateActivity(x, ApplicationSessionContext.Instance.CurrentUser, _deleteActivityFromPlannedActivityToFuture,
                        activityChanged)));
            }).ConfigureAwait(false);
            return result;
        }

        /// <summary>
        /// Database and calendar activities use start and end; service activities use startService
        /// and endService, which public callers compute with a null user. A range not overlapping
        /// the window throws ArgumentException. The merged list is sorted again because each source
        /// was sorted on its own.
        /// </summary>
        private async Task<CollectionPresenter<Activity>> GetActivitiesPrivateAsync(DateTime start, DateTime end, DateTime startService, DateTime endService, 
            Func<Activity, bool, DateTime?, Task> activityChanged, bool itemsForCalendar = false)
        {
            if (_start > end || _end < start)
            {
                throw new ArgumentException();
            }
            var activities = new List<Activity>();
            activities.AddRange(await GetDbActivitiesPrivateAsync(start, end, activityChanged, itemsForCalendar).ConfigureAwait(false));

            foreach (var activityService in await GetServiceActivitiesPrivateAsync(startService, endService, activityChanged, itemsForCalendar).ConfigureAwait(false))
            {
                activities.AddRange(activityService.Value);
            }

            activities.AddRange(await GetCalendarActivitiesPrivateAsync(start, end, itemsForCalendar).ConfigureAwait(false));

            return new CollectionPresenter<Activity>(SortingActivities(activities));
        }

        /// <summary>
        /// itemsForCalendar selects the multi-day filter; otherwise the activities-within-time-span
        /// filter is used. The shared _loadedActivityCollection is reloaded in place with the new
        /// filter. Count is recomputed only for a query over the whole window, so a narrower load
        /// does not set Count to a partial figure.
        /// </summary>
        private async Task<List<Activity>> GetDbActivitiesPrivateAsync(DateTime start, DateTime end, 
            Func<Activity, bool, DateTime?, Task> activityChanged, bool itemsForCalendar = false)
        {
            List<Activity> result = new List<Activity>();
            if (_start > end || _end < start)
            {
                throw new ArgumentException();
            }
            
            await CustomTaskScheduler.Schedule(() =>
            {
                var activities = new List<Activity>();
                
                // Without a loaded collection (a subordinate view) the result is an empty list.
                if (_loadedActivityCollection != null)
                {
                    var filter = new ActivityCollectionFilterBuilder();
                    if (itemsForCalendar)
                    {
                        filter.FilterMultidaysActivitiesWitihinTimeSpan(start, end);
                    }
                    else
                    {
                        filter.FilterActivitiesWitihinTimeSpan(start, end);
                    }
                    
                    filter.FilterActivitiesWithStatuses(ToBlContractActivityStatusCollection(_statuses));
                    filter.FilterActivitiesForUser(ApplicationSessionContext.Instance.CurrentUser.BlUser);

                    _loadedActivityCollection.LoadItems(filter);

                    activities.AddRange(_loadedActivityCollection.Select(activity =>
                        _activityFactory.CreateActivity(activity, ApplicationSessionContext.Instance.CurrentUser, _deleteActivityFromPlannedActivityToFuture,
                            activityChanged)));
                    if (start.Equals(_start) && end.Equals(_end))
                    {
                        SetCount();
                    }
                }

                result = SortingActivities(activities);
            }).ConfigureAwait(false);
            return result;
        }

        /// <summary>
        /// itemsForCalendar keeps activities overlapping the range (Start &lt;= end and End &gt;=
        /// start); otherwise only those starting inside it. E.g. an activity from 23:00 to 01:00
        /// queried for the following day passes only the overlap test. Every user in the service
        /// lists gets an entry, empty when nothing matches.
        /// </summary>
        private async Task<Dictionary<User, List<Activity>>> GetServiceActivitiesPrivateAsync(DateTime start, DateTime end, 
            Func<Activity, bool, DateTime?, Task> activityChanged, bool itemsForCalendar = false)
        {
            var result = new Dictionary<User, List<Activity>>();
            if (_start > end || _end < start)
            {
                throw new ArgumentException();
            }

            await CustomTaskScheduler.Schedule(() =>
            {
                if (_activitiesFromService.Any())
                {
                    foreach (var activities in _activitiesFromService)
                    {
                        var filter = new List<Activity>();
                        List<Activity> activitiesFromService;
                        if (itemsForCalendar)
                        {
                            activitiesFromService = activities.Value.Where(x => x.Start <= end && x.End >= start).ToList();
                        }
                        else
                        {
                            activitiesFromService = activities.Value.Where(x => x.Start >= start && x.Start <= end).ToList();
                        }
                        foreach (var activityFromService in activitiesFromService)
                        {
                            if (activityFromService.RelatedEntity.Equals(RelatedEntity.Customer))
                            {
                                ((CustomerActivity)activityFromService).SetActivityChanged(activityChanged);
                            }
                            filter.Add(activityFromService);
                        }
                        result.Add(activities.Key, SortingActivities(filter));
                    }
                }
            }).ConfigureAwait(false);
            return result;
        }

        /// <summary>
        /// Applies the same overlap or starts-within test as the service lists to the in-memory
        /// calendar activities.
        /// </summary>
        private async Task<List<Activity>> GetCalendarActivitiesPrivateAsync(DateTime start, DateTime end, bool itemsForCalendar = false)
        {
            List<Activity> result = new List<Activity>();
            if (_start > end || _end < start)
            {
                throw new ArgumentException();
            }

            await CustomTaskScheduler.Schedule(() =>
            {
                var activities = new List<Activity>();
                if (_calendarActivites.Any())
                {
                    if (itemsForCalendar)
                    {
                        activities.AddRange(_calendarActivites.Where(x => x.Start <= end && x.End >= start));
                    }
                    else
                    {
                        activities.AddRange(_calendarActivites.Where(x => x.Start >= start && x.Start <= end));
                    }
                }

                result = SortingActivities(activities);
            }).ConfigureAwait(false);
            return result;
        }

        /// <summary>
        /// Orders by start; ties go by internal id, with external calendar entries placed last
        /// through int.MaxValue. E.g. at 09:00, id 5 comes before an external entry; a null id
        /// sorts before any number.
        /// </summary>
        private List<Activity> SortingActivities(List<Activity> activities)
        {
            return activities
                .OrderBy(x => x.Start)
                .ThenBy(x => x.SourceType != ActivitySourceType.ExternalCalendar ? x.ActivityInternalId : int.MaxValue)
                .ToList();
        }

        private bool IsCurrentUser()
        {
            // Only the current user's view has a loaded collection, so its presence decides this.
            return _loadedActivityCollection != null;
        }

        /// <summary>
        /// Drops seconds and below: 14:37:52 becomes 14:37:00.
        /// </summary>
        private TimeSpan GetNowTimeSpan()
        {
            var now = CurrentDateTime.Instance.Get().TimeOfDay;
            return new TimeSpan(now.Hours, now.Minutes, 0);
        }

        /// <summary>
        /// Today's date plus the current time cut to whole minutes, e.g. 14:37:52 gives today
        /// 14:37.
        /// </summary>
        private DateTime GetNowTime()
        {
            var time = CurrentDateTime.Instance.Get().TimeOfDay;
            var nowTime = new TimeSpan(time.Hours, time.Minutes, 0);
            return CurrentDateTime.Instance.Get().Date.Add(nowTime);
            
        }

        private DateTime GetTimeForDay(User user, DateTime day)
        {
            // The user's configured start of the day is added to the day's date, e.g. 08:00 on
            // that date.
            var startTime = CalendarDateStorage.Instance.GetStartDay(user, day);
            return day.Date.Add(startTime); ;
        }

        /// <summary>
        /// Moves a subordinate activity by addDays while keeping its length: 09:00 to 10:30 is 5400
        /// seconds, so shifting by 2 days gives 09:00 to 10:30 two days later. The new times are
        /// written into the wrapper, which is serialised to XML and saved through the service.
        /// </summary>
        private async Task RescheduleServiceActivityAsync(CustomerActivity customerActivity, double addDays)
        {
            // Client and token are created once and shared by all later reschedules.
            if (_webServiceClient == null)
            {
                _webServiceClient = new ActivityCalendarPlanningWebServiceClient(ApplicationSessionContext.Instance.ServerBasePath);
                _token = await ApplicationSessionContext.Instance.TokenStorage.GetTokenAsync();
            }

            var customerActivityWrapper = customerActivity.CustomerActivityWrapper;

            var newStartTime = customerActivity.Start.AddDays(addDays);
            var duration = customerActivity.End.Subtract(customerActivity.Start).TotalSeconds;

            await customerActivityWrapper.SetStartDateAsync(newStartTime).ConfigureAwait(false);
            await customerActivityWrapper.SetEndDateAsync(newStartTime.AddSeconds(duration)).ConfigureAwait(false);

            var xmlString = await ((CustomerActivityFromService)customerActivityWrapper).GetXmlString().ConfigureAwait(false);

            await _webServiceClient.SaveActivity(_token.SessionId, xmlString).ConfigureAwait(false);
        }

        /// <summary>
        /// Rebuilds the cache for every calendar day the swapped activities now fall on. Groups on
        /// the source or destination day use the swapped activities directly. Any other day an
        /// activity lands on is reloaded from the current user's stored activities first. A source
        /// or destination day that received no activity is rebuilt with an empty list so its old
        /// travel times and location points are dropped. The moved activities are finally cleared
        /// from the hidden trip storage.
        /// </summary>
        private async Task FinalizedSwapDaysAsync(User user, DateTime sourceCalendarDate, DateTime destinationCalendarDate,
            List<Activity> activities)
        {
            var sourceRefresh = false;
            var destinationRefresh = false;

            foreach (var grouping in activities.GroupBy(GetCalendarItemStart))
            {
                if (grouping.Key.Date.Equals(sourceCalendarDate.Date))
                {
                    sourceRefresh = true;
                    await RefreshCacheCalendarItemsForDay(user, grouping.Key, grouping.ToList()).ConfigureAwait(false);
                }
                else if (grouping.Key.Date.Equals(destinationCalendarDate.Date))
                {
                    destinationRefresh = true;
                    await RefreshCacheCalendarItemsForDay(user, grouping.Key, grouping.ToList()).ConfigureAwait(false);
                }
                else
                {
                    var startEndDay = CalendarDateStorage.Instance.GetDayTime(user, grouping.Key, grouping.Key);
                    var activitiesForDateRange = await GetActivitiesForDateRangeAsync(startEndDay.Item1, startEndDay.Item2, _statuses, RefreshCacheCalendarItems).ConfigureAwait(false);
                    await RefreshCacheCalendarItemsForDay(user, grouping.Key, activitiesForDateRange).ConfigureAwait(false);
                }
            }

            if (!sourceRefresh)
            {
                await RefreshCacheCalendarItemsForDay(user, sourceCalendarDate, new List<Activity>()).ConfigureAwait(false);
            }

            if (!destinationRefresh)
            {
                await RefreshCacheCalendarItemsForDay(user, destinationCalendarDate, new List<Activity>()).ConfigureAwait(false);
            }

            await HiddenTripItemStorage.Instance.DeleteHiddenActivitiesAsync(activities).ConfigureAwait(false);
        }

        /// <summary>
        /// Both overloads only add the activity to the loaded collection and set its fields; the
        /// caller saves it. Count is recomputed right after the add.
        /// </summary>
        private Ixritec.BusinessLayer.Activities.NonCustomerActivity AddNonCustomerActivityBl(string description,
            CodelistItem activityType, DateTime startActivity, DateTime endActivity)
        {
            if (_loadedActivityCollection == null)
            {
                throw new InvalidOperationException();
            }

            var activity = _loadedActivityCollection.AddActivity();
            SetCount();
            activity.Start = startActivity;
            activity.End = endActivity;
            activity.Description = description;
            activity.Type = activityType?.BlCodelistItem;
            return activity;
        }

        /// <summary>
        /// Takes an internal id, so the local record can share the id returned by the planning
        /// service.
        /// </summary>
        private Ixritec.BusinessLayer.Activities.NonCustomerActivity AddNonCustomerActivityBl(int activityInternalId, string description,
            CodelistItem activityType, DateTime startActivity, DateTime endActivity)
        {
            if (_loadedActivityCollection == null)
            {
                throw new InvalidOperationException();
            }

            var activity = _loadedActivityCollection.AddActivity(activityInternalId);
            SetCount();
            activity.Start = startActivity;
            activity.End = endActivity;
            activity.Description = description;
            activity.Type = activityType?.BlCodelistItem;
            return activity;
        }

        /// <summary>
        /// Loads one calendar day (midnight to its last tick) through a separate
        /// ActivitiesListPresenter; the third argument is false only when the user is a subordinate
        /// source, and the subordinate sequence then holds just that user. The result is true only
        /// when the day has at least one activity, every one is Scheduled, and none is a multi-user
        /// non-customer event; an empty day gives false.
        /// </summary>
        private async Task<RequestActivityServiceResult<bool>> AreOnlyScheduledActivityForDayAsync(User user, DateTime sourceDate)
        {
            var result = true;
            var presenter = new ActivitiesPresenter();

            var requestResult = await presenter.GetActivitiesListPresenterAsync(
                sourceDate.Date,
                sourceDate.Date.AddDays(1).AddTicks(-1),
                !(user is ActivitySubordinateSource),
                new[] { user }.OfType<ActivitySubordinateSource>(),
                new ActivityExternalCalendarSource[0],
                Array.Empty<ActivityStatus>()).ConfigureAwait(false);

            var activities = (await requestResult.Value.GetAllActivitiesAsync().ConfigureAwait(false))
                .Where(x => x.CalendarDate.Date == sourceDate.Date).ToList();

            if (activities.Any())
            {
                foreach (var activity in activities)
                {
                    if (activity.Status != ActivityStatus.Scheduled)
                    {
                        result = false;
                        break;
                    }

                    if (activity.RelatedEntity == RelatedEntity.None &&
                        await ((NonCustomerActivity)activity).GetIsMultiUserEventAsync().ConfigureAwait(false))
                    {
                        result = false;
                        break;
                    }
                }
            }
            else
            {
                result = false;
            }

            // The request status of the nested load is passed on with the answer.
            return new RequestActivityServiceResult<bool>(result, requestResult.Type);
        }

        /// <summary>
        /// Scans from the later of the week's first day and today up to the week's last day,
        /// skipping day itself, and stops at the first day holding only scheduled activities. E.g.
        /// for a Wednesday with today Tuesday and a Monday-to-Sunday week, Tuesday and then
        /// Thursday to Sunday are checked.
        /// </summary>
        private async Task<bool> ExistAnyAvailableDestinationForSwapAsync(User user, DateTime day)
        {
            var destinationWeek = new Week(day.Date);
            var destinationDay = destinationWeek.StartDayOfWeek <= DateTime.Now.Date
                ? DateTime.Now.Date
                : destinationWeek.StartDayOfWeek;

            var result = false;
            while (destinationDay <= destinationWeek.EndDayOfWeek)
            {
                if (destinationDay != day.Date &&
                    (await AreOnlyScheduledActivityForDayAsync(user, destinationDay).ConfigureAwait(false)).Value)
                {
                    result = true;
                    break;
                }

                destinationDay = destinationDay.AddDays(1);
            }

            return result;
        }

        /// <summary>
        /// Loads the current user's activities from the earlier of the old and new day start up to
        /// the day's end. The new start is stored, the reorderable activities are chained again
        /// from the start point and changed ones saved. Each affected calendar day is then rebuilt
        /// and reported. E.g. moving the start from 08:00 to 06:00 loads from 06:00, including
        /// activities that had belonged to the previous calendar day.
        /// </summary>
        private async Task ReorderActivitesForChangeStartDayAndCurrentUserAsync(DateTime date, TimeSpan newTime)
        {
            var currentUser = ApplicationSessionContext.Instance.CurrentUser;
            var oldTime = CalendarDateStorage.Instance.GetStartDay(currentUser, date);
            var calendarDates = new List<DateTime>();

            var oldStart = date.Add(oldTime);
            var newStart = date.Add(newTime);
            var startDay = oldStart < newStart ? oldStart : newStart;
            var endDay = CalendarDateStorage.Instance.GetDayTime(currentUser, date, date).Item2;

            var dayActivities = await GetActivitiesForDateRangeAsync(startDay, endDay, _statuses, RefreshCacheCalendarItems).ConfigureAwait(false);
            calendarDates.Add(date);

            var startTime = CalendarDateStorage.Instance.GetCalendarDate(currentUser, _start);
            // Activities counted on another calendar date (not before the window's first one) have
            // that date recorded before the reset, so the day they leave is rebuilt at the end.
            foreach (var activity in dayActivities.Where(x => x.CalendarDate != date && x.CalendarDate >= startTime))
            {
                if (!calendarDates.Contains(activity.CalendarDate))
                {
                    calendarDates.Add(activity.CalendarDate);
                }
                activity.ResetCalendarDate();
            }

            await _calendarPresenter.SetStartDayAsync(date.Add(newTime)).ConfigureAwait(false);

            var reorderActivities = new List<Activity>();
            foreach (var activity in dayActivities)
            {
                if (await activity.CanReorderActivityInternalAsync().ConfigureAwait(false))
                {
                    reorderActivities.Add(activity);
                }
            }

            // With the current location as start point the chain starts at the current minute of
            // today; otherwise at the stored start of the day.
            var startTimeForStartPoint = _startPointIsCurrentLocation
                ? GetNowTimeSpan()
                : CalendarDateStorage.Instance.GetStartDay(currentUser, date);

            var customersActivityDataForActivitiesDailyPlan = new List<CustomerActivityDataForActivitiesDailyPlan>();
            foreach (var activity in reorderActivities)
            {
                var customerActivityDataForActivitiesDailyPlan = new CustomerActivityDataForActivitiesDailyPlan();
                var customerActivity = activity as CustomerActivity;
                customerActivityDataForActivitiesDailyPlan.Customer = customerActivity != null
                    ? await customerActivity.GetCustomerAsync().ConfigureAwait(false)
                    : null;
                customerActivityDataForActivitiesDailyPlan.Start = activity.Start;
                customerActivityDataForActivitiesDailyPlan.End = activity.End;
                customerActivityDataForActivitiesDailyPlan.ActivityIdentificator = activity.ActivityInternalId;
                customerActivityDataForActivitiesDailyPlan.ActivityType = await activity.GetTypeAsync().ConfigureAwait(false);
                customerActivityDataForActivitiesDailyPlan.DurationInMinutes = Convert.ToInt32(activity.PlannedDuration.TotalMinutes);
                customersActivityDataForActivitiesDailyPlan.Add(customerActivityDataForActivitiesDailyPlan);
            }

            // Sorting by the existing start keeps the current order of activities when their times
            // are worked out again.
            customersActivityDataForActivitiesDailyPlan = customersActivityDataForActivitiesDailyPlan.OrderBy(x => x.Start).ToList();

            var useTravelTimes = await GetUseTravelTimesAsync().ConfigureAwait(false);
            var calendarLocationPoints = await _calendarPresenter.GetCalendarLocationPointsAsync(true, date, null, _startPointIsCurrentLocation).ConfigureAwait(false);
            if (useTravelTimes)
            {
                await SetTravelTimes(calendarLocationPoints,
                    _startPointIsCurrentLocation ? CurrentDateTime.Instance.Get().Date.Add(startTimeForStartPoint) : date.Add(startTimeForStartPoint),
                    null, customersActivityDataForActivitiesDailyPlan).ConfigureAwait(false);
            }

            // No earlier customer activity is passed, so the first activity starts from the start
            // point; endDay limits how late an activity may end.
            var result = await SaveActivitiesForReorder(useTravelTimes, calendarLocationPoints, reorderActivities,
                    customersActivityDataForActivitiesDailyPlan, null, startTimeForStartPoint,
                    _startPointIsCurrentLocation ? CurrentDateTime.Instance.Get().Date : date, endDay)
                .ConfigureAwait(false);

            await HiddenTripItemStorage.Instance.DeleteHiddenActivitiesAsync(result.Value.ToList()).ConfigureAwait(false);

            foreach (var calendarDate in calendarDates.OrderBy(x => x))
            {
                var dayTime = CalendarDateStorage.Instance.GetDayTime(currentUser, calendarDate, calendarDate);
                var activities = await GetActivitiesForDateRangeAsync(dayTime.Item1, dayTime.Item2, _statuses, RefreshCacheCalendarItems).ConfigureAwait(false);
                // withHandlers is false here, so no travel time or location point events are
                // raised; one ActivitiesChanged per date is raised instead, in date order.
                await RefreshCacheCalendarItemsForDay(currentUser, calendarDate, activities, false).ConfigureAwait(false);
                OnCalendarDateActivitiesChanged(calendarDate);
            }
        }

        /// <summary>
        /// The failed travel-time cache is cleared first, so failed lookups are tried again. With
        /// travel times on, the current user's stored and calendar activities and each service
        /// user's activities go to the calendar presenter separately, and each result is cached per
        /// user and day. With travel times off the merged activities are returned, minus hidden
        /// ones when _hiddingActivities is set, and the cache is left alone.
        /// </summary>
        private async Task<CollectionPresenter<ICalendarItem>> GetCalendarItemsPrivateAsync(DateTime startDate, DateTime endDate,
            DateTime startDateService, DateTime endDateService, bool itemsForCalendar = false)
        {
            var result = new List<ICalendarItem>();
            await TravelTimeStorage.ClearFailedTravelTimesCacheAsync().ConfigureAwait(false);

            if (_start > endDate || _end < startDate)
            {
                throw new ArgumentException();
            }

            if (await GetUseTravelTimesAsync().ConfigureAwait(false))
            {
                var activities = await GetDbActivitiesPrivateAsync(startDate, endDate, RefreshCacheCalendarItems, itemsForCalendar).ConfigureAwait(false);
                activities.AddRange(await GetCalendarActivitiesPrivateAsync(startDate, endDate, itemsForCalendar).ConfigureAwait(false));

                result.AddRange(await _calendarPresenter.GetCalendarItemsAsync(ApplicationSessionContext.Instance.CurrentUser, activities, null,
                    _startPointIsCurrentLocation, _dateForStartAndEndPointsWithoutTravelTime, _hiddingActivities, false).ConfigureAwait(false));
                SetCacheCalendarItemsForTravelTimes(ApplicationSessionContext.Instance.CurrentUser.UserInternalId, startDate, endDate, result);

                foreach (var serviceActivity in await GetServiceActivitiesPrivateAsync(startDateService, endDateService, RefreshCacheCalendarItems, itemsForCalendar).ConfigureAwait(false))
                {
                    var calendarItems = await _calendarPresenter.GetCalendarItemsAsync(serviceActivity.Key, serviceActivity.Value, null,
                        _startPointIsCurrentLocation, _dateForStartAndEndPointsWithoutTravelTime, _hiddingActivities, false).ConfigureAwait(false);
                    result.AddRange(calendarItems);
                    SetCacheCalendarItemsForTravelTimes(serviceActivity.Key.UserInternalId, startDate, endDate, calendarItems);
                }
            }
            else
            {
                var activities = await GetActivitiesPrivateAsync(startDate, endDate, startDateService, endDateService, RefreshCacheCalendarItems, itemsForCalendar).ConfigureAwait(false);
                if (_hiddingActivities)
                {
                    var hiddenActivities = await HiddenTripItemStorage.Instance.GetHiddenActivitiesAsync().ConfigureAwait(false);
                    result = activities
                        .Where(x => !hiddenActivities.Contains(x.ActivityInternalId.GetValueOrDefault()))
                        .Select<Activity, ICalendarItem>(x => x)
                        .ToList();
                }
                else
                {
                    result = activities.Select<Activity, ICalendarItem>(x => x).ToList();
                }
            }

            return new CollectionPresenter<ICalendarItem>(result);
        }

        /// <summary>
        /// Groups the items by calendar date and replaces those days in the user's cache. Every day
        /// in the range that got no items then receives an empty list, so later refreshes find an
        /// entry. E.g. a Monday-to-Wednesday range with items only on Monday leaves empty lists for
        /// Tuesday and Wednesday. Days outside the range that items fall on are cached as well.
        /// </summary>
        private void SetCacheCalendarItemsForTravelTimes(int userInternalId, DateTime startDate, DateTime endDate, List<ICalendarItem> calendarItems)
        {
            if (!_cacheCalendarItemsForTravelTimes.ContainsKey(userInternalId))
            {
                _cacheCalendarItemsForTravelTimes.Add(userInternalId, new Dictionary<DateTime, List<ICalendarItem>>());
            }

            var userCache = _cacheCalendarItemsForTravelTimes[userInternalId];
            foreach (var grouping in calendarItems.GroupBy(GetCalendarItemStart))
            {
                if (userCache.ContainsKey(grouping.Key))
                {
                    userCache.Remove(grouping.Key);
                }
                userCache.Add(grouping.Key, grouping.ToList());
            }

            for (var date = startDate.Date; date <= endDate; date = date.AddDays(1))
            {
                if (!userCache.ContainsKey(date))
                {
                    userCache.Add(date, new List<ICalendarItem>());
                }
            }
        }

        /// <summary>
        /// Gives the calendar date at midnight for the three item types; any other type yields
        /// DateTime.MinValue.
        /// </summary>
        private static DateTime GetCalendarItemStart(ICalendarItem calendarItem)
        {
            var result = DateTime.MinValue;
            switch (calendarItem.CalendarItemType)
            {
                case CalendarItemType.Activity:
                    result = ((Activity)calendarItem).CalendarDate.Date;
                    break;
                case CalendarItemType.LocationPoint:
                    result = ((LocationPoint)calendarItem).CalendarDate.Date;
                    break;
                case CalendarItemType.TravelTime:
                    result = ((TravelTime)calendarItem).CalendarDate.Date;
                    break;
            }
            return result;
        }

        private void SetCount()
        {
            // A view without a loaded collection contributes 0 from it.
            var loadedCount = _loadedActivityCollection != null ? _loadedActivityCollection.Count() : 0;
            var serviceCount = _activitiesFromService.Values.Sum(x => x.Count);
            Count = loadedCount + serviceCount + _calendarActivites.Count;
        }

        /// <summary>
        /// Converts each status by its underlying enum value; a null sequence gives an empty list.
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

        private void OnLocationPointInserted(LocationPoint locationPoint)
        {
            LocationPointInserted?.Invoke(this, locationPoint);
        }

        private void OnLocationPointRemoved(LocationPoint locationPoint)
        {
            LocationPointRemoved?.Invoke(this, locationPoint);
        }

        private void OnTravelTimeInserted(TravelTime travelTime)
        {
            TravelTimeInserted?.Invoke(this, travelTime);
        }

        private void OnTravelTimeRemoved(TravelTime travelTime)
        {
            TravelTimeRemoved?.Invoke(this, travelTime);
        }

        private void OnCalendarDateActivitiesChanged(DateTime calendarDate)
        {
            ActivitiesChanged?.Invoke(this, calendarDate);
        }

        private async Task<bool> GetUseTravelTimesAsync()
        {
            // The setting is read once per presenter and reused after that.
            if (!_activeTravelTime.HasValue)
            {
                _activeTravelTime = await _activitiesOptimisationSettings.GetUseTravelTimesAsync().ConfigureAwait(false);
            }
            return _activeTravelTime.GetValueOrDefault();
        }

        /// <summary>
        /// Fills travel times into the plan entries, then chains them. The first entry starts after
        /// the end of the day's last customer activity, or else at the start point, plus its travel
        /// time. Each later entry starts after the previous entry's end plus its travel time. E.g.
        /// start point 08:00, travel 20 minutes, duration 60: 08:20 to 09:20; next entry with
        /// travel 10: starts 09:30.
        /// </summary>
        private async Task SetNextActivityStartTime(User user, DateTime day, DateTime dateTimeForStartPoint,
            IEnumerable<CustomerActivityDataForActivitiesDailyPlan> customersActivityDataForActivitiesDailyPlan, List<Activity> todayActivities)
        {
            DateTime? lastEnd = null;

            var existingActivities = todayActivities
                .Where(x => x.RelatedEntity.Equals(RelatedEntity.Customer))
                .Select(x => (CustomerActivity)x)
                .ToArray();
            var lastCustomerActivity = (CustomerActivity)todayActivities.LastOrDefault(x => x.RelatedEntity.Equals(RelatedEntity.Customer));

            var useTravelTimes = await _activitiesOptimisationSettings.GetUseTravelTimesAsync().ConfigureAwait(false);
            var calendarLocationPoints = await _calendarPresenter.GetCalendarLocationPointsAsync(
                user.Equals(ApplicationSessionContext.Instance.CurrentUser), day, null, _startPointIsCurrentLocation).ConfigureAwait(false);

            await SetTravelTimes(calendarLocationPoints, dateTimeForStartPoint, existingActivities, customersActivityDataForActivitiesDailyPlan).ConfigureAwait(false);

            foreach (var customerActivityData in customersActivityDataForActivitiesDailyPlan)
            {
                var activityType = customerActivityData.ActivityType;
                // Without computed travel data the gap is TravelTimeDuration minutes for
                // on-location types when travel times are on, otherwise zero.
                var defaultTravelTime = useTravelTimes && activityType != null && activityType.Flags.IsSet(ActivityTypeFlags.OnLocation)
                    ? new TimeSpan(0, CalendarPresenter.TravelTimeDuration, 0)
                    : new TimeSpan(0, 0, 0);

                if (!lastEnd.HasValue)
                {
                    if (lastCustomerActivity != null)
                    {
                        customerActivityData.Start = lastCustomerActivity.End.Add(
                            customerActivityData.TravelTimeData?.TravelTimeToActivity ?? defaultTravelTime);
                    }
                    else
                    {
                        // From the start point, the default gap applies only when the day starts
                        // at home or at the depot.
                        var startTravelTime = useTravelTimes
                                              && customerActivityData.ActivityType != null
                                              && customerActivityData.ActivityType.Flags.IsSet(ActivityTypeFlags.OnLocation)
                                              && (calendarLocationPoints.StartLocationTypePoint.Equals(LocationTypePoint.Home)
                                                  || calendarLocationPoints.StartLocationTypePoint.Equals(LocationTypePoint.Depot))
                            ? new TimeSpan(0, CalendarPresenter.TravelTimeDuration, 0)
                            : new TimeSpan(0, 0, 0);

                        customerActivityData.Start = dateTimeForStartPoint.Add(
                            customerActivityData.TravelTimeData?.TravelTimeToActivity ?? startTravelTime);
                    }
                }
                else
                {
                    customerActivityData.Start = lastEnd.Value.Add(
                        customerActivityData.TravelTimeData?.TravelTimeToActivity ?? defaultTravelTime);
                }

                customerActivityData.End = customerActivityData.Start.Value.AddMinutes(customerActivityData.DurationInMinutes);
                lastEnd = customerActivityData.End;
            }
        }

        /// <summary>
        /// Does nothing when travel times are off. Entries get provisional back-to-back times
        /// without gaps, starting at the end of the last existing activity or at the start point.
        /// Entries without an id get temporary negative ids (-10, -11, -12 for the first three
        /// positions), which entries of the caller's list keep afterwards. Existing activities
        /// followed by the new entries then go to the travel-time storage with the start and end
        /// coordinates.
        /// </summary>
        private async Task SetTravelTimes(CalendarLocationPoints calendarLocationPoints, DateTime startTimeForStartPoint,
            CustomerActivity[] existingActivities, IEnumerable<CustomerActivityDataForActivitiesDailyPlan> customersActivityData)
        {
            if (!await _activitiesOptimisationSettings.GetUseTravelTimesAsync().ConfigureAwait(false))
            {
                return;
            }

            DateTime? lastEnd = null;
            var travelTimeStorage = new TravelTimeStorage();
            var lastExistingActivity = existingActivities?.LastOrDefault();
            var temporaryIdentificator = -10;

            foreach (var customerActivityData in customersActivityData)
            {
                customerActivityData.ActivityIdentificator = customerActivityData.ActivityIdentificator ?? temporaryIdentificator;
                if (!lastEnd.HasValue)
                {
                    customerActivityData.Start = lastExistingActivity != null
                        ? lastExistingActivity.End
                        : startTimeForStartPoint;
                }
                else
                {
                    customerActivityData.Start = lastEnd.Value;
                }

                customerActivityData.End = customerActivityData.Start.Value.AddMinutes(customerActivityData.DurationInMinutes);
                lastEnd = customerActivityData.End;
                // The counter moves on for every entry, including ones that already had an id, so
                // a temporary id follows the entry's position.
                temporaryIdentificator--;
            }

            var customerActivitiesData = new List<CustomerActivityDataForActivitiesDailyPlan>();
            if (existingActivities != null)
            {
                foreach (var existingActivity in existingActivities)
                {
                    var previousCustomerActivityData = new CustomerActivityDataForActivitiesDailyPlan();
                    previousCustomerActivityData.Start = existingActivity.Start;
                    previousCustomerActivityData.End = existingActivity.End;
                    previousCustomerActivityData.ActivityIdentificator = existingActivity.ActivityInternalId;
                    previousCustomerActivityData.ActivityType = await existingActivity.GetTypeAsync().ConfigureAwait(false);
                    previousCustomerActivityData.Customer = await existingActivity.GetCustomerAsync().ConfigureAwait(false);
                    previousCustomerActivityData.DurationInMinutes = Convert.ToInt32(existingActivity.PlannedDuration.TotalMinutes);
                    customerActivitiesData.Add(previousCustomerActivityData);
                }
            }

            foreach (var customerActivityData in customersActivityData)
            {
                customerActivitiesData.Add(customerActivityData);
            }

            await travelTimeStorage.SetTravelTimeToActivityForActivitiesDailyPlanAsync(
                calendarLocationPoints.StartPointGeographicCoordinates,
                calendarLocationPoints.EndPointGeographicCoordinates,
                customerActivitiesData).ConfigureAwait(false);
        }

        /// <summary>
        /// Clears the travel-time cache for the day, then adds and saves one customer activity per
        /// entry in the loaded collection on the scheduler. Each one is also wrapped into the
        /// caller's activities list and passed to the planned-activity callback. Gamification and
        /// recommendations are updated once after the loop. Each entry needs a Customer.
        /// </summary>
        private async Task AddActivitiesToDailyPlanUsingBl(DateTime day,
            IEnumerable<CustomerActivityDataForActivitiesDailyPlan> customersActivityDataForActivitiesDailyPlan, User user,
            List<CustomerActivity> activities)
        {
            await TravelTimeStorage.ClearCacheAsync(day).ConfigureAwait(false);

            foreach (var customerActivityDataForActivitiesDailyPlan in customersActivityDataForActivitiesDailyPlan)
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    var blActivity = _loadedActivityCollection.AddActivity(customerActivityDataForActivitiesDailyPlan.Customer.BlCustomer);
                    SetCount();
                    blActivity.Start = customerActivityDataForActivitiesDailyPlan.Start;
                    blActivity.End = customerActivityDataForActivitiesDailyPlan.End;
                    blActivity.Type = customerActivityDataForActivitiesDailyPlan.ActivityType?.BlCodelistItem;
                    blActivity.Save(user.BlUser);
                    var customerActivity = new CustomerActivity(blActivity, _deleteActivityFromPlannedActivityToFuture, RefreshCacheCalendarItems, null);
                    activities.Add(customerActivity);
                    _addActivityToPlannedActivityToFuture(blActivity);
                }).ConfigureAwait(false);
            }

            await GamificationManager.Instance.RecalculateObjectAsync(GameObjectType.Appointment, null).ConfigureAwait(false);
            RecommendationsDownloadManager.Instance.DownloadDocumentsInternal(user);
        }

        /// <summary>
        /// Saves each entry as XML through the planning service; an exception stops only that entry
        /// and is collected, logged as a warning and returned. The saved activities are then
        /// fetched for the start of the first entry through the start of the last and matched by
        /// returned id. The entries therefore must be non-empty and ordered by start.
        /// </summary>
        private async Task<IEnumerable<Exception>> AddActivitiesToDailyPlanUsingService(
            IEnumerable<CustomerActivityDataForActivitiesDailyPlan> customersActivityDataForActivitiesDailyPlan,
            ActivitySubordinateSource subordinate, List<CustomerActivity> activities)
        {
            var resultingExceptions = new List<Exception>();
            var serviceClient = new ActivityCalendarPlanningWebServiceClient(ApplicationSessionContext.Instance.ServerBasePath);
            var sessionId = (await ApplicationSessionContext.Instance.TokenStorage.GetTokenAsync().ConfigureAwait(false)).SessionId;
            var activityInternalIds = new List<int>();

            foreach (var customerActivityData in customersActivityDataForActivitiesDailyPlan)
            {
                var activityFromService = new CustomerActivityFromService(
                    customerActivityData.Start.GetValueOrDefault(),
                    customerActivityData.End.GetValueOrDefault(),
                    customerActivityData.Customer,
                    subordinate,
                    customerActivityData.ActivityType);
                try
                {
                    var xmlString = await activityFromService.GetXmlString().ConfigureAwait(false);
                    activityInternalIds.Add(await serviceClient.SaveActivity(sessionId, xmlString).ConfigureAwait(false));
                }
                catch (Exception exception)
                {
                    resultingExceptions.Add(exception);
                }
            }

            foreach (var exception in resultingExceptions)
            {
                await ApplicationSessionContext.Instance.Logger.LogWarningAsync(string.Format("Activity planning error {0}:", exception)).ConfigureAwait(false);
            }

            var serviceActivities = await serviceClient.GetCustomerActivities(sessionId,
                customersActivityDataForActivitiesDailyPlan.First().Start.GetValueOrDefault(),
                customersActivityDataForActivitiesDailyPlan.Last().Start.GetValueOrDefault(),
                subordinate).ConfigureAwait(false);

            foreach (var activityInternalId in activityInternalIds)
            {
                var activity = serviceActivities.FirstOrDefault(x => x.ActivityInternalId == activityInternalId);
                activity.SetActivityChanged(RefreshCacheCalendarItems);
                activities.Add(activity);
            }

            return resultingExceptions;
        }

        /// <summary>
        /// When the last activity straddles the day's end, it is pulled back to finish one second
        /// before the end, starting one duration before the end. E.g. day end 18:00, 17:30 to 18:30
        /// for 60 minutes becomes 17:00 to 17:59:59.
        /// </summary>
        private void StackLastActivityIfPartiallyOverlaps(CustomerActivityDataForActivitiesDailyPlan lastActivity, User user, DateTime day)
        {
            var endDay = CalendarDateStorage.Instance.GetDayTime(user, day, day).Item2;
            if (lastActivity.Start < endDay && lastActivity.End > endDay)
            {
                lastActivity.End = endDay.AddSeconds(-1);
                lastActivity.Start = endDay.AddMinutes(lastActivity.DurationInMinutes * -1);
            }
        }

        private bool GetPlannedActivitiesOverlapOneDay(User user, DateTime day, DateTime lastActivityEndTime)
        {
            var dayTime = CalendarDateStorage.Instance.GetDayTime(user, day, day);
            // True when the last planned end lies after the day's end, e.g. an activity that
            // starts at or after the end and so was not pulled back.
            return lastActivityEndTime > dayTime.Item2;
        }

        /// <summary>
        /// Builds one plan entry per reorderable activity. The source is placed one second after
        /// the destination's start when it moves later and one second before when it moves earlier,
        /// and the others keep their times. Sorting by start then puts it next to the destination.
        /// E.g. source 09:00 and destination 11:00 give the source 11:00:01, right after the
        /// destination.
        /// </summary>
        private async Task<List<CustomerActivityDataForActivitiesDailyPlan>> GetCustomersActivityDataForReorder(
            List<Activity> reorderActivities, CustomerActivity sourceActivity, CustomerActivity destinationActivity)
        {
            var customersActivityDataForActivitiesDailyPlan = new List<CustomerActivityDataForActivitiesDailyPlan>();
            foreach (var activity in reorderActivities)
            {
                var customerActivityDataForActivitiesDailyPlan = new CustomerActivityDataForActivitiesDailyPlan();
                var customerActivity = activity as CustomerActivity;
                customerActivityDataForActivitiesDailyPlan.Customer = customerActivity != null
                    ? await customerActivity.GetCustomerAsync().ConfigureAwait(false)
                    : null;

                if (activity.Equals(sourceActivity))
                {
                    customerActivityDataForActivitiesDailyPlan.Start = sourceActivity.Start < destinationActivity.Start
                        ? destinationActivity.Start.AddSeconds(1)
                        : destinationActivity.Start.AddSeconds(-1);
                    customerActivityDataForActivitiesDailyPlan.End = customerActivityDataForActivitiesDailyPlan.Start.Value
                        .Add(activity.Start.Subtract(activity.End));
                }
                else
                {
                    customerActivityDataForActivitiesDailyPlan.Start = activity.Start;
                    customerActivityDataForActivitiesDailyPlan.End = activity.End;
                }

                customerActivityDataForActivitiesDailyPlan.ActivityIdentificator = activity.ActivityInternalId;
                customerActivityDataForActivitiesDailyPlan.ActivityType = await activity.GetTypeAsync().ConfigureAwait(false);
                customerActivityDataForActivitiesDailyPlan.DurationInMinutes = Convert.ToInt32(activity.PlannedDuration.TotalMinutes);
                customersActivityDataForActivitiesDailyPlan.Add(customerActivityDataForActivitiesDailyPlan);
            }

            customersActivityDataForActivitiesDailyPlan = customersActivityDataForActivitiesDailyPlan.OrderBy(x => x.Start).ToList();
            return customersActivityDataForActivitiesDailyPlan;
        }

        /// <summary>
        /// Walks the entries in order, finds each activity by id, and chains start times as in
        /// SetNextActivityStartTime, except that the first entry without a preceding customer
        /// activity starts at calendarDate plus the start-point time. Only activities whose times
        /// changed are saved and returned. serviceResultType is overwritten by each save, so it
        /// reports the last one.
        /// </summary>
        private async Task<RequestActivityServiceResult<CollectionPresenter<Activity>>> SaveActivitiesForReorder(bool useTravelTimes,
            CalendarLocationPoints calendarLocationPoints, List<Activity> reorderActivities,
            List<CustomerActivityDataForActivitiesDailyPlan> customersActivityData, CustomerActivity lastCustomerActivity,
            TimeSpan newStartTimeForStartPoint, DateTime calendarDate, DateTime endTime)
        {
            var serviceResultType = RequestActivityServiceResultType.Successful;
            var result = new List<Activity>();
            DateTime? lastEnd = null;

            foreach (var customerActivityData in customersActivityData)
            {
                // First throws if no activity has the entry's id, so every entry must come from
                // reorderActivities.
                var activity = reorderActivities.First(x => x.ActivityInternalId == customerActivityData.ActivityIdentificator);

                var defaultTravelTime = useTravelTimes && customerActivityData.ActivityType != null && customerActivityData.ActivityType.Flags.IsSet(ActivityTypeFlags.OnLocation)
                    ? new TimeSpan(0, CalendarPresenter.TravelTimeDuration, 0)
                    : new TimeSpan(0, 0, 0);

                DateTime start;
                if (!lastEnd.HasValue)
                {
                    if (lastCustomerActivity != null)
                    {
                        start = lastCustomerActivity.End.Add(customerActivityData.TravelTimeData?.TravelTimeToActivity ?? defaultTravelTime);
                    }
                    else
                    {
                        var startTravelTime = useTravelTimes
                                              && customerActivityData.ActivityType != null
                                              && customerActivityData.ActivityType.Flags.IsSet(ActivityTypeFlags.OnLocation)
                                              && (calendarLocationPoints.StartLocationTypePoint.Equals(LocationTypePoint.Home)
                                                  || calendarLocationPoints.StartLocationTypePoint.Equals(LocationTypePoint.Depot))
                            ? new TimeSpan(0, CalendarPresenter.TravelTimeDuration, 0)
                            : new TimeSpan(0, 0, 0);

                        start = calendarDate + newStartTimeForStartPoint.Add(customerActivityData.TravelTimeData?.TravelTimeToActivity ?? startTravelTime);
                    }
                }
                else
                {
                    start = lastEnd.Value.Add(customerActivityData.TravelTimeData?.TravelTimeToActivity ?? defaultTravelTime);
                }

                DateTime end;
                // An activity running past endTime is pinned to end one millisecond after it. E.g.
                // endTime 18:00, start 17:30, 60 minutes: ends 18:00:00.001 and starts
                // 17:00:00.001.
                if (start.AddMinutes(customerActivityData.DurationInMinutes) > endTime)
                {
                    end = endTime.AddMilliseconds(1);
                    start = end.AddMinutes(customerActivityData.DurationInMinutes * -1);
                }
                else
                {
                    end = start.AddMinutes(customerActivityData.DurationInMinutes);
                }

                lastEnd = end;

                if (activity.Start != start || activity.End != end)
                {
                    serviceResultType = await SaveActivityAsync(activity, start, end).ConfigureAwait(false);
                    result.Add(activity);
                }
            }

            return new RequestActivityServiceResult<CollectionPresenter<Activity>>(new CollectionPresenter<Activity>(result), serviceResultType);
        }

        /// <summary>
        /// Writes the new times into the activity's editable data and saves it; for customer
        /// activities AllowedRefreshCalendar is set false first.
        /// </summary>
        private async Task<RequestActivityServiceResultType> SaveActivityAsync(Activity activity, DateTime activityStart, DateTime activityEnd)
        {
            RequestActivityServiceResultType result;
            if (activity.RelatedEntity == RelatedEntity.Customer)
            {
                var customerActivity = (CustomerActivity)activity;
                var editableData = await customerActivity.GetEditableActivityDataAsync().ConfigureAwait(false);
                editableData.AllowedRefreshCalendar = false;
                editableData.Start = activityStart;
                editableData.End = activityEnd;
                result = await customerActivity.SaveEditableActivityDataAsync(editableData).ConfigureAwait(false);
            }
            else
            {
                var nonCustomerActivity = (NonCustomerActivity)activity;
                var editableData = await nonCustomerActivity.GetEditableActivityDataAsync().ConfigureAwait(false);
                editableData.Start = activityStart;
                editableData.End = activityEnd;
                result = (await nonCustomerActivity.SaveEditableActivityDataAsync(editableData).ConfigureAwait(false)).Type;
            }
            return result;
        }

        /// <summary>
        /// Deletes the given kind of activity on one calendar day within the window. The current
        /// user's stored activities are handled first and that cached day is rebuilt with what
        /// remains. The service activities for the day, bounded with a null user, follow per user,
        /// with deleted ones also removed from the service lists. Only activities whose
        /// CanDeleteActivityAsync allows it are deleted, and all deleted ones are returned.
        /// </summary>
        private async Task<RequestActivityServiceResult<ActivityDeletingResult>> DeleteActivitiesAsync(DateTime date, RelatedEntity onlyRelatedEntity)
        {
            var deletedActivities = new List<Activity>();
            if (_start > date.Date || _end < date.Date)
            {
                throw new ArgumentException();
            }

            var dayTime = CalendarDateStorage.Instance.GetDayTime(ApplicationSessionContext.Instance.CurrentUser, date, date);
            // No change callback is wired to these activities.
            var activities = (await GetDbActivitiesPrivateAsync(dayTime.Item1, dayTime.Item2, null).ConfigureAwait(false))
                .Where(x => x.RelatedEntity.Equals(onlyRelatedEntity)).ToList();

            foreach (var activity in activities.ToList())
            {
                if ((await activity.CanDeleteActivityAsync().ConfigureAwait(false)).Result)
                {
                    await activity.DeleteActivityAsync().ConfigureAwait(false);
                    deletedActivities.Add(activity);
                    activities.Remove(activity);
                }
            }

            await RefreshCacheCalendarItemsForDay(ApplicationSessionContext.Instance.CurrentUser, date.Date, activities).ConfigureAwait(false);

            var serviceResultType = RequestActivityServiceResultType.Successful;
            dayTime = CalendarDateStorage.Instance.GetDayTime(null, date, date);
            foreach (var keyValuePair in await GetServiceActivitiesPrivateAsync(dayTime.Item1, dayTime.Item2, null).ConfigureAwait(false))
            {
                activities = keyValuePair.Value.Where(x => x.RelatedEntity.Equals(onlyRelatedEntity)).ToList();
                foreach (var activity in activities.ToList())
                {
                    if ((await activity.CanDeleteActivityAsync().ConfigureAwait(false)).Result)
                    {
                        var deleteResult = await activity.DeleteActivityAsync().ConfigureAwait(false);
                        // Keeps the first non-successful service result; later results do not
                        // replace it.
                        if (serviceResultType == RequestActivityServiceResultType.Successful)
                        {
                            serviceResultType = deleteResult.Type;
                        }
                        deletedActivities.Add(activity);
                        activities.Remove(activity);

                        var user = activity.RelatedEntity.Equals(RelatedEntity.Customer)
                            ? await ((CustomerActivity)activity).GetUserAsync().ConfigureAwait(false)
                            : await ((NonCustomerActivity)activity).GetOrganizedByAsync().ConfigureAwait(false) ?? keyValuePair.Key;
                        RemoveServiceActivity(user, activity);
                    }
                }

                await RefreshCacheCalendarItemsForDay(keyValuePair.Key, date.Date, activities).ConfigureAwait(false);
            }

            return new RequestActivityServiceResult<ActivityDeletingResult>(
                new ActivityDeletingResult(new CollectionPresenter<Activity>(deletedActivities)), serviceResultType);
        }

        /// <summary>
        /// Finds the user's service list by internal id and removes the entry with the same
        /// UniqueIdentifier; Count is not recomputed here.
        /// </summary>
        private void RemoveServiceActivity(User user, Activity activity)
        {
            var activities = _activitiesFromService.First(x => x.Key.UserInternalId == user.UserInternalId).Value;
            if (activities != null)
            {
                var serviceActivity = activities.FirstOrDefault(x => x.UniqueIdentifier.Equals(activity.UniqueIdentifier));
                if (serviceActivity != null)
                {
                    activities.Remove(serviceActivity);
                }
            }
        }
    }
}
