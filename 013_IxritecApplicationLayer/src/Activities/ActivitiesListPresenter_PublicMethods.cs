/*
 * Exposes the presenter's operations. Add methods create activities either in the business-layer
 * collection for the current user or through the planning web service for subordinates, then
 * update the in-memory service lists, Count and the travel-time cache. Planning, reordering,
 * start-day changes and day swaps compute new times and save them. Query methods turn calendar
 * days into real time ranges through CalendarDateStorage before calling the private loaders. The
 * start-day and swap checks reject past dates and days holding anything but scheduled activities.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Activities.ActivityCalendarPlanningService;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Customers;
using Ixritec.ApplicationLayer.Gamification;
using Ixritec.ApplicationLayer.Gamification.JsonSerializableData;
using Ixritec.ApplicationLayer.Recommendations;
using Ixritec.ApplicationLayer.Users;
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Infrastructure;

namespace Ixritec.ApplicationLayer.Activities
{
    public partial class ActivitiesListPresenter
    {

        /// <summary>
        /// The current user's activity is added to the loaded collection on the scheduler and
        /// saved, and the day's travel-time cache is cleared first. A subordinate's activity is
        /// saved through the service inside the repository's Execute, fetched back by the returned
        /// id and appended to that user's service list. Any other user throws
        /// InvalidOperationException. The cache is refreshed only when an activity was produced.
        /// </summary>
        public async Task<RequestActivityServiceResult<CustomerActivity>> AddCustomerActivityAsync(
            Customer customer, 
            CodelistItem activityType,
            DateTime startActivity, 
            DateTime endActivity,
            User user)
        {
            var serviceResultType = RequestActivityServiceResultType.Successful;
            CustomerActivity activityResult = null;

            var subordinate = user as ActivitySubordinateSource;
            if (user.UserInternalId == ApplicationSessionContext.Instance.CurrentUser.UserInternalId)
            {
                await TravelTimeStorage.ClearCacheAsync(startActivity.Date).ConfigureAwait(false);
                if (_loadedActivityCollection == null)
                {
                    throw new InvalidOperationException();
                }
                await CustomTaskScheduler.Schedule(() =>
                {
                    var customerActivity = _loadedActivityCollection.AddActivity(customer.BlCustomer);

                    SetCount();
                    customerActivity.Start = startActivity;
                    customerActivity.End = endActivity;
                    customerActivity.Type = activityType?.BlCodelistItem;
                    customerActivity.Save(ApplicationSessionContext.Instance.CurrentUser.BlUser);
                    activityResult = new CustomerActivity(customerActivity, _deleteActivityFromPlannedActivityToFuture, RefreshCacheCalendarItems,_operationLog);
                    _addActivityToPlannedActivityToFuture(customerActivity);
                }).ConfigureAwait(false);
                await GamificationManager.Instance.RecalculateObjectAsync(GameObjectType.Appointment, activityResult.ActivityInternalId).ConfigureAwait(false);
                RecommendationsDownloadManager.Instance.DownloadDocumentsInternal(user);
            }
            else if (subordinate != null)
            {
                serviceResultType = await _activityRepository.Execute(async () =>
                {
                    var serviceClient = new ActivityCalendarPlanningWebServiceClient(ApplicationSessionContext.Instance.ServerBasePath);

                    var sessionId = (await ApplicationSessionContext.Instance.TokenStorage.GetTokenAsync().ConfigureAwait(false)).SessionId;
                    var newActivityInternalId = await serviceClient.SaveActivity(sessionId, await new CustomerActivityFromService(startActivity, endActivity, customer, subordinate, activityType).GetXmlString().ConfigureAwait(false)).ConfigureAwait(false);

                    var activities = await serviceClient.GetCustomerActivities(sessionId, startActivity, endActivity, subordinate).ConfigureAwait(false);
                    // The activity is fetched again for the same start and end and picked out by
                    // the id the save returned.
                    activityResult = activities.First(x => x.ActivityInternalId == newActivityInternalId);
                    activityResult.SetActivityChanged(RefreshCacheCalendarItems);
                    // First throws when the user has no service list, so the subordinate must be
                    // one of the presenter's service users.
                    _activitiesFromService.First(x => x.Key.UserInternalId == user.UserInternalId).Value.Add(activityResult);
                    SetCount();
                });
            }
            else
            {
                throw new InvalidOperationException();
            }

            if (activityResult != null)
            {
                await RefreshCacheCalendarItems(activityResult, false, null).ConfigureAwait(false);
            }
            return new RequestActivityServiceResult<CustomerActivity>(activityResult, serviceResultType);
        }

        /// <summary>
        /// Needs the loaded collection; the activity is created and saved for the current user, and
        /// Count is updated through AddNonCustomerActivityBl.
        /// </summary>
        public async Task<NonCustomerActivity> AddNonCustomerActivityAsync(string description,
            CodelistItem activityType,
            DateTime startActivity,
            DateTime endActivity)
        {
            NonCustomerActivity result = null;
            if (_loadedActivityCollection == null)
            {
                throw new InvalidOperationException();
            }
            await CustomTaskScheduler.Schedule(() =>
            {
                var activity = AddNonCustomerActivityBl(
                    description,
                    activityType,
                    startActivity,
                    endActivity);
                activity.Save(ApplicationSessionContext.Instance.CurrentUser.BlUser);
                result = new NonCustomerActivity(activity)
                {
                    RelatedTo = ApplicationSessionContext.Instance.CurrentUser
                };
            }).ConfigureAwait(false);
            return result;
        }

        /// <summary>
        /// With attendees, one service activity naming all of them is saved under the first
        /// attendee, fetched back by id, and copied into the service list of every attendee other
        /// than the current user, creating lists as needed. When that succeeds, or when there are
        /// no attendees, a local record is saved with the service id if there is one and its
        /// attendees set to the given users. The local record comes first in the result.
        /// </summary>
        public async Task<RequestActivityServiceResult<CollectionPresenter<NonCustomerActivity>>> AddNonCustomerActivityAsync(
            string description, 
            CodelistItem activityType,
            DateTime startActivity, 
            DateTime endActivity, 
            IEnumerable<User> users)
        {
            var serviceResultType = RequestActivityServiceResultType.Successful;
            var activityResult = new List<NonCustomerActivity>();

            if (_loadedActivityCollection == null)
            {
                throw new InvalidOperationException();
            }

            // Materialises the users once, since they are enumerated several times below.
            var attendees = users as User[] ?? users.ToArray();

            var activityInternalId = default(int?);
            var activityFromService = default(NonCustomerActivityFromService);

            if (attendees.Any())
            {
                serviceResultType = await _activityRepository.Execute(async () =>
                {
                    var subordinates = attendees.ToList();
                    var subordinate = subordinates.First();

                    var serviceClient = new ActivityCalendarPlanningWebServiceClient(ApplicationSessionContext.Instance.ServerBasePath);

                    var sessionId = (await ApplicationSessionContext.Instance.TokenStorage.GetTokenAsync().ConfigureAwait(false)).SessionId;

                    var newActivityInternalId = await serviceClient.SaveActivity(sessionId, await new NonCustomerActivityFromService(
                            null,
                            startActivity,
                            endActivity,
                            description,
                            activityType,
                            attendees,
                            new ActivitySubordinateSource(subordinate.BlUser)).GetXmlString().ConfigureAwait(false)).ConfigureAwait(false);

                    activityInternalId = newActivityInternalId;
                    var result = (await serviceClient.GetNonCustomerActivities(sessionId, startActivity, endActivity, new ActivitySubordinateSource(subordinate.BlUser)).ConfigureAwait(false)).First(x => x.ActivityInternalId == newActivityInternalId);


                    foreach (var user in subordinates.Where(x => !ApplicationSessionContext.Instance.CurrentUser.Equals(x)))
                    {
                        var activity = new NonCustomerActivity(result.NonCustomerActivityWrapper);

                        activityFromService = (NonCustomerActivityFromService) activity.NonCustomerActivityWrapper;

                        activity.RelatedTo = user;
                        activityResult.Add(activity);

                        if (activity != null && _activitiesFromService.ContainsKey(activity.RelatedTo))
                        {
                            var activities = _activitiesFromService[activity.RelatedTo];
                            activities.Add(activity);
                            _activitiesFromService[activity.RelatedTo] = activities;
                        }
                        else
                        {
                            _activitiesFromService.Add(activity.RelatedTo, new List<Activity>{activity});
                        }
                    }

                    SetCount();
                }).ConfigureAwait(false);
            }

            if (serviceResultType == RequestActivityServiceResultType.Successful)
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    var activity = activityInternalId.HasValue
                        ? AddNonCustomerActivityBl(activityInternalId.Value, description,
                            activityType,
                            startActivity,
                            endActivity)
                        : AddNonCustomerActivityBl(description,
                            activityType,
                            startActivity,
                            endActivity);

                    var attendingUsers = activity.GetAttendingUsers();
                    // The attendees are copied first so they can be removed while looping.
                    foreach (var attendingUser in attendingUsers.ToList())
                    {
                        attendingUsers.RemoveAttendingUser(attendingUser);
                    }

                    foreach (var user in attendees)
                    {
                        attendingUsers.AddNewAttendingUser(user.BlUser);
                    }

                    activity.Save(ApplicationSessionContext.Instance.CurrentUser.BlUser);
                    var result = new NonCustomerActivity(activity)
                    {
                        RelatedTo = ApplicationSessionContext.Instance.CurrentUser
                    };

                    activityResult.Insert(0, result);
                }).ConfigureAwait(false);
            }
            return new RequestActivityServiceResult<CollectionPresenter<NonCustomerActivity>>(new CollectionPresenter<NonCustomerActivity>(activityResult), serviceResultType);
        }

        /// <summary>
        /// The entries must be non-empty and ordered; their Start, End, travel data and ids are
        /// changed in place. The current user's plan starts at the current minute or at the day's
        /// start, after the day's stored activities. A subordinate's plan starts at the day's
        /// start, after the activities fetched from the service. If the last entry still ends after
        /// the day, nothing is saved and the result reports the overlap. Otherwise the activities
        /// are saved and the day's cache is rebuilt.
        /// </summary>
        public async Task<ActivityPlanningResult> AddCustomersToActivitiesDailyPlanAsync(
            IEnumerable<CustomerActivityDataForActivitiesDailyPlan> customersActivityDataForActivitiesDailyPlan, 
            DateTime day, User user)
        {
            IEnumerable<Exception> exceptions = new List<Exception>();
            var activities = new List<CustomerActivity>();
            var subordinate = user as ActivitySubordinateSource;

            var plannedActivitiesOverlapOneDay = false;

            if (_loadedActivityCollection == null && subordinate == null)
            {
                throw new InvalidOperationException();
            }

            var serviceResultType = await _activityRepository.Execute(async () =>
            {
                // The current user is checked first, so a current user who is also a subordinate
                // source takes this path.
                if (user.UserInternalId == ApplicationSessionContext.Instance.CurrentUser.UserInternalId)
                {
                    
                    var start = _startPointIsCurrentLocation
                        ? GetNowTime()
                        : GetTimeForDay(user, day);
                    
                    var todayActivities = await GetDbActivitiesForDate(day, _statuses, RefreshCacheCalendarItems).ConfigureAwait(false);

                    await SetNextActivityStartTime(user, day, start, customersActivityDataForActivitiesDailyPlan,
                        todayActivities).ConfigureAwait(false);

                    var lastCustomerActivity = customersActivityDataForActivitiesDailyPlan.Last();
                    StackLastActivityIfPartiallyOverlaps(lastCustomerActivity, user, day);

                    plannedActivitiesOverlapOneDay = GetPlannedActivitiesOverlapOneDay(user, day,
                        lastCustomerActivity.End.Value);

                    if (plannedActivitiesOverlapOneDay)
                    {
                        // This return leaves only the delegate; the overlap flag is returned by
                        // the outer method.
                        return;
                    }

                    await AddActivitiesToDailyPlanUsingBl(day, customersActivityDataForActivitiesDailyPlan, user, activities).ConfigureAwait(false);

                    todayActivities.AddRange(activities);
                    await RefreshCacheCalendarItemsForDay(user, day.Date, todayActivities).ConfigureAwait(false);
                    return;
                }

                if (subordinate != null)
                {
                    var newStartTimeForStartPoint = CalendarDateStorage.Instance.GetStartDay(user, day);
                    var serviceClient = new ActivityCalendarPlanningWebServiceClient(ApplicationSessionContext.Instance.ServerBasePath);
                    var sessionId = (await ApplicationSessionContext.Instance.TokenStorage.GetTokenAsync().ConfigureAwait(false)).SessionId;

                    var time = CalendarDateStorage.Instance.GetDayTime(subordinate, day, day);

                    var todayActivities = (await serviceClient.GetCustomerActivities(sessionId, time.Item1, time.Item2, subordinate).ConfigureAwait(false)).ToList();

                    await SetNextActivityStartTime(subordinate, day, day.Date.Add(newStartTimeForStartPoint), customersActivityDataForActivitiesDailyPlan,
                        new List<Activity>(todayActivities)).ConfigureAwait(false);



                    var lastCustomerActivity = customersActivityDataForActivitiesDailyPlan.Last();
                    StackLastActivityIfPartiallyOverlaps(lastCustomerActivity, subordinate, day);
                    plannedActivitiesOverlapOneDay = GetPlannedActivitiesOverlapOneDay(user, day,
                        lastCustomerActivity.End.Value);
                    if (plannedActivitiesOverlapOneDay)
                    {
                        return;
                    }

                    exceptions = await AddActivitiesToDailyPlanUsingService(customersActivityDataForActivitiesDailyPlan, subordinate, activities).ConfigureAwait(false);

                    todayActivities.AddRange(activities);
                    // Newly saved service activities are appended to the subordinate's in-memory
                    // list so later queries include them.
                    _activitiesFromService.First(x => x.Key.UserInternalId == user.UserInternalId).Value.AddRange(activities);
                    await RefreshCacheCalendarItemsForDay(user, day.Date, new List<Activity>(todayActivities)).ConfigureAwait(false);
                    return;
                }
                throw new InvalidOperationException();
            }).ConfigureAwait(false);

            return new ActivityPlanningResult(new CollectionPresenter<CustomerActivity>(activities), exceptions,
                serviceResultType, plannedActivitiesOverlapOneDay);
        }

        /// <summary>
        /// For the current user the day's stored activities in _statuses except Cancelled are
        /// loaded without a change callback and totalled as database activities. For others, the
        /// user's service activities count if their status is in that reduced set. Non-customer
        /// ones always count; customer ones only when their user equals the requested one. With an
        /// empty _statuses no service activity counts.
        /// </summary>
        public async Task<TimeSpan> GetTotalDurationOfDayAsync(DateTime day, User user)
        {
            var startEndDay = CalendarDateStorage.Instance.GetDayTime(user, day, day);
            var activities = new List<Activity>();

            if (user.UserInternalId == ApplicationSessionContext.Instance.CurrentUser.UserInternalId)
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    var activityCollection = new ActivityCollection(ApplicationSessionContext.Instance.CurrentUser.BlUser);
                    var builder = new ActivityCollectionFilterBuilder();
                    builder.FilterActivitiesWitihinTimeSpan(startEndDay.Item1, startEndDay.Item2);
                    builder.FilterActivitiesForUser(ApplicationSessionContext.Instance.CurrentUser.BlUser);
                    builder.FilterActivitiesWithStatuses(ToBlContractActivityStatusCollection(_statuses.Where(x => x != ActivityStatus.Cancelled)));
                    
                    activityCollection.LoadItems(builder);

                    activities.AddRange(activityCollection.Select(activity =>
                        _activityFactory.CreateActivity(activity, ApplicationSessionContext.Instance.CurrentUser)));
                }).ConfigureAwait(false);

                return await _calendarPresenter.GetTotalDurationDayOnlyDbActivitiesAsync(activities).ConfigureAwait(false);
            }

            var calendarItems = new List<ICalendarItem>();
            var statuses = _statuses.Where(x => x != ActivityStatus.Cancelled).ToList();
            var subordinateActivities = await GetServiceActivitiesPrivateAsync(startEndDay.Item1, startEndDay.Item2, RefreshCacheCalendarItems);
            var subordinateActivity = subordinateActivities.FirstOrDefault(x => x.Key.UserInternalId == user.UserInternalId);
            if (subordinateActivity.Value != null)
            {
                activities = subordinateActivity.Value;
            }

            foreach (var activity in activities)
            {
                if (statuses.Contains(activity.Status))
                {
                    if (activity.RelatedEntity == RelatedEntity.None)
                    {
                        calendarItems.Add(activity);
                    }
                    else
                    {
                        var activityUser = await ((CustomerActivity) activity).GetUserAsync().ConfigureAwait(false);
                        if (user.Equals(activityUser))
                        {
                            calendarItems.Add(activity);
                        }
                    }
                }
            }

            return _calendarPresenter.GetTotalDurationDay(calendarItems);
        }

        public bool CanChangeStartDay(DateTime date)
        {
            // Always false for a subordinate view, whatever the calendar presenter allows.
            return IsCurrentUser() && _calendarPresenter.CanChangeStartDay(ApplicationSessionContext.Instance.CurrentUser, date);
        }

        public TimeSpan GetStartDay(DateTime date)
        {
            // A subordinate view asks with a null user.
            return CalendarDateStorage.Instance.GetStartDay(IsCurrentUser() ? ApplicationSessionContext.Instance.CurrentUser : null, date.Date);
        }

        /// <summary>
        /// The date must be inside the window, date plus time must not lie before the calendar date
        /// of the current moment, and the view must be the current user's; otherwise it throws.
        /// </summary>
        public async Task SetStartDayAsync(DateTime date, TimeSpan time)
        {
            if (_start.Date > date.Date || _end.Date < date.Date)
            {
                throw new ArgumentException();
            }

            var calendarDateForCurrenDateTime = CalendarDateStorage.Instance.GetCalendarDate(ApplicationSessionContext.Instance.CurrentUser,
                CurrentDateTime.Instance.Get());

            if (date.Add(time) < calendarDateForCurrenDateTime)
            {
                throw new InvalidOperationException("Can not set start day for historical days");
            }

            if (_loadedActivityCollection == null)
            {
                throw new InvalidOperationException("Can not set start day for subordinates");
            }

            await ReorderActivitesForChangeStartDayAndCurrentUserAsync(date.Date, time).ConfigureAwait(false);
        }

        /// <summary>
        /// Real times for the current user bound the stored and calendar activities; the null-user
        /// times bound the service activities.
        /// </summary>
        public async Task<CollectionPresenter<Activity>> GetActivities(DateTime start, DateTime end)
        {
            var time = CalendarDateStorage.Instance.GetDayTime(ApplicationSessionContext.Instance.CurrentUser, start, end);
            start = time.Item1;
            end = time.Item2;

            var serviceTime = CalendarDateStorage.Instance.GetDayTime(null, start, end);
            var startService = serviceTime.Item1;
            var endService = serviceTime.Item2;

            return await GetActivitiesPrivateAsync(start, end, startService, endService, RefreshCacheCalendarItems);
        }

        public async Task<CollectionPresenter<Activity>> GetAllActivitiesAsync()
        {
            // Uses the window boundaries as they are, with no calendar-day conversion.
            return await GetActivitiesPrivateAsync(_start, _end, _start, _end, RefreshCacheCalendarItems);
        }

        public async Task<CollectionPresenter<ICalendarItem>> GetAllCalendarItemsAsync()
        {
            return await GetCalendarItemsPrivateAsync(_start, _end, _start, _end);
        }

        public async Task<CollectionPresenter<ICalendarItem>> GetCalendarItemsAsync(DateTime startDate, DateTime endDate)
        {
            var time = CalendarDateStorage.Instance.GetDayTime(ApplicationSessionContext.Instance.CurrentUser, startDate, endDate);
            startDate = time.Item1;
            endDate = time.Item2;

            var serviceTime = CalendarDateStorage.Instance.GetDayTime(null, startDate, endDate);
            var startDateService = serviceTime.Item1;
            var endDateService = serviceTime.Item2;

            return await GetCalendarItemsPrivateAsync(startDate, endDate, startDateService, endDateService);
        }

        /// <summary>
        /// The range starts one calendar day earlier, so activities begun the day before and
        /// running into startDate are loaded, and both ranges are clamped to the window. Items
        /// loaded in overlap mode are then kept if their start date is not after endDate and their
        /// end date not before startDate. E.g. for the 10th to 12th, an activity from 22:00 on the
        /// 9th to 01:00 on the 10th is kept.
        /// </summary>
        public async Task<CollectionPresenter<ICalendarItem>> GetCalendarItemsForCalendarAsync(DateTime startDate, DateTime endDate)
        {
            var timeStart = CalendarDateStorage.Instance.GetDayTime(ApplicationSessionContext.Instance.CurrentUser, startDate.AddDays(-1), endDate);
            var startDateCalendar = timeStart.Item1 > _start ? timeStart.Item1 : _start;
            var endDateCalendar = timeStart.Item2 < _end ? timeStart.Item2 : _end;


            var timeServiceStart = CalendarDateStorage.Instance.GetDayTime(null, startDate.AddDays(-1), endDate);
            var startDateServiceCalendar = timeServiceStart.Item1 > _start ? timeServiceStart.Item1 : _start;
            var endDateServiceCalendar = timeServiceStart.Item2 < _end ? timeServiceStart.Item2 : _end;

            var calendarItems = await GetCalendarItemsPrivateAsync(startDateCalendar, endDateCalendar,
                startDateServiceCalendar, endDateServiceCalendar, true);
            return new CollectionPresenter<ICalendarItem>(calendarItems.Where(x => x.Start.Date <= endDate.Date && x.End.Date >= startDate.Date).ToList());
        }

        public async Task<CollectionPresenter<ICalendarItem>> GetCalendarItemsForAgendaAsync(DateTime startDate, DateTime endDate)
        {
            var timeForStart = CalendarDateStorage.Instance.GetDayTime(ApplicationSessionContext.Instance.CurrentUser, startDate, endDate);
            var startTime = timeForStart.Item1;
            var endTime = timeForStart.Item2;
            var onlyNextDaysStart = startDate.Date;

            // When startDate is today and the current time is before today's calendar day begins,
            // the range is computed again from one day earlier, so items of the preceding calendar
            // day are included.
            if (onlyNextDaysStart.Equals(CurrentDateTime.Instance.Get().Date) && CurrentDateTime.Instance.Get() < timeForStart.Item1)
            {
                onlyNextDaysStart = timeForStart.Item1;
                timeForStart = CalendarDateStorage.Instance.GetDayTime(ApplicationSessionContext.Instance.CurrentUser, onlyNextDaysStart.AddDays(-1), endDate);
                startTime = timeForStart.Item1;
                endTime = timeForStart.Item2;
            }

            var timeForStartService = CalendarDateStorage.Instance.GetDayTime(null, startDate, endDate);
            var startTimeService = timeForStartService.Item1;
            var endTimeService = timeForStartService.Item2;
            var onlyNextDaysStartService = startDate.Date;

            // The same widening is applied to the null-user boundaries used for service
            // activities.
            if (onlyNextDaysStartService.Equals(CurrentDateTime.Instance.Get().Date) && CurrentDateTime.Instance.Get() < timeForStartService.Item1)
            {
                onlyNextDaysStartService = timeForStartService.Item1;
                timeForStartService = CalendarDateStorage.Instance.GetDayTime(null, onlyNextDaysStartService.AddDays(-1), endDate);
                startTimeService = timeForStartService.Item1;
                endTimeService = timeForStartService.Item2;
            }

            return await GetCalendarItemsPrivateAsync(startTime, endTime, startTimeService, endTimeService);
        }

        public async Task<RequestActivityServiceResult<ActivityDeletingResult>> DeleteCustomerActivitiesAsync(DateTime date)
        {
            return await DeleteActivitiesAsync(date, RelatedEntity.Customer);
        }

        public async Task<RequestActivityServiceResult<ActivityDeletingResult>> DeleteNonCustomerActivitiesAsync(DateTime date)
        {
            return await DeleteActivitiesAsync(date, RelatedEntity.None);
        }

        /// <summary>
        /// Both activities must be on one calendar day not in the past, the source must be
        /// reorderable and it must start inside the window. The day's activities come from stored
        /// data for the current user or from the service lists otherwise. Every reorderable
        /// activity from the earlier of the two starts onward is chained again, with the source
        /// placed next to the destination. Changed ones are saved, and the day is rebuilt.
        /// </summary>
        public async Task<RequestActivityServiceResult<CollectionPresenter<Activity>>> ReorderActivitesAsync(
            CustomerActivity sourceActivity, CustomerActivity destinationActivity)
        {
            var user = await sourceActivity.GetUserAsync().ConfigureAwait(false);

            if (sourceActivity.CalendarDate.Date != destinationActivity.CalendarDate.Date)
            {
                throw new InvalidOperationException("Can not reorder activities with different start day");
            }

            if (sourceActivity.CalendarDate.Date < CalendarDateStorage.Instance.GetCalendarDate(user, CurrentDateTime.Instance.Get().Date))
            {
                throw new InvalidOperationException("Can not reorder historical activities");
            }

            if (!await sourceActivity.CanReorderActivityAsync().ConfigureAwait(false))
            {
                throw new InvalidOperationException("Can not reorder activities");
            }

            if (_start > sourceActivity.Start || _end < sourceActivity.Start)
            {
                throw new ArgumentException();
            }

            var startTime = sourceActivity.Start < destinationActivity.Start
                ? sourceActivity.Start
                : destinationActivity.Start;

            var calendarDate = CalendarDateStorage.Instance.GetCalendarDate(user, startTime);
            var startEndDay = CalendarDateStorage.Instance.GetDayTime(user, calendarDate.Date, calendarDate.Date);

            List<Activity> dayActivities;
            if (user.Equals(ApplicationSessionContext.Instance.CurrentUser))
            {
                dayActivities = await GetActivitiesForDateRangeAsync(startEndDay.Item1, startEndDay.Item2, _statuses, RefreshCacheCalendarItems).ConfigureAwait(false);
            }
            else
            {
                var activities = await GetServiceActivitiesPrivateAsync(startEndDay.Item1, startEndDay.Item2, RefreshCacheCalendarItems).ConfigureAwait(false);
                var activitiesForUser = activities.FirstOrDefault(x => x.Key.UserInternalId == user.UserInternalId);   
                dayActivities = activitiesForUser.Value;
            }

            // The anchor is the last customer activity starting more than one second before the
            // earlier of the two starts; e.g. with 10:00, it must start before 09:59:59.
            var lastCustomerActivity = dayActivities.Where(x => x.Start < startTime.AddSeconds(-1) && x.RelatedEntity.Equals(RelatedEntity.Customer)).Select(x => (CustomerActivity)x).LastOrDefault();
            var reorderActivities = new List<Activity>();
            foreach (var activity in dayActivities)
            {
                if (activity.Start >= startTime && await activity.CanReorderActivityAsync().ConfigureAwait(false))
                {
                    reorderActivities.Add(activity);
                }
            }

            var startTimeForStartPoint = _startPointIsCurrentLocation
                ? GetNowTimeSpan()
                : CalendarDateStorage.Instance.GetStartDay(user, startTime);

            var customersActivityData =
                await GetCustomersActivityDataForReorder(reorderActivities, sourceActivity, destinationActivity);

            var useTravelTimes = await GetUseTravelTimesAsync().ConfigureAwait(false);

            var calendarLocationPoints = await _calendarPresenter.GetCalendarLocationPointsAsync(user.Equals(ApplicationSessionContext.Instance.CurrentUser), calendarDate, null, _startPointIsCurrentLocation);
            if (useTravelTimes)
            {
                await SetTravelTimes(calendarLocationPoints, _startPointIsCurrentLocation ? CurrentDateTime.Instance.Get().Date.Add(startTimeForStartPoint) : calendarDate.Date.Add(startTimeForStartPoint),
                    lastCustomerActivity != null ? new CustomerActivity[] { lastCustomerActivity } : null, customersActivityData);
            }

            var result = await SaveActivitiesForReorder(useTravelTimes, calendarLocationPoints,
                    reorderActivities, customersActivityData, lastCustomerActivity, startTimeForStartPoint,
                    _startPointIsCurrentLocation ? CurrentDateTime.Instance.Get().Date : calendarDate, startEndDay.Item2)
                .ConfigureAwait(false);

            // The cache is rebuilt from a copy of the day's list.
            await RefreshCacheCalendarItemsForDay(user, calendarDate, dayActivities.ToList()).ConfigureAwait(false);
            
            await HiddenTripItemStorage.Instance.DeleteHiddenActivitiesAsync(result.Value.ToList());

            return result;
        }

        public async Task<RequestActivityServiceResult<bool>> CanSwapSourceDayAsync(User user, DateTime sourceCalendarDate)
        {

            // The source day must hold only scheduled activities, and only then is the week
            // searched for another such day from today onward.
            var onlyScheduledActivitResult = await AreOnlyScheduledActivityForDayAsync(user, sourceCalendarDate).ConfigureAwait(false);
            var result = onlyScheduledActivitResult.Value;
            if (result)
            {
                result = await ExistAnyAvailableDestinationForSwapAsync(user, sourceCalendarDate).ConfigureAwait(false);
            }

            return new RequestActivityServiceResult<bool>(result, onlyScheduledActivitResult.Type);
        }

        public async Task<RequestActivityServiceResult<bool>> CanSwapDaysAsync(User user, DateTime sourceCalendarDate,
            DateTime destinationCalendarDate)
        {

            var sourceWeek = new Week(sourceCalendarDate);
            var onlyScheduledActivitResult = await AreOnlyScheduledActivityForDayAsync(user, destinationCalendarDate.Date).ConfigureAwait(false);
            var result = onlyScheduledActivitResult.Value;

            // The destination must lie in the source's week, differ from the source, not be before
            // today, and hold only scheduled activities; the source day's content is not examined
            // here.
            bool canSwapDays = destinationCalendarDate.Date >= sourceWeek.StartDayOfWeek
                               && destinationCalendarDate.Date <= sourceWeek.EndDayOfWeek
                               && destinationCalendarDate.Date != sourceCalendarDate.Date
                               && destinationCalendarDate.Date >= DateTime.Now.Date
                               && result;

            return new RequestActivityServiceResult<bool>(canSwapDays, onlyScheduledActivitResult.Type);
        }

        public async Task<IEnumerable<Activity>> SwapDaysAsync(User user, DateTime sourceCalendarDate, DateTime destinationCalendarDate)
        {
            // Offset in whole days, e.g. Monday to Thursday gives 3; source activities move
            // forward by it and destination activities back by it.
            var sourceToDestinationDays = (destinationCalendarDate.Date - sourceCalendarDate.Date).TotalDays;

            var time = CalendarDateStorage.Instance.GetDayTime(user, sourceCalendarDate.Date, sourceCalendarDate.Date);
            List<Activity> sourceDayActivities;
            if (user.Equals(ApplicationSessionContext.Instance.CurrentUser))
            {
                sourceDayActivities = await GetActivitiesForDateRangeAsync(time.Item1, time.Item2, _statuses, RefreshCacheCalendarItems).ConfigureAwait(false);
            }
            else
            {
                sourceDayActivities = (await GetServiceActivitiesPrivateAsync(time.Item1, time.Item2, RefreshCacheCalendarItems).ConfigureAwait(false)).FirstOrDefault(x => x.Key.UserInternalId == user.UserInternalId).Value;
            }

            // Both days are loaded before anything is moved, so activities moved onto the
            // destination are not picked up again.
            time = CalendarDateStorage.Instance.GetDayTime(user, destinationCalendarDate.Date, destinationCalendarDate.Date);
            List<Activity> destinationDayActivities;
            if (user.Equals(ApplicationSessionContext.Instance.CurrentUser))
            {
                destinationDayActivities = await GetActivitiesForDateRangeAsync(time.Item1, time.Item2, _statuses, RefreshCacheCalendarItems).ConfigureAwait(false);
            }
            else
            {
                destinationDayActivities = (await GetServiceActivitiesPrivateAsync(time.Item1, time.Item2, RefreshCacheCalendarItems).ConfigureAwait(false)).FirstOrDefault(x => x.Key.UserInternalId == user.UserInternalId).Value;
            }

            // The current user's activities on both days are rescheduled through the repository; a
            // subordinate's are filtered to customer activities and rescheduled one by one through
            // the service.
            if (user.Equals(ApplicationSessionContext.Instance.CurrentUser))
            {
                foreach (var sourceDayActivity in sourceDayActivities)
                {
                    var newStartTime = sourceDayActivity.Start.AddDays(sourceToDestinationDays);
                    await CustomTaskScheduler.Schedule(() =>
                    {
                        _activityRepository.RescheduleActivity(sourceDayActivity.ActivityBl, newStartTime, user.BlUser);
                    }).ConfigureAwait(false);
                }

                foreach (var destinationDayActivity in destinationDayActivities)
                {
                    var newStartTime = destinationDayActivity.Start.AddDays(sourceToDestinationDays * -1);
                    await CustomTaskScheduler.Schedule(() =>
                    {
                        _activityRepository.RescheduleActivity(destinationDayActivity.ActivityBl, newStartTime, user.BlUser);
                    }).ConfigureAwait(false);
                }
            }
            else
            {
                sourceDayActivities = sourceDayActivities.Where(x => x.RelatedEntity.Equals(RelatedEntity.Customer)).ToList();
                destinationDayActivities = destinationDayActivities.Where(x => x.RelatedEntity.Equals(RelatedEntity.Customer)).ToList();

                foreach (var activity in sourceDayActivities.Select(x => (CustomerActivity) x))
                {
                    await RescheduleServiceActivityAsync(activity, sourceToDestinationDays).ConfigureAwait(false);
                }

                foreach (var activity in destinationDayActivities.Select(x => (CustomerActivity)x))
                {
                    await RescheduleServiceActivityAsync(activity, sourceToDestinationDays * -1).ConfigureAwait(false);
                }
            }

            var result = new List<Activity>();
            result.AddRange(sourceDayActivities);
            result.AddRange(destinationDayActivities);

            // The cache for the affected days is rebuilt from the combined moved activities before
            // they are returned.
            await FinalizedSwapDaysAsync(user, sourceCalendarDate, destinationCalendarDate, result).ConfigureAwait(false);

            return result;
        }
    }
}
