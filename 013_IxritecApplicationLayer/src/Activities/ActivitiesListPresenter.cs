/*
 * Holds the state of a presenter over one date window (_start to _end) of activities drawn from
 * three sources: a business-layer collection loaded for the current user, per-user lists returned
 * by the planning web service, and calendar activities. The constructor only stores these inputs,
 * creates an activity factory and an empty per-user, per-day cache of calendar items, and then
 * computes Count from all three sources. The events report travel times and location points added
 * to or dropped from that cache, and calendar dates whose activities changed.
 */
using System;
using System.Collections.Generic;
using Ixritec.ApplicationLayer.Activities.ActivityCalendarPlanningService;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Security;
using Ixritec.ApplicationLayer.Customers;
using Ixritec.ApplicationLayer.OperationLogs;
using Ixritec.ApplicationLayer.Users;
using Ixritec.BusinessLayer.Activities;
using Activity = Ixritec.ApplicationLayer.Activities.Activity;

namespace Ixritec.ApplicationLayer.Activities
{
    public partial class ActivitiesListPresenter
    {
        /// <summary>
        /// Keyed by User and changed in place when service activities are added or deleted, so
        /// later queries see new and removed entries without reloading from the service.
        /// </summary>
        private readonly Dictionary<User, List<Activity>> _activitiesFromService;
        private readonly ActivityFactory _activityFactory;
        private readonly Action<Ixritec.BusinessLayer.Activities.CustomerActivity> _addActivityToPlannedActivityToFuture;
        private readonly List<Activity> _calendarActivites;
        private readonly Action<Ixritec.BusinessLayer.Activities.CustomerActivity> _deleteActivityFromPlannedActivityToFuture;
        private readonly DateTime _end;
        /// <summary>
        /// A null collection marks a view that does not belong to the current user: adding
        /// activities or changing the start day then throws InvalidOperationException, and
        /// IsCurrentUser returns false.
        /// </summary>
        private readonly ActivityCollection _loadedActivityCollection;
        private readonly DateTime _start;
        private readonly ActivityStatus[] _statuses;
        private readonly ActivitiesOptimisationSettings _activitiesOptimisationSettings;
        private readonly CalendarPresenter _calendarPresenter;
        private readonly ActivityRepository _activityRepository;
        private readonly bool _startPointIsCurrentLocation;
        /// <summary>
        /// Forwarded to the calendar presenter; when travel times are off and this is true,
        /// activities listed in the hidden trip storage are left out of calendar item results.
        /// </summary>
        private readonly bool _hiddingActivities;

        private readonly DateTime? _dateForStartAndEndPointsWithoutTravelTime;
        private readonly IOperationLog _operationLog;

        /// <summary>
        /// Null until the first GetUseTravelTimesAsync call stores the optimisation setting; after
        /// that the setting is not read again through that method.
        /// </summary>
        private bool? _activeTravelTime;
        /// <summary>
        /// Created together with _token on the first service reschedule and reused for every later
        /// one.
        /// </summary>
        private ActivityCalendarPlanningWebServiceClient _webServiceClient;
        private Token _token;
        /// <summary>
        /// User internal id, then calendar date at midnight, then that day's items (activities,
        /// travel times, location points); the refresh methods only recompute days that already
        /// have an entry here.
        /// </summary>
        private readonly Dictionary<int, Dictionary<DateTime, List<ICalendarItem>>> _cacheCalendarItemsForTravelTimes;

        public event EventHandler<LocationPoint> LocationPointInserted;
        public event EventHandler<LocationPoint> LocationPointRemoved;

        public event EventHandler<TravelTime> TravelTimeInserted;
        public event EventHandler<TravelTime> TravelTimeRemoved;

        public event EventHandler<DateTime> ActivitiesChanged;

        public int Count { get; private set; }

        internal ActivitiesListPresenter(
            ActivityCollection loadedActivityCollection,
            Dictionary<User, List<Activity>> activitiesFromService,
            List<Activity> calendarActivites,
            ActivityRepository activityRepository,
            Action<Ixritec.BusinessLayer.Activities.CustomerActivity> deleteActivityFromPlannedActivityToFuture,
            Action<Ixritec.BusinessLayer.Activities.CustomerActivity> addActivityToPlannedActivityToFuture,
            ActivityStatus[] statuses,
            DateTime start,
            DateTime end,
            CalendarPresenter calendarPresenter,
            ActivitiesOptimisationSettings activitiesOptimisationSettings,
            bool startPointIsCurrentLocation,
            bool hiddingActivities,
            DateTime? dateForStartAndEndPointsWithoutTravelTime,
            IOperationLog operationLog)
        {
            _loadedActivityCollection = loadedActivityCollection;
            _activitiesFromService = activitiesFromService;
            _calendarActivites = calendarActivites;
            _deleteActivityFromPlannedActivityToFuture = deleteActivityFromPlannedActivityToFuture;
            _addActivityToPlannedActivityToFuture = addActivityToPlannedActivityToFuture;

            _statuses = statuses;
            _start = start;
            _end = end;

            _activitiesOptimisationSettings = activitiesOptimisationSettings;

            _activityFactory = new ActivityFactory();

            _calendarPresenter = calendarPresenter;
            _activityRepository = activityRepository;

            _cacheCalendarItemsForTravelTimes = new Dictionary<int, Dictionary<DateTime, List<ICalendarItem>>>();

            _startPointIsCurrentLocation = startPointIsCurrentLocation;
            _hiddingActivities = hiddingActivities;

            _dateForStartAndEndPointsWithoutTravelTime = dateForStartAndEndPointsWithoutTravelTime;
            _operationLog = operationLog;

            // SetCount reads all three activity sources, so it has to run after they are assigned.
            SetCount();
        }
    }
}
