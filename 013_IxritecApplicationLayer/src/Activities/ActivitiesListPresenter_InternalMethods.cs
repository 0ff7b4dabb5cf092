/*
 * Keeps the per-day calendar item cache in step when an activity changes or a day's start and end
 * location points are set. RefreshCacheCalendarItems works out which users an activity belongs to
 * and, for each user with a cache entry, rebuilds the day the activity now falls on and, when it
 * moved, the day it left; both go through RefreshCacheCalendarItemsForDay. That method asks the
 * calendar presenter for a fresh item list, raises removed and inserted events for travel times
 * and location points that differ between the old and new lists, then replaces the cached list.
 * The location setters check the date against the window before writing and refreshing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Activities.ExternalActivitySupport;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Customers;
using Ixritec.ApplicationLayer.Users;
using Ixritec.BusinessLayer.Activities;

namespace Ixritec.ApplicationLayer.Activities
{
    public partial class ActivitiesListPresenter
    {
        /// <summary>
        /// Its signature matches the activity-changed callback handed to activities, so edits made
        /// through an activity come back here. A customer activity counts for its one user, a
        /// multi-user non-customer event for every attending user, and any other non-customer
        /// activity for its organizer. oldStartDate is the start before the change; null means no
        /// earlier day needs rebuilding.
        /// </summary>
        internal async Task RefreshCacheCalendarItems(Activity changedActivity, bool activityRemoved, Nullable<DateTime> oldStartDate)
        {
            var users = new List<User>();
            if (changedActivity.RelatedEntity.Equals(RelatedEntity.Customer))
            {
                users.Add(await ((CustomerActivity) changedActivity).GetUserAsync().ConfigureAwait(false));
            }
            else
            {
                if (await ((NonCustomerActivity) changedActivity).GetIsMultiUserEventAsync().ConfigureAwait(false))
                {
                    var presenter = await ((NonCustomerActivity) changedActivity).GetAttendeesPresenterAsync().ConfigureAwait(false);
                    users.AddRange(presenter.GetAttendingUsers());
                }
                else
                {
                    users.Add(await ((NonCustomerActivity) changedActivity).GetOrganizedByAsync().ConfigureAwait(false));
                }
            }

            // oldStartDate is overwritten per user below, so the raw value is kept to convert it
            // afresh for each user.
            var originalOldStartDate = oldStartDate;
            foreach (var user in users)
            {
                if (user != null && _cacheCalendarItemsForTravelTimes.ContainsKey(user.UserInternalId))
                {
                    if (activityRemoved)
                    {
                        // A deleted subordinate activity is also dropped from the service list so
                        // later queries no longer return it.
                        if (changedActivity.SourceType.Equals(ActivitySourceType.Subordinate))
                        {
                            RemoveServiceActivity(user, changedActivity);
                        }
                    }

                    // Without travel times the cache is not rebuilt at all.
                    if (await GetUseTravelTimesAsync().ConfigureAwait(false))
                    {
                        var date = changedActivity.CalendarDate.Date;
                        if (_start.Date <= date && _end.Date >= date &&
                            _cacheCalendarItemsForTravelTimes.ContainsKey(user.UserInternalId) &&
                            _cacheCalendarItemsForTravelTimes[user.UserInternalId].ContainsKey(date))
                        {
                            // Only activities are taken from the cached day; the calendar
                            // presenter derives travel times and location points from them again.
                            var activities = _cacheCalendarItemsForTravelTimes[user.UserInternalId][date]
                                .Where(x => x.CalendarItemType.Equals(CalendarItemType.Activity)).Select(x => (Activity) x).ToList();
                            // A known activity is removed or put in place of the cached instance
                            // found equal to it; an unknown one is appended, e.g. an activity just
                            // moved onto this day.
                            if (activities.Contains(changedActivity))
                            {
                                if (activityRemoved)
                                {
                                    activities.Remove(changedActivity);
                                }
                                else
                                {
                                    activities[activities.IndexOf(changedActivity)] = changedActivity;
                                }
                            }
                            else
                            {
                                activities.Add(changedActivity);
                            }
                            await RefreshCacheCalendarItemsForDay(user, date, activities).ConfigureAwait(false);
                        }
                        if (oldStartDate.HasValue)
                        {
                            // Calendar dates are computed per user by CalendarDateStorage, so the
                            // old start is mapped to this user's calendar date before comparing.
                            oldStartDate = CalendarDateStorage.Instance.GetCalendarDate(user, originalOldStartDate.Value);
                            // When the old calendar date equals the new one, that day was already
                            // rebuilt above.
                            if (oldStartDate.Value.Date != date.Date)
                            {
                                oldStartDate = oldStartDate.Value.Date;
                                if (_start.Date <= oldStartDate && _end.Date >= oldStartDate &&
                                    _cacheCalendarItemsForTravelTimes.ContainsKey(user.UserInternalId) &&
                                    _cacheCalendarItemsForTravelTimes[user.UserInternalId].ContainsKey(oldStartDate.Value))
                                {
                                    var activities = _cacheCalendarItemsForTravelTimes[user.UserInternalId][oldStartDate.Value]
                                        .Where(x => x.CalendarItemType.Equals(CalendarItemType.Activity)).Select(x => (Activity) x).ToList();
                                    // Only the changed activity is dropped from the old day; its
                                    // remaining activities are recomputed.
                                    activities.Remove(changedActivity);
                                    await RefreshCacheCalendarItemsForDay(user, oldStartDate.Value, activities)
                                        .ConfigureAwait(false);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rejects a date outside the window, the Current location type, and any change when the
        /// start point is the current location, then stores the start point and rebuilds the
        /// current user's cached day so travel times follow the new start.
        /// </summary>
        internal async Task SetStartingLocationTypePointAsync(DateTime date, LocationTypePoint locationTypePoint)
        {
            if (_start.Date > date.Date || _end.Date < date.Date)
            {
                throw new ArgumentException("Date");
            }

            if (locationTypePoint == LocationTypePoint.Current)
            {
                throw new ArgumentException("LocationTypePoint");
            }

            if (_startPointIsCurrentLocation)
            {
                throw new InvalidOperationException("Start point is current. Local point is not allowed to change.");
            }

            await _calendarPresenter.SetLocationPointsAsync(date.Date, locationTypePoint, null).ConfigureAwait(false);
            // Passing null activities makes the refresh reuse the activities already cached for
            // that day; nothing happens if the day is not cached.
            await RefreshCacheCalendarItemsForDay(ApplicationSessionContext.Instance.CurrentUser, date.Date, null).ConfigureAwait(false);
        }

        /// <summary>
        /// With _startPointIsCurrentLocation set the answer is Current without asking the calendar
        /// presenter.
        /// </summary>
        internal async Task<LocationTypePoint> GetStartingLocationTypePointAsync(DateTime date)
        {
            LocationTypePoint result;
            if (_startPointIsCurrentLocation)
            {
                result = LocationTypePoint.Current;
            }
            else
            {
                result = await _calendarPresenter.GetStartLocationPointsAsync(date).ConfigureAwait(false);
            }
            return result;
        }

        /// <summary>
        /// Same date and Current checks as the start setter, but changing the end point is allowed
        /// even when the start point is the current location.
        /// </summary>
        internal async Task SetEndingLocationTypePointAsync(DateTime date, LocationTypePoint locationTypePoint)
        {
            if (_start.Date > date.Date || _end.Date < date.Date)
            {
                throw new ArgumentException("Date");
            }
            if (locationTypePoint == LocationTypePoint.Current)
            {
                throw new ArgumentException("LocationTypePoint");
            }

            await _calendarPresenter.SetLocationPointsAsync(date.Date, null, locationTypePoint).ConfigureAwait(false);
            await RefreshCacheCalendarItemsForDay(ApplicationSessionContext.Instance.CurrentUser, date.Date, null).ConfigureAwait(false);
        }

        /// <summary>
        /// Does nothing unless both the user and the exact date key (midnight) are cached. A null
        /// activities list reuses the cached activities. withHandlers false still replaces the
        /// cached list but raises no events.
        /// </summary>
        internal async Task RefreshCacheCalendarItemsForDay(User user, DateTime date, List<Activity> activities, bool withHandlers = true)
        {
            if (_cacheCalendarItemsForTravelTimes.ContainsKey(user.UserInternalId) &&
                _cacheCalendarItemsForTravelTimes[user.UserInternalId].ContainsKey(date))
            {
                var calendarItemsOld = _cacheCalendarItemsForTravelTimes[user.UserInternalId][date];
                if (activities == null)
                {
                    activities = calendarItemsOld.Where(x => x.CalendarItemType.Equals(CalendarItemType.Activity)).Select(x => (Activity) x)
                        .ToList();
                }

                var calendarItemsNew = await _calendarPresenter.GetCalendarItemsAsync(user, activities, null,
                        _startPointIsCurrentLocation, _dateForStartAndEndPointsWithoutTravelTime, _hiddingActivities, false)
                    .ConfigureAwait(false);

                if (withHandlers)
                {
                    // Items are matched with Contains, i.e. by Equals, so an item present in both
                    // lists raises nothing; all removals are raised before any insertions.
                    foreach (var travelTime in calendarItemsOld
                        .Where(x => x.CalendarItemType.Equals(CalendarItemType.TravelTime) &&
                                    !calendarItemsNew.Where(y => y.CalendarItemType.Equals(CalendarItemType.TravelTime)).Contains(x))
                        .Select(x => (TravelTime) x).ToList())
                    {
                        OnTravelTimeRemoved(travelTime);
                    }

                    foreach (var locationPoint in calendarItemsOld
                        .Where(x => x.CalendarItemType.Equals(CalendarItemType.LocationPoint) &&
                                    !calendarItemsNew.Where(y => y.CalendarItemType.Equals(CalendarItemType.LocationPoint)).Contains(x))
                        .Select(x => (LocationPoint) x).ToList())
                    {
                        OnLocationPointRemoved(locationPoint);
                    }

                    foreach (var travelTime in calendarItemsNew
                        .Where(x => x.CalendarItemType.Equals(CalendarItemType.TravelTime) &&
                                    !calendarItemsOld.Where(y => y.CalendarItemType.Equals(CalendarItemType.TravelTime)).Contains(x))
                        .Select(x => (TravelTime) x).ToList())
                    {
                        OnTravelTimeInserted(travelTime);
                    }

                    foreach (var locationPoint in calendarItemsNew
                        .Where(x => x.CalendarItemType.Equals(CalendarItemType.LocationPoint) &&
                                    !calendarItemsOld.Where(y => y.CalendarItemType.Equals(CalendarItemType.LocationPoint)).Contains(x))
                        .Select(x => (LocationPoint) x).ToList())
                    {
                        OnLocationPointInserted(locationPoint);
                    }
                }
                // The old list is replaced only after the diff, since the comparisons above need
                // it.
                _cacheCalendarItemsForTravelTimes[user.UserInternalId][date] = calendarItemsNew;
            }
        }

        /// <summary>
        /// No current-location shortcut here, unlike GetStartingLocationTypePointAsync.
        /// </summary>
        internal async Task<LocationTypePoint> GetEndingLocationTypePointAsync(DateTime date)
        {
            return await _calendarPresenter.GetEndLocationPointsAsync(date).ConfigureAwait(false);
        }
    }
}
