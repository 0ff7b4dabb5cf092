/*
 * Turns a route template's items into saved customer activities for a period beginning on a given
 * start date. Items with a fixed time are placed at that time of their day and saved first. Items
 * without a time are then fitted into each day's working window, after that day's existing
 * activities are loaded. Untimed placement walks items in day, sequence and id order and pushes
 * each one past any activity it would overlap, adding travel times from TravelTimeProvider.
 * Business-layer lookups and saves run inside CustomTaskScheduler.Schedule.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Activities;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Customers;

namespace Ixritec.ApplicationLayer.RouteTemplates
{
    class ApplyRouteTemplateRepository
    {
        /// <summary>
        /// Value in minutes, used both as the visit length when an item has no activity type and as
        /// the fallback travel gap.
        /// </summary>
        private const int DefaultDuration = 30;

        private readonly RouteTemplate _routeTemplate;
        private readonly ActivitiesPresenter _activitiesPresenter;
        private readonly TravelTimeProvider _travelTimeProvider;
        private readonly ActivityFactory _activityFactory;

        /// <summary>
        /// Each instance builds its own presenter, travel-time provider and activity factory; only
        /// the template is supplied by the caller.
        /// </summary>
        internal ApplyRouteTemplateRepository(RouteTemplate routeTemplate)
        {
            _routeTemplate = routeTemplate;
            _activitiesPresenter = new ActivitiesPresenter();
            _travelTimeProvider = new TravelTimeProvider();
            _activityFactory = new ActivityFactory();
        }

        /// <summary>
        /// Timed items are saved before the untimed pass, and that pass loads each day's activities
        /// only once it reaches that day.
        /// </summary>
        internal async Task ApplyAsync(DateTime startDate)
        {
            var routeTemplateItems = await _routeTemplate.GetRouteTemplateItemsAsync();

            if (routeTemplateItems.Any(x => x.Time.HasValue))
            {
                await RecalculateTimeRouteTemplateItem(routeTemplateItems, startDate);
            }

            if (routeTemplateItems.Any(x => x.Time.HasValue == false))
            {
                await RecalculateNoTimeRouteTemplateItem(routeTemplateItems, startDate);
            }
        }

        /// <summary>
        /// The lookup runs inside the scheduled delegate and writes to the captured local, which is
        /// read only after the schedule has been awaited.
        /// </summary>
        internal async Task<CodelistItem> GetDefaultActivityTypeAsync(Customer customer)
        {
            CodelistItem defaultCodelistItem = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                defaultCodelistItem = _activitiesPresenter.GetDefaultActivityTypeForUserAndCustomer(ApplicationSessionContext.Instance.CurrentUser, customer);
            });

            return defaultCodelistItem;
        }

        /// <summary>
        /// Each item is saved at its own time, with no check for overlap with other activities.
        /// </summary>
        private async Task RecalculateTimeRouteTemplateItem(CollectionPresenter<RouteTemplateItem> routeTemplateItems, DateTime startDate)
        {
            var customerActivities = new List<CustomerActivity>();

            foreach (var routeTemplateItem in routeTemplateItems.Where(x => x.Time.HasValue)
                .OrderBy(x => x.Day)
                .ThenBy(x => x.Seqno))
            {
                // Day numbers count from 1 and the time part of startDate is dropped, so Day 1
                // falls on startDate's date and Day 3 falls two days later.
                var dayDate = startDate.Date.AddDays(routeTemplateItem.Day - 1);

                if (routeTemplateItem.ActivityType == null)
                {
                    routeTemplateItem.ActivityType = await GetDefaultActivityTypeAsync(routeTemplateItem.Customer);
                }

                // An explicit Duration on the item wins; otherwise the customer's duration for the
                // activity type is used, filled in just above if it was missing.
                var duration = routeTemplateItem.Duration ?? await GetDefaultDurationOfVisit(routeTemplateItem);
                // Only the time of day of Time is used, so Day 2 with Time 09:30 and a 45 minute
                // duration runs from 09:30 to 10:15 on the second day.
                DateTime? activityStart = dayDate.Add(routeTemplateItem.Time.GetValueOrDefault().TimeOfDay);
                DateTime? activityEnd = activityStart.Value.Add(duration);

                customerActivities.Add(await SaveActivityAsync(routeTemplateItem, activityStart.Value, activityEnd.Value));
            }
        }

        /// <summary>
        /// Gives a 30 minute gap only when travel times are enabled and the item's type carries the
        /// StandardCustomerActivity flag; every other case gives zero.
        /// </summary>
        private static TimeSpan GetDefaultTravelTime(bool useTravelTimeForActivities, RouteTemplateItem routeTemplateItem)
        {
            return useTravelTimeForActivities
                && routeTemplateItem.ActivityType != null && routeTemplateItem.ActivityType.Flags.IsSet(ActivityTypeFlags.StandardCustomerActivity)
                ? new TimeSpan(0, DefaultDuration, 0) : new TimeSpan(0, 0, 0);
        }

        /// <summary>
        /// A missing activity type falls back to DefaultDuration; otherwise the minutes come from
        /// the customer's settings for that type.
        /// </summary>
        private async Task<TimeSpan> GetDefaultDurationOfVisit(RouteTemplateItem routTemplateItem)
        {
            var activityType = routTemplateItem.ActivityType;

            return activityType != null
                ? TimeSpan.FromMinutes((await routTemplateItem.Customer.GetCustomerActivityTypeAsync(activityType)).Duration)
                : TimeSpan.FromMinutes(DefaultDuration);
        }

        /// <summary>
        /// Places each untimed item at the earliest free slot in its day. The first item of a day
        /// starts at the workday start plus travel, and later items start after the previously
        /// saved activity. The slot is then moved forward until it overlaps nothing or hits the end
        /// of the day.
        /// </summary>
        private async Task RecalculateNoTimeRouteTemplateItem(CollectionPresenter<RouteTemplateItem> routeTemplateItems, DateTime startDate)
        {
            // Per-day state: lastInsertDay detects a day change, and the collections below hold
            // that day's loaded activities, travel times and still-unplaced items.
            int? lastInsertDay = null;
            CustomerActivity lastCustomerActivity = null;
            List<Activity> activityCollection = new List<Activity>();
            Dictionary<int, TimeSpan?> travelTimesActivities = new Dictionary<int, TimeSpan?>();
            Dictionary<int, TimeSpan?> travelTimesRouteTemplateItem = null;
            List<RouteTemplateItem> dayItems = new List<RouteTemplateItem>();

            foreach (var routeTemplateItem in routeTemplateItems.Where(x => x.Time.HasValue == false)
                .OrderBy(x => x.Day)
                .ThenBy(x => x.Seqno)
                .ThenBy(x => x.RouteTemplateItemInternalId).ToList())
            {
                var useTravelTimeForActivities = await _travelTimeProvider.GetUseTravelTimesAsync();

                TimeSpan defaultTravelTimeDurationBetweenActivities = GetDefaultTravelTime(useTravelTimeForActivities, routeTemplateItem);

                var dayDate = startDate.Date.AddDays(routeTemplateItem.Day - 1);
                // startWorkDay is where the first visit may begin, while startDay and endDay bound
                // the window used to load activities and clamp visits.
                var startWorkDay = dayDate.Date.Add(CalendarDateStorage.Instance.GetStartDay(ApplicationSessionContext.Instance.CurrentUser, dayDate));
                var (startDay, endDay) = CalendarDateStorage.Instance.GetDayTime(ApplicationSessionContext.Instance.CurrentUser, dayDate, dayDate);

                DateTime? activityStart = null;
                DateTime? activityEnd = null;
                TimeSpan? travelTime;

                // On the first item of a new day, that day's activities, remaining items and
                // travel times are loaded afresh.
                if (routeTemplateItem.Day != lastInsertDay)
                {
                    lastInsertDay = routeTemplateItem.Day;
                    activityCollection = await RefreshActivitesAsync(startDay, endDay);
                    dayItems = await GetDayItems(routeTemplateItem.Day, routeTemplateItems);
                    // GetDayItems filled in the default activity type, which the fallback travel time depends on.
                    defaultTravelTimeDurationBetweenActivities = GetDefaultTravelTime(useTravelTimeForActivities, routeTemplateItem);

                    var customerActivities = activityCollection
                        .Where(x => x.RelatedEntity.Equals(RelatedEntity.Customer))
                        .Select(x => (CustomerActivity)x)
                        .ToList();

                    travelTimesActivities = await _travelTimeProvider.GetTravelTimesToActivitiesAsync(customerActivities);
                    // Passing no previous activity asks for travel times from the day's starting
                    // point to each of the day's items.
                    travelTimesRouteTemplateItem = await _travelTimeProvider.GetTravelTimesToRouteTemplateItemsAsync(startWorkDay, null, dayItems);

                    var startTypeLocation = await _travelTimeProvider.GetStartLocationTypePoint(dayDate);

                    // The first visit of a day gets the 30 minute fallback only when the user
                    // starts from Home or Depot, on top of the other conditions in
                    // GetDefaultTravelTime.
                    var travelTimeForActivities = await _travelTimeProvider.GetUseTravelTimesAsync()
                        ? (routeTemplateItem.ActivityType != null
                           && routeTemplateItem.ActivityType.Flags.IsSet(ActivityTypeFlags.StandardCustomerActivity)
                           && (startTypeLocation.Equals(LocationTypePoint.Home) || (startTypeLocation.Equals(LocationTypePoint.Depot)))
                            ? new TimeSpan(0, DefaultDuration, 0) : new TimeSpan(0, 0, 0))
                        : new TimeSpan(0, 0, 0);

                    // An item without an internal id is looked up under key 0, and a missing key
                    // leaves travelTime null so that the fallback applies.
                    travelTime = travelTimesRouteTemplateItem.ContainsKey(routeTemplateItem.RouteTemplateItemInternalId.GetValueOrDefault()) == false
                        ? null
                        : travelTimesRouteTemplateItem[routeTemplateItem.RouteTemplateItemInternalId.GetValueOrDefault()];

                    startWorkDay = startWorkDay.Add(travelTime.GetValueOrDefault(travelTimeForActivities));
                }
                else
                {
                    travelTime = travelTimesRouteTemplateItem.ContainsKey(routeTemplateItem.RouteTemplateItemInternalId.GetValueOrDefault()) == false
                        ? null
                        : travelTimesRouteTemplateItem[routeTemplateItem.RouteTemplateItemInternalId.GetValueOrDefault()];

                    // Later items of the same day follow the activity saved for the previous item,
                    // using the travel times last fetched for this day.
                    startWorkDay = lastCustomerActivity.End.Add(travelTime.GetValueOrDefault(defaultTravelTimeDurationBetweenActivities));
                }

                var durationOfVisit = routeTemplateItem.Duration ?? await GetDefaultDurationOfVisit(routeTemplateItem);
                var activityEndTemp = startWorkDay.Add(durationOfVisit);

                // Each pass either accepts the candidate slot, clamps it to the end of the day, or
                // moves it past the latest-ending overlapping activity and tries again.
                while (activityStart.HasValue == false)
                {
                    if (activityEndTemp >= endDay)
                    {
                        activityEnd = endDay;
                        // The visit is pulled back to end exactly at endDay, starting one second
                        // after endDay minus the duration. For example, with a 17:00 end and 60
                        // minutes, it runs from 16:00:01 to 17:00.
                        activityStart = activityEnd.Value.AddMinutes(-1 * durationOfVisit.TotalMinutes).AddSeconds(1);

                    }
                    else
                    {
                        // Only customer activities are filtered out when the last argument is
                        // true; here every loaded activity counts as an obstacle.
                        var lastActivityFromList = GetLastActivity(startWorkDay, activityEndTemp, activityCollection, travelTimesActivities, false);

                        if (lastActivityFromList != null)
                        {
                            lastCustomerActivity = lastActivityFromList as CustomerActivity;

                            if (lastCustomerActivity != null)
                            {
                                // Travel is now measured from the end of the blocking customer
                                // activity to the remaining items of the day.
                                travelTimesRouteTemplateItem = await _travelTimeProvider.GetTravelTimesToRouteTemplateItemsAsync(lastCustomerActivity.End, lastCustomerActivity, dayItems);

                                travelTime = travelTimesRouteTemplateItem.ContainsKey(routeTemplateItem.RouteTemplateItemInternalId.GetValueOrDefault()) == false
                                  ? null
                                  : travelTimesRouteTemplateItem[routeTemplateItem.RouteTemplateItemInternalId.GetValueOrDefault()];

                                startWorkDay = lastCustomerActivity.End.Add(travelTime.GetValueOrDefault(defaultTravelTimeDurationBetweenActivities));
                            }
                            else
                            {
                                // A blocking non-customer activity adds no travel time, and
                                // lastCustomerActivity becomes null until the next save.
                                startWorkDay = lastActivityFromList.End;
                            }

                            activityEndTemp = startWorkDay.Add(durationOfVisit);
                        }
                        else
                        {
                            // No overlap remains, so the candidate slot is accepted as it is.
                            activityStart = startWorkDay;
                            activityEnd = startWorkDay.Add(durationOfVisit);
                        }
                    }
                }

                // Removing the placed item keeps later travel-time requests limited to the items
                // still to be placed.
                dayItems.Remove(routeTemplateItem);

                lastCustomerActivity = await SaveActivityAsync(routeTemplateItem, activityStart.Value, activityEnd.Value);
                // The travel time used for this item is stored under the new activity's id, or
                // under 0 when it has none.
                travelTimesActivities.Add(lastCustomerActivity.ActivityInternalId.GetValueOrDefault(), travelTime);

                activityStart = null;
                activityEnd = null;
            }
        }

        /// <summary>
        /// Returns the untimed items of one day in placement order, with any missing activity types
        /// filled in by SetActivityTypes.
        /// </summary>
        private async Task<List<RouteTemplateItem>> GetDayItems(int day, CollectionPresenter<RouteTemplateItem> routeTemplateItems)
        {
            var dayItems = routeTemplateItems.Where(x => x.Time.HasValue == false && x.Day.Equals(day))
                .OrderBy(x => x.Day)
                .ThenBy(x => x.Seqno)
                .ThenBy(x => x.RouteTemplateItemInternalId)
                .ToList();

            await SetActivityTypes(dayItems);

            return dayItems;
        }

        /// <summary>
        /// Fills only null activity types and changes the items in place, so the defaults also stay
        /// on the template items themselves.
        /// </summary>
        private async Task SetActivityTypes(List<RouteTemplateItem> dayItems)
        {
            foreach (var routeTemplateItem in dayItems)
            {
                if (routeTemplateItem.ActivityType == null)
                {
                    routeTemplateItem.ActivityType = await GetDefaultActivityTypeAsync(routeTemplateItem.Customer);
                }
            }
        }

        /// <summary>
        /// Returns the latest-ending activity whose span overlaps the candidate window, where the
        /// span starts earlier by its recorded travel time. For example, an activity from 10:00 to
        /// 11:00 with 15 minutes of travel blocks a window from 09:50 to 10:20, because 09:45 is
        /// before 10:20 and 11:00 is after 09:50.
        /// </summary>
        private Activity GetLastActivity(DateTime recalculateStart, DateTime recalculateEnd, List<Activity> activityCollection, Dictionary<int, TimeSpan?> travelTimesActivities, bool onlyCustomerActivities)
        {
            return activityCollection
                .OrderBy(x => x.End)
                 .Where(x => ((!onlyCustomerActivities || x.RelatedEntity.Equals(RelatedEntity.Customer))
                    && (travelTimesActivities.ContainsKey(x.ActivityInternalId.GetValueOrDefault())
                        ? x.Start.Subtract(travelTimesActivities[x.ActivityInternalId.GetValueOrDefault()].GetValueOrDefault()) < recalculateEnd
                        : x.Start < recalculateEnd)
                    && (x.End > recalculateStart)))
                .LastOrDefault();
        }

        /// <summary>
        /// Loads the current user's business-layer activities within the day window and wraps each
        /// one in an application-layer Activity through the factory.
        /// </summary>
        private async Task<List<Activity>> RefreshActivitesAsync(DateTime startDay, DateTime endDay)
        {
            List<Activity> activityCollection = new List<Activity>();

            await CustomTaskScheduler.Schedule(() =>
            {
                var activities = new Ixritec.BusinessLayer.Activities.ActivityCollection(ApplicationSessionContext.Instance.CurrentUser.BlUser);
                var filter = new Ixritec.BusinessLayer.Activities.ActivityCollectionFilterBuilder();
                filter.FilterActivitiesWitihinTimeSpan(startDay, endDay);
                filter.FilterActivitiesForUser(ApplicationSessionContext.Instance.CurrentUser.BlUser);

                activities.LoadItems(filter);

                activityCollection.AddRange(activities.Select(x => _activityFactory.CreateActivity(x, ApplicationSessionContext.Instance.CurrentUser)));
            });

            return activityCollection;
        }

        /// <summary>
        /// Creates a business-layer activity for the item's customer with the given times and
        /// activity type, saves it together with the route template, and wraps the result.
        /// </summary>
        private async Task<CustomerActivity> SaveActivityAsync(RouteTemplateItem routeTemplateItem, DateTime activityStart, DateTime activityEnd)
        {
            Ixritec.BusinessLayer.Activities.CustomerActivity customerActivity = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                var activities = new Ixritec.BusinessLayer.Activities.ActivityCollection(ApplicationSessionContext.Instance.CurrentUser.BlUser);
                customerActivity = activities.AddActivity(routeTemplateItem.Customer.BlCustomer);
                customerActivity.Start = activityStart;
                customerActivity.End = activityEnd;
                customerActivity.Type = routeTemplateItem.ActivityType.BlCodelistItem;
                customerActivity.Save(ApplicationSessionContext.Instance.CurrentUser.BlUser, _routeTemplate.RouteTemplateBl);
            });

            return new CustomerActivity(customerActivity);
        }
    }
}
