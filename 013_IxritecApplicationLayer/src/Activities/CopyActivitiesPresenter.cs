/*
 * Copies the current user's activities from a source date range into a destination range at the
 * same offset, and answers whether either range already holds activities or events. Activities are
 * loaded through a filtered ActivityCollection and wrapped by ActivityFactory. CopyAsync copies
 * each one through ActivityRepository inside CustomTaskScheduler.Schedule, then asks the
 * CalendarPresenter to copy location points for every source day that produced a copy. The lists
 * behind the query methods are loaded once and kept in fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer;
using Ixritec.ApplicationLayer.Activities;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.BusinessLayer.Activities;
using Ixritec.ApplicationLayer.RouteTemplates;
using Ixritec.BusinessLayer.Users;
using Ixritec.BusinessLayer.Infrastructure;

namespace Ixritec.ApplicationLayer.Activities
{
    public class CopyActivitiesPresenter
    {
        readonly ActivityFactory _activityFactory;
        readonly ActivityRepository _activityRepository;
        /// <summary>
        /// These callbacks are only passed along, to CopyActivity and, for removal, to the customer
        /// activities built by the factory; this class never calls them itself.
        /// </summary>
        private readonly Action<Ixritec.BusinessLayer.Activities.CustomerActivity> _addToFutureActivitiesList;
        private readonly DateTime _destinationEnd;
        private readonly DateTime _destinationStart;
        private readonly Action<Ixritec.BusinessLayer.Activities.CustomerActivity> _removeFromFutureActivitiesList;
        /// <summary>
        /// The source start is the origin for offsets, so each copy lands at the same distance
        /// after the destination start.
        /// </summary>
        private readonly DateTime _sourceEnd;
        private readonly DateTime _sourceStart;
        /// <summary>
        /// Null until a query method first loads it; afterwards it is reused, so activities added
        /// later are not seen.
        /// </summary>
        private IEnumerable<Activity> _destinationActivities;
        private IEnumerable<Activity> _sourceActivities;
        /// <summary>
        /// Copies location points day by day after CopyAsync has copied the activities.
        /// </summary>
        readonly CalendarPresenter _calendarPresenter;

        internal CopyActivitiesPresenter(DateTime sourceStart, DateTime sourceEnd, DateTime destinationStart, DateTime destinationEnd,
                                          Action<Ixritec.BusinessLayer.Activities.CustomerActivity> addToFutureActivitiesList,
                                          Action<Ixritec.BusinessLayer.Activities.CustomerActivity> removeFromFutureActivitiesList,
                                          CalendarPresenter calendarPresenter)
        {
            _sourceStart = sourceStart;
            _sourceEnd = sourceEnd;
            _destinationStart = destinationStart;
            _destinationEnd = destinationEnd;
            _addToFutureActivitiesList = addToFutureActivitiesList;
            _removeFromFutureActivitiesList = removeFromFutureActivitiesList;

            _activityRepository = new ActivityRepository();
            _activityFactory = new ActivityFactory();

            _calendarPresenter = calendarPresenter;
        }

        /// <summary>
        /// Copies every activity of the given group in the source range and returns presenters for
        /// the new copies. Example: with the source starting Monday 00:00 and the destination
        /// starting the next Monday 00:00, an activity on Wednesday 10:00 is copied to the next
        /// Wednesday 10:00.
        /// </summary>
        public async Task<CollectionPresenter<Activity>> CopyAsync(ActivityTypeGroup activityTypeGroup)
        {
            // Maps each source day that produced at least one copy to its destination day, with
            // one entry per day, so location points are copied once per day.
            var sourceDestinationDayPairs = new Dictionary<DateTime, DateTime>();
            var newActivities = new List<Activity>();
            await CustomTaskScheduler.Schedule(() =>
            {
                foreach (var sourceActivity in GetActivites(_sourceStart, _sourceEnd, activityTypeGroup))
                {
                    DateTime sourceDay = sourceActivity.Start.Date;
                    var destinationDay = GetDestinationDay(sourceActivity, _sourceStart, _destinationStart);
                    // Copies that would land before today are skipped, and their source day gets
                    // no location point copy.
                    if (destinationDay.Date < CurrentDateTime.Instance.Get().Date)
                    {
                        continue;
                    }
                    if (!sourceDestinationDayPairs.ContainsKey(sourceActivity.Start.Date))
                    {
                        sourceDestinationDayPairs.Add(sourceDay, destinationDay.Date);
                    }
                    // The full destination time is passed, not just its date, so the copy keeps
                    // its time of day.
                    var newActivity = _activityRepository.CopyActivity(sourceActivity,
                                                                       destinationDay,
                                                                       ApplicationSessionContext.Instance.CurrentUser.BlUser,
                                                                       _addToFutureActivitiesList,
                                                                       _removeFromFutureActivitiesList);
                    newActivities.Add(newActivity);
                }
            });

            // Runs only after the scheduled loop has finished, awaiting one day's copy at a time.
            foreach (var sourceDestinationDayPair in sourceDestinationDayPairs)
            {
                await _calendarPresenter.CopyLocationPointsAsync(sourceDestinationDayPair.Key,
                                                                 sourceDestinationDayPair.Value);
            }
            return new CollectionPresenter<Activity>(newActivities);
        }

        /// <summary>
        /// The source list is loaded with all groups and shared with GetIsAnyEventOnSourceAsync, so
        /// only the first of the two calls loads it.
        /// </summary>
        public async Task<bool> GetIsAnyActivityOnSourceAsync()
        {
            if (_sourceActivities == null)
            {
                _sourceActivities = await GetActivitesAsync(_sourceStart, _sourceEnd);
            }
            return _sourceActivities.Any(x => x.RelatedEntity == RelatedEntity.Customer);
        }

        /// <summary>
        /// Any activity left after GetActivites' filtering counts, whether it is a customer
        /// activity or an event without attending users.
        /// </summary>
        public async Task<bool> GetIsAnyActivityOrEventOnDestinationAsync()
        {
            if (_destinationActivities == null)
            {
                _destinationActivities = await GetActivitesAsync(_destinationStart, _destinationEnd);
            }
            return _destinationActivities.Any();
        }

        /// <summary>
        /// Activities with no related entity are the events kept by GetActivites, meaning those
        /// without attending users.
        /// </summary>
        public async Task<bool> GetIsAnyEventOnSourceAsync()
        {
            if (_sourceActivities == null)
            {
                _sourceActivities = await GetActivitesAsync(_sourceStart, _sourceEnd);
            }
            return _sourceActivities.Any(x => x.RelatedEntity == RelatedEntity.None);
        }

        /// <summary>
        /// Loads the current user's activities in the range; ActivityTypeGroup.All adds no type
        /// filter. Customer activities are always kept, while others are kept only when they have
        /// no attending users.
        /// </summary>
        IEnumerable<Activity> GetActivites(DateTime start, DateTime end, ActivityTypeGroup activityTypeGroup = ActivityTypeGroup.All)
        {
            var filterBuilder = new ActivityCollectionFilterBuilder();
            if (activityTypeGroup == ActivityTypeGroup.Customer)
            {
                filterBuilder.FilterCustomerActivites();
            }
            else if (activityTypeGroup == ActivityTypeGroup.NonCustomer)
            {
                filterBuilder.FilterNonCustomerActivities();
            }
            filterBuilder.FilterActivitiesWitihinTimeSpan(start, end);
            filterBuilder.FilterActivitiesForUser(ApplicationSessionContext.Instance.CurrentUser.BlUser);
            var activityCollection = new ActivityCollection(ApplicationSessionContext.Instance.CurrentUser.BlUser);
            activityCollection.LoadItems(filterBuilder);

            var presenterActivities = new List<Activity>();
            foreach (var blActivity in activityCollection)
            {
                if (blActivity.RelatedEntity == Ixritec.BusinessLayer.Activities.RelatedEntity.Customer)
                {
                    // Only customer activities get the removal callback; events get null for both
                    // callbacks.
                    var activity = _activityFactory.CreateActivity(blActivity,
                                          ApplicationSessionContext.Instance.CurrentUser,
                                          _removeFromFutureActivitiesList,
                                          null);
                    presenterActivities.Add(activity);
                }
                else
                {
                    // Every activity not related to a customer is cast to NonCustomerActivity, so
                    // one of another type would raise InvalidCastException.
                    var nonCustomerActivity = (BusinessLayer.Activities.NonCustomerActivity)blActivity;
                    if (GetIsSingleUserEvent(nonCustomerActivity))
                    {
                        var activity = _activityFactory.CreateActivity(blActivity,
                                          ApplicationSessionContext.Instance.CurrentUser,
                                          null,
                                          null);
                        presenterActivities.Add(activity);
                    }
                }

            }
            return presenterActivities;
        }

        /// <summary>
        /// Runs GetActivites for all groups inside the scheduled work and returns the list captured
        /// by the closure.
        /// </summary>
        async Task<IEnumerable<Activity>> GetActivitesAsync(DateTime start, DateTime end)
        {
            IEnumerable<Activity> result = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                result = GetActivites(start, end, ActivityTypeGroup.All);
            });
            return result;
        }

        /// <summary>
        /// Shifts the activity by its distance from the source start; the result still carries the
        /// time of day, so callers take .Date where they need a day.
        /// </summary>
        DateTime GetDestinationDay(Activity activity, DateTime sourceStart, DateTime destinationStart)
        {
            var activityDurationFromStart = activity.Start - sourceStart;
            return destinationStart + activityDurationFromStart;
        }

        /// <summary>
        /// Returns true only when the attending user collection is empty after loading; the
        /// collection is loaded again for every non-customer activity checked.
        /// </summary>
        bool GetIsSingleUserEvent(BusinessLayer.Activities.NonCustomerActivity nonCustomerActivity)
        {
            var attendingUserCollection = nonCustomerActivity.GetAttendingUsers();
            attendingUserCollection.LoadItems();
            return !attendingUserCollection.Any();
        }
    }
}
