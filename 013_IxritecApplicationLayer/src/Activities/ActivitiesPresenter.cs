/*
 * Builds the presenters, lookups and settings the activity screens use, and plans customer
 * activities through the business layer. Business-layer reads and writes run inside
 * CustomTaskScheduler.Schedule, and their results are captured in locals before they are wrapped
 * in application-layer types. Activity lists come from three sources: the current user's
 * activities from the business layer, subordinates' activities from the calendar-planning web
 * service, and activities from external calendars when those are active. A per-customer cache of
 * the current user's future planned activities is built lazily on the first query. The Add and
 * Delete callbacks handed to every child presenter keep that cache current as activities are saved
 * or removed. Saved activity sources, the default activity type per sales team, and the planning
 * day start time are kept in application settings under fixed keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Activities.ActivityCalendarPlanningService;
using Ixritec.ApplicationLayer.Activities.ActivityExternalCalendar;
using Ixritec.ApplicationLayer.Activities.DefaultActivityTypeSelector;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.ColorPalettes;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Core.RegexFilters;
using Ixritec.ApplicationLayer.Customers;
using Ixritec.ApplicationLayer.Gamification;
using Ixritec.ApplicationLayer.Gamification.JsonSerializableData;
using Ixritec.ApplicationLayer.Infrastructure;
using Ixritec.ApplicationLayer.Infrastructure.Printing;
using Ixritec.ApplicationLayer.OperationLogs;
using Ixritec.ApplicationLayer.PrintTemplates;
using Ixritec.ApplicationLayer.Recommendations;
using Ixritec.ApplicationLayer.SalesTeams;
using Ixritec.ApplicationLayer.Users;
using Ixritec.ApplicationLayer.WorkingDay;
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Configurations;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.PrintTemplates;
using Ixritec.BusinessLayer.Users;
using ActivitiesListPrintTemplate = Ixritec.ApplicationLayer.PrintTemplates.ActivitiesListPrintTemplate;
using CodelistItem = Ixritec.ApplicationLayer.Codelists.CodelistItem;
using Customer = Ixritec.ApplicationLayer.Customers.Customer;
using Token = Ixritec.ApplicationLayer.Core.Security.Token;
using TripMode = Ixritec.ApplicationLayer.WorkingDay.TripMode;
using User = Ixritec.ApplicationLayer.Users.User;

namespace Ixritec.ApplicationLayer.Activities
{
    /// <summary>
    /// Entry point for the activity screens. It holds the shared repository, web-service client,
    /// optimisation settings and calendar presenter that are passed on to the presenters it
    /// creates, so those presenters work on the same state as this instance.
    /// </summary>
    public class ActivitiesPresenter
    {
        public static bool CanEditNonCustomerActivityFromPast { get; set; }
        public static bool CanEditDeleteMultiNonCustomerActivity { get; set; }

        /// <summary>
        /// Key prefix for saved activity sources; each key is this prefix, an underscore and the
        /// source's unique identifier.
        /// </summary>
        private const string ActivitySourcePrefix = "ActivitySource";
        /// <summary>
        /// Key prefix for the default activity type; the sales team's internal id is appended
        /// without a separator, so team 12 gives "DefaultActivityType12".
        /// </summary>
        private const string DefaultActivityType = "DefaultActivityType";
        /// <summary>
        /// Setting key for the planning day start time, stored as a count of seconds.
        /// </summary>
        private const string StartPlaninnigActivity = "StartPlaninnigActivity";
        private readonly ActivityCalendarPlanningWebServiceClient _activityCalendarPlanningWebServiceClient;
        private readonly ActivityFactory _activityFactory;
        private readonly ActivityRepository _activityRepository;
        /// <summary>
        /// Settings in the "ActivitySavedSourceSettings" group; these hold only the saved activity
        /// sources, kept apart from the general settings in _applicationSettings.
        /// </summary>
        private readonly IApplicationSettings _activitySourceApplicationSettings;
        private readonly IApplicationSettings _applicationSettings;
        /// <summary>
        /// Cache of the current user's future Opened and Scheduled customer activities, keyed by
        /// customer internal id and then by activity internal id. It stays null until
        /// InitCustomersWithPlannedActivityToFutureForCurrentUserIfNeededAsync builds it, and the
        /// Add and Delete callbacks change nothing while it is null.
        /// </summary>
        private Dictionary<int, Dictionary<int, CustomerActivity>> _customersWithPlannedActivityToFuture;
        private readonly ActivitiesOptimisationSettings _activitiesOptimisationSettings;
        private IOperationLog _operationLog;
        /// <summary>
        /// Only the parameterless constructor assigns this, so an instance built through the
        /// internal constructor hands a null calendar presenter to the presenters it creates.
        /// </summary>
        private readonly CalendarPresenter _calendarPresenter;

        /// <summary>
        /// Runs the internal constructor first and then assigns the settings, web-service client,
        /// repository, factory and optimisation settings again with new instances. The calendar
        /// presenter is built from this second optimisation-settings object, which is the same one
        /// the ActivitiesOptimisationSettings property exposes.
        /// </summary>
        public ActivitiesPresenter() : this(new OperationLog())
        {
            _applicationSettings = ApplicationSessionContext.Instance.ApplicationSettingsFactory.Create();
            _activityCalendarPlanningWebServiceClient = new ActivityCalendarPlanningWebServiceClient(ApplicationSessionContext.Instance.ServerBasePath);
            _activitySourceApplicationSettings = ApplicationSessionContext.Instance.ApplicationSettingsFactory.CreateWithGroup("ActivitySavedSourceSettings");
            _activityRepository = new ActivityRepository();
            _activityFactory = new ActivityFactory();
            _activitiesOptimisationSettings = new ActivitiesOptimisationSettings();
            _calendarPresenter = new CalendarPresenter(_activitiesOptimisationSettings);
        }

        /// <summary>
        /// Takes the operation log from the caller, which is later passed to
        /// ActivitiesListPresenter. Every other dependency is created from the session context.
        /// </summary>
        internal ActivitiesPresenter(IOperationLog operationLog)
        {
            _operationLog = operationLog;
            _applicationSettings = ApplicationSessionContext.Instance.ApplicationSettingsFactory.Create();
            _activityCalendarPlanningWebServiceClient = new ActivityCalendarPlanningWebServiceClient(ApplicationSessionContext.Instance.ServerBasePath);
            _activitySourceApplicationSettings = ApplicationSessionContext.Instance.ApplicationSettingsFactory.CreateWithGroup("ActivitySavedSourceSettings");
            _activityRepository = new ActivityRepository();
            _activityFactory = new ActivityFactory();
            _activitiesOptimisationSettings = new ActivitiesOptimisationSettings();
        }

        /// <summary>
        /// Returns a new CustomerPresenter on each read, so no customer state is shared between
        /// reads.
        /// </summary>
        public CustomerPresenter AvailableCustomers { get { return new CustomerPresenter(); } }
        public ActivitiesOptimisationSettings ActivitiesOptimisationSettings { get { return _activitiesOptimisationSettings; } }

        /// <summary>
        /// Writes the start time and derived end into the caller's data object before saving, so
        /// the caller sees those values afterwards. For example, a start of 9:00 with 45 minutes
        /// duration gives an end of 9:45. The result type is always Successful, and a failure
        /// inside the save surfaces as an exception.
        /// </summary>
        public async Task<RequestActivityServiceResult<CustomerActivity>> AddCustomerActivityAsync(CustomerActivityDataForActivitiesDailyPlan customerActivityData, DateTime startTime)
        {
            var resultType = RequestActivityServiceResultType.Successful;
            var user = ApplicationSessionContext.Instance.CurrentUser;

            customerActivityData.Start = startTime;
            customerActivityData.End = customerActivityData.Start.Value.AddMinutes(customerActivityData.DurationInMinutes);
            var activity = await AddActivitiesToDailyPlanUsingBl(startTime, customerActivityData, user);
            return new RequestActivityServiceResult<CustomerActivity>(activity, resultType);
        }

        /// <summary>
        /// Removes the saved default activity type for this sales team, so GetDefaultActivityType
        /// returns null for it until one is saved again.
        /// </summary>
        public void DiscardDefaultActivityType(SalesTeam salesTeam)
        {
            _applicationSettings.DiscardSetting(DefaultActivityType + salesTeam.BlSalesTeam.SalesTeamInternalId);
        }

        /// <summary>
        /// Merges three activity sources into one list presenter. The current user's local
        /// activities are loaded only when withCurrentUserActivities is set, and otherwise the
        /// presenter receives a null collection. Subordinates' activities come from the web
        /// service. External-calendar activities are included only when external calendars are
        /// active, at least one calendar is selected, and the status filter is empty or includes
        /// Scheduled. An empty or null status list means all statuses.
        /// </summary>
        public async Task<RequestActivityServiceResult<ActivitiesListPresenter>> GetActivitiesListPresenterAsync(DateTime start, DateTime end, bool withCurrentUserActivities, IEnumerable<ActivitySubordinateSource> subordinates,
            IEnumerable<ActivityExternalCalendarSource> calendars, params ActivityStatus[] statuses)
        {
            // Converts the requested dates into the current user's day boundaries. These
            // boundaries are used for the local filter, while the external calendars get the raw
            // start and end.
            var timeSet = CalendarDateStorage.Instance.GetDayTime(ApplicationSessionContext.Instance.CurrentUser, start, end);
            var startTime = timeSet.Item1;
            var endTime = timeSet.Item2;

            var activitiesFromExternalCalendar = new List<Activity>();
            if (ApplicationSessionContext.Instance.ExternalCalendarSettings.AreExternalCalendarsActive)
            {
                // Materialises the calendars once, so Any and the manager call do not enumerate a
                // lazy sequence twice.
                var calendarsArray = calendars as ActivityExternalCalendarSource[] ?? calendars.ToArray();
                if (calendarsArray.Any())
                {
                    // External-calendar entries are only treated as Scheduled, so they are skipped
                    // when the caller asks only for other statuses.
                    if (statuses == null || (statuses.Length == 0) || (statuses.Contains(ActivityStatus.Scheduled)))
                    {
                        var externalCalendarActivities = await ApplicationSessionContext.Instance.ExternalCalendarManager.GetActivitiesAsync(start, end, calendarsArray);
                        foreach (ExternalCalendarActivity externalActivity in externalCalendarActivities)
                            activitiesFromExternalCalendar.Add(new NonCustomerActivity(new NonCustomerActivityFromExternalCalendar(externalActivity)));
                    }
                }
            }

            var filter = new ActivityCollectionFilterBuilder();
            filter.FilterActivitiesWitihinTimeSpan(startTime, endTime);
            filter.FilterActivitiesWithStatuses(ToBlContractActivityStatusCollection(statuses));
            filter.FilterActivitiesForUser(ApplicationSessionContext.Instance.CurrentUser.BlUser);

            ActivityCollection activityCollection = null;
            if (withCurrentUserActivities)
            {
                // The local collection is loaded inside the scheduler; activityCollection stays
                // null when current-user activities are not requested.
                await CustomTaskScheduler.Schedule(() =>
                {
                    activityCollection = new ActivityCollection(ApplicationSessionContext.Instance.CurrentUser.BlUser);
                    activityCollection.LoadItems(filter);
                });
            }

            var activitiesFromService = new Dictionary<User, List<Activity>>();
            // Service day boundaries are computed with a null user, so they can differ from the
            // current user's boundaries computed above.
            timeSet = CalendarDateStorage.Instance.GetDayTime(null, start, end);
            var startService = timeSet.Item1;
            var endService = timeSet.Item2;

            // Returns the first failure, if any. On failure activitiesFromService stays empty, but
            // the presenter is still built with the local and external activities.
            var result = await GetActivitiesFromService(startService, endService, subordinates, activitiesFromService);

            // The web service receives no status filter, so subordinate activities are filtered by
            // status here, after loading. Keys is copied with ToList because the dictionary values
            // are replaced while looping.
            if (statuses != null && statuses.Length != 0)
            {
                foreach (var subordinateUser in activitiesFromService.Keys.ToList())
                {
                    var newActivities = activitiesFromService[subordinateUser].Where(x => statuses.Contains(x.Status)).ToList();
                    activitiesFromService[subordinateUser] = newActivities;
                }
            }
            // The presenter's range is the later of the two start boundaries and the later of the
            // two end boundaries. Both comparisons use greater-than.
            return new RequestActivityServiceResult<ActivitiesListPresenter>(new ActivitiesListPresenter(
                activityCollection, activitiesFromService, activitiesFromExternalCalendar, _activityRepository, DeleteActivityFromPlannedActivityToFuture, AddActivityToPlannedActivityToFuture, statuses,
                startTime > startService ? startTime : startService, endTime > endService ? endTime : endService, _calendarPresenter, _activitiesOptimisationSettings, false, false, null, _operationLog), result);
        }

        /// <summary>
        /// Passes the day start time as an unawaited task, so the dashboard presenter resolves it
        /// itself.
        /// </summary>
        public DashboardActivitiesPresenter GetDashboardActivitiesPresenter()
        {
            return new DashboardActivitiesPresenter(_activityRepository, _calendarPresenter, _activitiesOptimisationSettings, DeleteActivityFromPlannedActivityToFuture, AddActivityToPlannedActivityToFuture, GetDayStartTimeAsync(), null);
        }

        /// <summary>
        /// While a trip is running the date is passed as null, so the presenter is not pinned to
        /// the given date.
        /// </summary>
        public DashboardActivitiesPresenter GetEditRoutePresenter(DateTime dateTime)
        {
            DateTime? resultDateTime;
            if (ApplicationSessionContext.Instance.CurrentTrip != null)
                resultDateTime = null;
            else
                resultDateTime = dateTime;

            return new DashboardActivitiesPresenter(_activityRepository, _calendarPresenter, _activitiesOptimisationSettings, DeleteActivityFromPlannedActivityToFuture, AddActivityToPlannedActivityToFuture, GetDayStartTimeAsync(), resultDateTime);
        }

        /// <summary>
        /// Optimisation availability and travel-time use are awaited here, but the day start time
        /// is passed on as a task.
        /// </summary>
        public async Task<OptimizeDailyActivitiesPresenter> GetOptimizeDailyActivitiesPresenterAsync(DateTime date)
        {
            var selectedDate = date;
            var calendarPresenter = _calendarPresenter;
            var dayStartTime = GetDayStartTimeAsync();
            var isOptimisationAvailable = await _activitiesOptimisationSettings.GetIsOptimisationAvailableAsync();
            var useTravelTimes = await _activitiesOptimisationSettings.GetUseTravelTimesAsync();

            return new OptimizeDailyActivitiesPresenter(selectedDate, calendarPresenter, dayStartTime, isOptimisationAvailable, useTravelTimes);
        }

        /// <summary>
        /// Reads the shared static collection of all available customer-activity types. Its
        /// contents depend on the last LoadItems call made on it, for example from
        /// GetAllAvailableActivityTypes.
        /// </summary>
        public async Task<CollectionPresenter<CodelistItem>> GetAllAvailableTypesAsync()
        {
            CodelistItemCollection collection = null;

            await CustomTaskScheduler.Schedule(() => { collection = Ixritec.BusinessLayer.Activities.CustomerActivity.AllAvailableTypes; });

            return await collection.GetCodelistValuesAsync();
        }

        /// <summary>
        /// Returns contacts from all of the current user's customers, filtered by full text when
        /// searchText is not blank. A blank or null searchText returns every contact.
        /// </summary>
        public async Task<CollectionPresenter<ActivityContact>> GetAvailableContactsAsync(string searchText = null)
        {
            var contacts = new List<ActivityContact>();

            await CustomTaskScheduler.Schedule(() =>
            {
                // True is passed to GetAllContacts. The results are ordered by surname.
                var customerContacts = ApplicationSessionContext.Instance.CurrentUser.BlUser.GetAllContacts(true);

                var filter = new CustomerContactCollectionFilterBuilder();

                if (!string.IsNullOrWhiteSpace(searchText))
                {
                    filter.FilterCustomersUsingFulltext(searchText);
                }

                customerContacts.LoadItems(filter, BusinessLayer.Customers.CustomerContactSorting.SurnameAscending);
                contacts.AddRange(customerContacts.Select(customerContact => new ActivityContact(customerContact)));
            });

            return new CollectionPresenter<ActivityContact>(contacts);
        }

        /// <summary>
        /// Returns only the contacts linked to the given customer, filtered by full text when
        /// searchText is not blank.
        /// </summary>
        public async Task<CollectionPresenter<ActivityContact>> GetAvailableCustomerRelatedContactsAsync(Customer customer, string searchText = null)
        {
            var contacts = new List<ActivityContact>();

            await CustomTaskScheduler.Schedule(() =>
            {
                // The cast below assumes that the relationship filter returns only customer-to-contact relations.
                var contactRelationships = customer.BlCustomer.GetRelationsFromCustomer(ApplicationSessionContext.Instance.CurrentUser.BlUser, true);

                var filter = new RelationFromCustomerCollectionFilterBuilder();
                filter.FilterRelationshipsToContact();

                if (!string.IsNullOrWhiteSpace(searchText))
                {
                    filter.FilterCustomersUsingFulltext(searchText);
                }

                contactRelationships.LoadItems(filter);

                contacts.AddRange(contactRelationships.Select(x => new ActivityContact(((CustomerToContactRelation)x).Contact)));
            });

            return new CollectionPresenter<ActivityContact>(contacts);
        }

        /// <summary>
        /// Returns an empty collection when external calendars are inactive. Otherwise each
        /// returned calendar is given its display colour from the shared colour manager.
        /// </summary>
        public async Task<CollectionPresenter<ActivityExternalCalendarSource>> GetAvailableExternalCalendarsAsync()
        {
            var calendarsContainer = new CollectionPresenter<ActivityExternalCalendarSource>(new List<ActivityExternalCalendarSource>());
            if (ApplicationSessionContext.Instance.ExternalCalendarSettings.AreExternalCalendarsActive)
            {
                calendarsContainer = await ApplicationSessionContext.Instance.ExternalCalendarManager.GetCalendarsAsync();
                foreach (var currentCalendar in calendarsContainer)
                    currentCalendar.Collor = ActivitySourceColorManager.Instance.GetActivitySourceColor(currentCalendar);
            }
            return calendarsContainer;
        }

        /// <summary>
        /// The filter is built on the calling thread and applied inside the scheduled work. Each
        /// loaded template is cast to the business-layer activities-list template, which relies on
        /// the filter returning only that kind.
        /// </summary>
        public async Task<CollectionPresenter<ActivitiesListPrintTemplate>> GetAvailablePrintTemplatesAsync()
        {
            var filter = new PrintTemplateCollectionFilterBuilder();

            filter.FilterActivitiesListPrintTemplates();
            filter.FilterSupportedPrintTemplateFormats(ApplicationSessionContext.Instance.SupportedPrintTemplateFormats);

            CollectionPresenter<Ixritec.ApplicationLayer.PrintTemplates.ActivitiesListPrintTemplate> result = null;
            
            await CustomTaskScheduler.Schedule(() =>
            {
                PrintTemplateCollection PrintTemplateCollection = new PrintTemplateCollection();
                PrintTemplateCollection.LoadItems(filter); 

                result = new CollectionPresenter<Ixritec.ApplicationLayer.PrintTemplates.ActivitiesListPrintTemplate>(
                    PrintTemplateCollection.Select(x => new Ixritec.ApplicationLayer.PrintTemplates.ActivitiesListPrintTemplate((Ixritec.BusinessLayer.PrintTemplates.ActivitiesListPrintTemplate)x)).ToList());
            });
            return result;
        }


        /// <summary>
        /// Wraps the single team in a list and reuses GetAllAvailableActivityTypes inside the
        /// scheduler, because that method loads business-layer data.
        /// </summary>
        public async Task<CollectionPresenter<CodelistItem>> GetAvailableTypesForSalesTeamAsync(SalesTeam salesTeam)
        {
            var codelistItems = new List<CodelistItem>();
            await CustomTaskScheduler.Schedule(() =>
            {
                var returnedValues = GetAllAvailableActivityTypes(new List<SalesTeam>() { salesTeam });
                codelistItems.AddRange(returnedValues);
            });
            return new CollectionPresenter<CodelistItem>(codelistItems);
        }

        /// <summary>
        /// Returns the types the business layer allows for this user and customer pair, converted
        /// to codelist values after the load completes.
        /// </summary>
        public async Task<CollectionPresenter<CodelistItem>> GetAvailableTypesForUserAndCustomerAsync(User user, Customer customer)
        {
            CodelistItemCollection codelistItemCollection = null;
            await CustomTaskScheduler.Schedule(() => { codelistItemCollection = Ixritec.BusinessLayer.Activities.CustomerActivity.GetAvailableTypesForUserAndCustomer(user.BlUser, customer.BlCustomer); });
            return await codelistItemCollection.GetCodelistValuesAsync();
        }

        /// <summary>
        /// Loads the sales teams the user belongs to, then the activity types of all those teams
        /// together.
        /// </summary>
        public async Task<CollectionPresenter<CodelistItem>> GetAvailableTypesForUserAsync(User user)
        {
            var codelistItems = new List<CodelistItem>();

            var col = await user.GetSalesTeamsForUserOnlyAsync();
            var userSalesTeams = col;

            await CustomTaskScheduler.Schedule(() =>
            {
                var returnedValues = GetAllAvailableActivityTypes(userSalesTeams);
                codelistItems.AddRange(returnedValues);
            });

            return new CollectionPresenter<CodelistItem>(codelistItems);
        }

        /// <summary>
        /// The six CodelistN label and values pairs below all follow one pattern: read the static
        /// business-layer property inside the scheduler, then convert the values outside it.
        /// </summary>
        public async Task<string> GetCodelist1LabelAsync()
        {
            string result = null;
            await CustomTaskScheduler.Schedule(() => { result = Ixritec.BusinessLayer.Activities.Activity.Codelist1Label; });
            return result;
        }

        public async Task<CollectionPresenter<CodelistItem>> GetCodelist1PossibleValuesAsync()
        {
            CodelistItemCollection codelistItemCollection = null;
            await CustomTaskScheduler.Schedule(() => { codelistItemCollection = Ixritec.BusinessLayer.Activities.Activity.Codelist1PossibleValues; });
            return await codelistItemCollection.GetCodelistValuesAsync();
        }

        public async Task<string> GetCodelist2LabelAsync()
        {
            string result = null;
            await CustomTaskScheduler.Schedule(() => { result = Ixritec.BusinessLayer.Activities.Activity.Codelist2Label; });
            return result;
        }

        public async Task<CollectionPresenter<CodelistItem>> GetCodelist2PossibleValuesAsync()
        {
            CodelistItemCollection codelistItemCollection = null;
            await CustomTaskScheduler.Schedule(() => { codelistItemCollection = Ixritec.BusinessLayer.Activities.Activity.Codelist2PossibleValues; });
            return await codelistItemCollection.GetCodelistValuesAsync();
        }

        public async Task<string> GetCodelist3LabelAsync()
        {
            string result = null;
            await CustomTaskScheduler.Schedule(() => { result = Ixritec.BusinessLayer.Activities.Activity.Codelist3Label; });
            return result;
        }

        public async Task<CollectionPresenter<CodelistItem>> GetCodelist3PossibleValuesAsync()
        {
            CodelistItemCollection codelistItemCollection = null;
            await CustomTaskScheduler.Schedule(() => { codelistItemCollection = Ixritec.BusinessLayer.Activities.Activity.Codelist3PossibleValues; });
            return await codelistItemCollection.GetCodelistValuesAsync();
        }

        public async Task<string> GetCodelist4LabelAsync()
        {
            string result = null;
            await CustomTaskScheduler.Schedule(() => { result = Ixritec.BusinessLayer.Activities.Activity.Codelist4Label; });
            return result;
        }

        public async Task<CollectionPresenter<CodelistItem>> GetCodelist4PossibleValuesAsync()
        {
            CodelistItemCollection codelistItemCollection = null;
            await CustomTaskScheduler.Schedule(() => { codelistItemCollection = Ixritec.BusinessLayer.Activities.Activity.Codelist4PossibleValues; });
            return await codelistItemCollection.GetCodelistValuesAsync();
        }

        public async Task<string> GetCodelist5LabelAsync()
        {
            string result = null;
            await CustomTaskScheduler.Schedule(() => { result = Ixritec.BusinessLayer.Activities.Activity.Codelist5Label; });
            return result;
        }

        public async Task<CollectionPresenter<CodelistItem>> GetCodelist5PossibleValuesAsync()
        {
            CodelistItemCollection codelistItemCollection = null;
            await CustomTaskScheduler.Schedule(() => { codelistItemCollection = Ixritec.BusinessLayer.Activities.Activity.Codelist5PossibleValues; });
            return await codelistItemCollection.GetCodelistValuesAsync();
        }

        public async Task<string> GetCodelist6LabelAsync()
        {
            string result = null;
            await CustomTaskScheduler.Schedule(() => { result = Ixritec.BusinessLayer.Activities.Activity.Codelist6Label; });
            return result;
        }

        public async Task<CollectionPresenter<CodelistItem>> GetCodelist6PossibleValuesAsync()
        {
            CodelistItemCollection codelistItemCollection = null;
            await CustomTaskScheduler.Schedule(() => { codelistItemCollection = Ixritec.BusinessLayer.Activities.Activity.Codelist6PossibleValues; });
            return await codelistItemCollection.GetCodelistValuesAsync();
        }

        /// <summary>
        /// Copies are only allowed for the current user, and a NotSupportedException is thrown
        /// otherwise. A destination day before today throws ArgumentException. Both days are turned
        /// into the user's day boundaries, so the copy works on full planning days rather than
        /// calendar midnights.
        /// </summary>
        public CopyActivitiesPresenter GetCopyActivitiesPresenter(DateTime sourceDate, DateTime destinationDate, Ixritec.ApplicationLayer.Users.User user)
        {
            if (user.UserInternalId != ApplicationSessionContext.Instance.CurrentUser.UserInternalId)
            {
                throw new NotSupportedException(
                    "Master of the feature said, that we will not support this part of the funcionality.");
            }

            if (destinationDate.Date < CurrentDateTime.Instance.Get().Date)
            {
                throw new ArgumentException("destinationDay");
            }

            var sourceDayTime = CalendarDateStorage.Instance.GetDayTime(user, sourceDate.Date, sourceDate.Date);
            var destinationDayTime = CalendarDateStorage.Instance.GetDayTime(user, destinationDate.Date, destinationDate.Date);

            // Passes the callbacks in add-then-delete order, which is the reverse of the order the
            // list and dashboard presenters take them in.
            return new CopyActivitiesPresenter(sourceDayTime.Item1, sourceDayTime.Item2, destinationDayTime.Item1,
                destinationDayTime.Item2, AddActivityToPlannedActivityToFuture,
                DeleteActivityFromPlannedActivityToFuture, _calendarPresenter);
        }

        /// <summary>
        /// The week variant checks the destination week's last day, so a week that has started but
        /// not yet ended is still accepted as a destination.
        /// </summary>
        public CopyActivitiesPresenter GetCopyActivitiesPresenter(Week sourceWeek, Week destinationWeek, Ixritec.ApplicationLayer.Users.User user)
        {
            if (user.UserInternalId != ApplicationSessionContext.Instance.CurrentUser.UserInternalId)
            {
                throw new NotSupportedException(
                    "Master of the feature said, that we will not support this part of the funcionality.");
            }

            if (destinationWeek.EndDayOfWeek.Date < CurrentDateTime.Instance.Get().Date)
            {
                throw new ArgumentException("destinationWeek");
            }

            var sourceDayTime = CalendarDateStorage.Instance.GetDayTime(user, sourceWeek.StartDayOfWeek.Date,
                sourceWeek.EndDayOfWeek.Date);
            var destinationDayTime = CalendarDateStorage.Instance.GetDayTime(user, destinationWeek.StartDayOfWeek.Date,
                destinationWeek.EndDayOfWeek.Date);

            return new CopyActivitiesPresenter(sourceDayTime.Item1, sourceDayTime.Item2, destinationDayTime.Item1, destinationDayTime.Item2,
                AddActivityToPlannedActivityToFuture, DeleteActivityFromPlannedActivityToFuture, _calendarPresenter);
        }

        /// <summary>
        /// A start time saved through SaveStartPlaninnigActivity wins; without a valid saved value
        /// the application-wide day start time is used.
        /// </summary>
        public async Task<TimeSpan> GetDayStartTimeAsync()
        {
            var activityStartTime = GetStartPlaninnigActivity();
            if (activityStartTime != null) return activityStartTime.Value;
            return await ApplicationOptions.Instance.GetDayStartTimeAsync();
        }

        public async Task<string> GetDecimalFieldLabelAsync()
        {
            string result = null;
            await CustomTaskScheduler.Schedule(() => { result = Ixritec.BusinessLayer.Activities.Activity.DecimalFieldLabel; });
            return result;
        }

        /// <summary>
        /// Runs the settings lookup and the codelist load inside the scheduler, and returns null
        /// when no valid default has been saved.
        /// </summary>
        public async Task<CodelistItem> GetDefaultActivityTypeAsync(SalesTeam salesTeam)
        {
            CodelistItem result = null;
            await CustomTaskScheduler.Schedule(() => { result = GetDefaultActivityType(salesTeam); });
            return result;
        }

        /// <summary>
        /// Picks the default type through DefaultActivityTypeSelector, which uses the current-user
        /// path or the subordinate path depending on whether the user is the one signed in.
        /// </summary>
        public async Task<CodelistItem> GetDefaultActivityTypeForUserAndCustomerAsync(User user, Customer customer)
        {
            CodelistItem defaultActivityType = null;
            await CustomTaskScheduler.Schedule(() => { defaultActivityType = GetDefaultActivityTypeForUserAndCustomer(user, customer); });

            return defaultActivityType;
        }

        public async Task<CollectionPresenter<CodelistItem>> GetEventPurposePossibleValuesAsync()
        {
            CodelistItemCollection codelistItemCollection = null;
            await CustomTaskScheduler.Schedule(() => { codelistItemCollection = Ixritec.BusinessLayer.Activities.NonCustomerActivity.PurposePossibleValues; });
            return await codelistItemCollection.GetCodelistValuesAsync();
        }

        public async Task<CollectionPresenter<CodelistItem>> GetEventTypesPossibleValuesAsync()
        {
            CodelistItemCollection codelistItemCollection = null;
            await CustomTaskScheduler.Schedule(() => { codelistItemCollection = Ixritec.BusinessLayer.Activities.NonCustomerActivity.AllAvailableTypes; });
            return await codelistItemCollection.GetCodelistValuesAsync();
        }

        /// <summary>
        /// Orders event types by sequence number with missing numbers last, then by value. For
        /// example, sequences 2, null and 1 give the order 1, 2, null. Returns null when no event
        /// types exist.
        /// </summary>
        public async Task<CodelistItem> GetDefaultEventTypeAsync()
        {
            return (await GetEventTypesPossibleValuesAsync()).OrderBy(x => x.SequenceNumber ?? int.MaxValue).ThenBy(x => x.Value).FirstOrDefault();
        }

        public async Task<string> GetIntegerFieldLabelAsync()
        {
            string result = null;
            await CustomTaskScheduler.Schedule(() => { result = Ixritec.BusinessLayer.Activities.Activity.IntegerFieldLabel; });
            return result;
        }

        /// <summary>
        /// Returns false when the future-activity lookup gives a null value, which covers a
        /// customer with no cache entry and a failed service call. The result type from the lookup
        /// is passed through in both cases.
        /// </summary>
        public async Task<RequestActivityServiceResult<bool>> GetIsActivityPlannedToFutureAsync(User user, Customer customer)
        {
            var result = false;
            var actitvitesFromFutureResult = await GetActivitiesPlanedToFuture(user, customer);
            if (actitvitesFromFutureResult.Value != null)
                result = actitvitesFromFutureResult.Value.Any();
            return new RequestActivityServiceResult<bool>(result, actitvitesFromFutureResult.Type);
        }

        /// <summary>
        /// Picks the earliest-starting future activity, or null when there is none or the lookup
        /// failed.
        /// </summary>
        public async Task<RequestActivityServiceResult<CustomerActivity>> GetNextPlanedDayAsync(User user, Customer customer)
        {
            CustomerActivity result = null;
            var actitvitesFromFutureResult = await GetActivitiesPlanedToFuture(user, customer);
            var future = actitvitesFromFutureResult.Value;
            if (future != null)
            {
                var firsOrDefault = future.OrderBy(x => x.Start).FirstOrDefault();
                if (firsOrDefault != null)
                    result = firsOrDefault;
            }
            return new RequestActivityServiceResult<CustomerActivity>(result, actitvitesFromFutureResult.Type);
        }

        /// <summary>
        /// Starts from tomorrow at the current time of day and skips every configured weekend day.
        /// For example, a Friday with Saturday and Sunday as weekend days gives Monday.
        /// </summary>
        public DateTime GetNextWorkingDate()
        {
            var resultDate = CurrentDateTime.Instance.Get().AddDays(1);
            while (ApplicationSessionContext.Instance.WeekSettings.WeekendDays.Contains(resultDate.DayOfWeek))
            {
                resultDate = resultDate.AddDays(1);
            }
            return resultDate;
        }

        public async Task<CollectionPresenter<CodelistItem>> GetNoOrderReasonPossibleValuesAsync()
        {
            CodelistItemCollection codelistItemCollection = null;
            await CustomTaskScheduler.Schedule(() => { codelistItemCollection = Ixritec.BusinessLayer.Activities.CustomerActivity.NoOrderReasonPossibleValues; });
            return await codelistItemCollection.GetCodelistValuesAsync();
        }

        public async Task<CollectionPresenter<CodelistItem>> GetOutOfPositionStartReasonPossibleValuesAsync()
        {
            CodelistItemCollection codelistItemCollection = null;
            await CustomTaskScheduler.Schedule(() => { codelistItemCollection = Ixritec.BusinessLayer.Activities.CustomerActivity.OutOfPositionStartReasonPossibleValues; });
            return await codelistItemCollection.GetCodelistValuesAsync();
        }

        public async Task<CollectionPresenter<CodelistItem>> GetOutOfPositionEndReasonPossibleValuesAsync()
        {
            CodelistItemCollection codelistItemCollection = null;
            await CustomTaskScheduler.Schedule(() => { codelistItemCollection = Ixritec.BusinessLayer.Activities.CustomerActivity.OutOfPositionEndReasonPossibleValues; });
            return await codelistItemCollection.GetCodelistValuesAsync();
        }

        /// <summary>
        /// Activities that are not from the local database get a filter that keeps only reasons
        /// without a mandatory photo. Local activities see every reason.
        /// </summary>
        public async Task<CollectionPresenter<ActivityNoVisitReasonCodelistItem>> GetNoVisitReasonPossibleValuesAsync(CustomerActivity activity)
        {
            NoVisitReasonCodelistItemCollection codelistItemCollection = null;
            await CustomTaskScheduler.Schedule(() => { codelistItemCollection = Ixritec.BusinessLayer.Activities.Activity.NoVisitReasonPossibleValues; });

            var filter = new NoVisitReasonCodelistItemCollectionFilterBuilder();
            if (!activity.IsFromLocalDatabase)
                filter.FilterCodelistsWithoutMandatoryPhotoOnly();

            return await codelistItemCollection.GetActivityNoVisitReasonCodelistValuesAsync(filter);
        }

        /// <summary>
        /// Unlike the other codelist reads, this one reads the static property directly instead of
        /// through CustomTaskScheduler.
        /// </summary>
        public async Task<CollectionPresenter<CodelistItem>> GetPurposePossibleValuesAsync()
        {
            return await Ixritec.BusinessLayer.Activities.CustomerActivity.PurposePossibleValues.GetCodelistValuesAsync();
        }

        /// <summary>
        /// Restores the saved sources by matching each stored key against the calendars and
        /// subordinates that are currently available. Keys with no match are discarded from
        /// settings, so sources that no longer exist drop out permanently. The external calendars
        /// and subordinates are only loaded when at least one key is saved.
        /// </summary>
        public async Task<CollectionPresenter<IActivitySource>> GetSavedActivitySourcesAsync()
        {
            var sources = new List<IActivitySource>();
            // ToList copies the keys so that DiscardSetting inside the loop does not change the
            // sequence being iterated.
            var identifiers = _activitySourceApplicationSettings.GetSettingKeysStartingOn(ActivitySourcePrefix).ToList();

            if (identifiers.Any())
            {
                var allSources = new List<IActivitySource>();
                allSources.AddRange(await GetAvailableExternalCalendarsAsync());
                allSources.AddRange(await GetSubordinatesOfCurrentlySignedUserAsync());

                foreach (var identifier in identifiers)
                {
                    // Strips the prefix and its underscore. For example, "ActivitySource_abc"
                    // gives "abc".
                    var key = identifier.Substring(ActivitySourcePrefix.Length + 1);
                    var currentSource = allSources.FirstOrDefault(x => x.UniqueIdentifier == key);

                    if (currentSource != null)
                        sources.Add(currentSource);
                    else
                        _activitySourceApplicationSettings.DiscardSetting(identifier);
                }
            }

            return new CollectionPresenter<IActivitySource>(sources);
        }

        /// <summary>
        /// Returns null when no value is stored or the value does not parse as an integer. For
        /// example, a stored "30600" gives 8:30.
        /// </summary>
        public TimeSpan? GetStartPlaninnigActivity()
        {
            var startTimeString = _applicationSettings.GetSettingAsString(StartPlaninnigActivity);
            var seconds = 0;
            if (startTimeString == null || (!int.TryParse(startTimeString, out seconds)))
                return null;
            else return new TimeSpan(0, 0, 0, seconds);
        }

        /// <summary>
        /// Lists the signed-in user's subordinates without the user themself, each given a display
        /// colour. The full-text regex filter is applied after loading, on the application-layer
        /// objects.
        /// </summary>
        public async Task<CollectionPresenter<ActivitySubordinateSource>> GetSubordinatesOfCurrentlySignedUserAsync(string fulltext = null)
        {
            var subordinates = new List<ActivitySubordinateSource>();
            await CustomTaskScheduler.Schedule(() =>
            {
                var filter = new UserCollectionFilterBuilder();
                filter.FilterSubordinatesOfUser(ApplicationSessionContext.Instance.CurrentUser.BlUser);

                var busUserColetion = new UserCollection();
                busUserColetion.LoadItems(filter);

                foreach (var subordinate in busUserColetion)
                {
                    if (subordinate.UserInternalId != ApplicationSessionContext.Instance.CurrentUser.UserInternalId)
                    {
                        var uiSubordinate = new ActivitySubordinateSource(subordinate);
                        uiSubordinate.Collor =
                            ActivitySourceColorManager.Instance.GetActivitySourceColor(uiSubordinate);
                        subordinates.Add(uiSubordinate);
                    }
                }
            });

            var regexFilter = new RegexFilter<ActivitySubordinateSource>();
            return new CollectionPresenter<ActivitySubordinateSource>(regexFilter.FilterCollection(fulltext, subordinates));
        }

        public async Task<string> GetTextFieldLabelAsync()
        {
            string result = null;
            await CustomTaskScheduler.Schedule(() => { result = Ixritec.BusinessLayer.Activities.Activity.TextFieldLabel; });
            return result;
        }

        /// <summary>
        /// Any exception from the business-layer print call is captured inside the scheduled work
        /// and rethrown on the caller's side. The export type is cast to the business-layer enum by
        /// its underlying value. A null print file gives a null result.
        /// </summary>
        public async Task<PrintFile> PrintAsync(DateTime dateTime, int daysCount, ActivitiesListPrintTemplate printTemplate, PrintEngineExportType printEngineExportType)
        {
            Ixritec.BusinessLayer.Infrastructure.Printing.PrintFile printFile = null;
            Exception exception = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                try
                {
                    var user = ApplicationSessionContext.Instance.CurrentUser.BlUser;
                    printFile = user.PrintActivities(dateTime, daysCount, printTemplate.BlActivitiesListPrintTemplate, (BusinessLayer.Infrastructure.Printing.PrintEngineExportType)printEngineExportType);
                }
                catch (Exception ex) { exception = ex; }
            });

            if (exception != null) throw exception;

            PrintFile result = null;
            if (printFile != null)
                result = new PrintFile(printFile);
            return result;
        }

        /// <summary>
        /// Replaces the whole saved set. All keys with the prefix are discarded first, then one key
        /// per source is written, with the identifier stored as both the key suffix and the value.
        /// </summary>
        public void SaveActivitySources(IEnumerable<IActivitySource> sources)
        {
            foreach (var identifier in _activitySourceApplicationSettings.GetSettingKeysStartingOn(ActivitySourcePrefix))
                _activitySourceApplicationSettings.DiscardSetting(identifier);

            foreach (var source in sources)
                _activitySourceApplicationSettings.SetSettingAsString($"{ActivitySourcePrefix}_{source.UniqueIdentifier}", source.UniqueIdentifier);
        }

        /// <summary>
        /// Stores the codelist item's internal id as text, which GetDefaultActivityType parses back
        /// with int.TryParse.
        /// </summary>
        public void SaveDefaultActivityType(SalesTeam salesTeam, CodelistItem activityType)
        {
            _applicationSettings.SetSettingAsString(DefaultActivityType + salesTeam.BlSalesTeam.SalesTeamInternalId, activityType.CodelistItemInternalId.ToString());
        }

        /// <summary>
        /// Stores whole seconds as text. For example, 8:30 is stored as "30600". It also pushes the
        /// new start to CalendarDateStorage so later day-boundary calculations use it.
        /// </summary>
        public void SaveStartPlaninnigActivity(TimeSpan startPlaninnigActivity)
        {
            _applicationSettings.SetSettingAsString(StartPlaninnigActivity, startPlaninnigActivity.TotalSeconds.ToString());
            CalendarDateStorage.Instance.ChangeDayStartTime(startPlaninnigActivity);
        }

        /// <summary>
        /// The first three checks are exclusive and run in order: no running trip, another activity
        /// in progress, then activity block on the customer. Only when all three pass are the
        /// duplicate and credit-block checks made, and those two can both add results.
        /// </summary>
        internal async Task<QuickStartActivityValidation> CanQuickStartActivityAsync(Customer customer)
        {
            var failedValidations = new List<QuickStartActivityValidationResult>();
            CustomerActivity duplicatedActivity = null;

            if (ApplicationSessionContext.Instance.CurrentTrip == null)
                failedValidations.Add(new QuickStartActivityValidationResult(QuickStartActivityValidationFailure.NoRunningTrip, ValidationResultType.Error));
            else if (ApplicationSessionContext.Instance.CurrentCustomerActivity != null)
                failedValidations.Add(new QuickStartActivityValidationResult(QuickStartActivityValidationFailure.CannotStartActivityWhenOtherActivitiesAreInProgress, ValidationResultType.Error));
            else if (customer.IsActivityBlocked)
                failedValidations.Add(new QuickStartActivityValidationResult(QuickStartActivityValidationFailure.CannotStartActivityOnCustomerWithActivityBlock, ValidationResultType.Error));
            else
            {
                // With NoCheck the duplicate search is skipped entirely. With ErrorMessage a
                // duplicate is an Error, and with any other option it is a Warning.
                var startDuplicateActivitiesOption = await ApplicationSessionContext.Instance.CurrentUser.Configuration.GetStartDuplicateActivitiesOptionAsync();

                if (startDuplicateActivitiesOption != StartDuplicateActivitiesOption.NoCheck)
                {
                    // Looks only at Scheduled, Confirmed and Opened activities for this customer
                    // within the running trip's days.
                    var relevantActivityStatuses = new List<ActivityStatus> { ActivityStatus.Scheduled, ActivityStatus.Confirmed, ActivityStatus.Opened };
                    var activitiesInCurrentTrip = await GetCustomerActivitiesInCurrentTripAsync(customer.BlCustomer, relevantActivityStatuses);

                    var resultType = startDuplicateActivitiesOption == StartDuplicateActivitiesOption.ErrorMessage ? ValidationResultType.Error : ValidationResultType.Warning;
                    // An already opened activity is reported in preference to a merely planned
                    // one, and either becomes the returned duplicate.
                    var openedActivity = activitiesInCurrentTrip.FirstOrDefault(x => x.Status == ActivityStatus.Opened);
                    if (openedActivity != null)
                    {
                        duplicatedActivity = (CustomerActivity)openedActivity;
                        failedValidations.Add(new QuickStartActivityValidationResult(QuickStartActivityValidationFailure.ActivityForCustomerAlreadyOpened, resultType));
                    }
                    else
                    {
                        var firstFromActivitiesInCurrentTrip = activitiesInCurrentTrip.FirstOrDefault();
                        if (firstFromActivitiesInCurrentTrip != null)
                        {
                            duplicatedActivity = (CustomerActivity)firstFromActivitiesInCurrentTrip;
                            failedValidations.Add(new QuickStartActivityValidationResult(QuickStartActivityValidationFailure.ActivityForCustomerAlreadyPlanned, resultType));
                        }
                    }
                }

                // The credit-block result is only a Warning, and only when the customer is credit
                // blocked and the user has the confirmation popup enabled.
                var CreditBlockedShowConfirmationPopup = await ApplicationSessionContext.Instance.CurrentUser.Configuration.GetIsCreditBlockNotificationEnabledAsync();
                if (customer.IsCreditBlocked && CreditBlockedShowConfirmationPopup)
                {
                    failedValidations.Add(new QuickStartActivityValidationResult(QuickStartActivityValidationFailure.CustomerIsCreditBlocked, ValidationResultType.Warning));
                }
            }

            return new QuickStartActivityValidation(failedValidations, duplicatedActivity);
        }

        /// <summary>
        /// Reloads the given collection limited to the current user before converting it. A null
        /// collection gives an empty list.
        /// </summary>
        internal List<Activity> GetActivities(ActivityCollection activityCollection)
        {
            var activities = new List<Activity>();
            if (activityCollection != null)
            {
                var filter = new ActivityCollectionFilterBuilder();
                filter.FilterActivitiesForUser(ApplicationSessionContext.Instance.CurrentUser.BlUser);
                activityCollection.LoadItems(filter);
                activities.AddRange(activityCollection.Select(x => _activityFactory.CreateActivity(x, ApplicationSessionContext.Instance.CurrentUser, DeleteActivityFromPlannedActivityToFuture, null)));
            }
            return activities;
        }

        /// <summary>
        /// Loads the types for the given teams into the shared static AllAvailableTypes collection
        /// and then reads that collection back, so the load affects what later reads of that
        /// property see. Must be called inside the scheduler, because it touches the business layer
        /// directly.
        /// </summary>
        internal List<CodelistItem> GetAllAvailableActivityTypes(IEnumerable<SalesTeam> salesTeams)
        {
            var filter = new CodelistItemCollectionFilterBuilder();
            filter.FilterCodelistItemForSalesTeams(salesTeams.Select(x => x.BlSalesTeam).ToArray());
            Ixritec.BusinessLayer.Activities.CustomerActivity.AllAvailableTypes.LoadItems(filter);
            return new List<CodelistItem>(Ixritec.BusinessLayer.Activities.CustomerActivity.AllAvailableTypes.Select(x => new CodelistItem(x)));
        }

        /// <summary>
        /// Converts the collection as already loaded, without applying a user filter. A null
        /// collection gives an empty list.
        /// </summary>
        internal List<Activity> GetAlreadyFilteredActivities(ActivityCollection activityCollection)
        {
            var activities = new List<Activity>();
            if (activityCollection != null)
            {
                activities.AddRange(activityCollection.Select(x => _activityFactory.CreateActivity(x, ApplicationSessionContext.Instance.CurrentUser, DeleteActivityFromPlannedActivityToFuture, null)));
            }
            return activities;
        }

        /// <summary>
        /// Returns null when the setting is missing or not numeric, or when the saved id is no
        /// longer among the team's types. As with GetAllAvailableActivityTypes, it reloads the
        /// shared static type collection.
        /// </summary>
        internal CodelistItem GetDefaultActivityType(SalesTeam salesTeam)
        {
            CodelistItem result = null;
            if (int.TryParse(_applicationSettings.GetSettingAsString(DefaultActivityType + salesTeam.BlSalesTeam.SalesTeamInternalId), out var identifier))
            {
                var filter = new CodelistItemCollectionFilterBuilder();
                filter.FilterCodelistItemForSalesTeams(salesTeam.BlSalesTeam);
                Ixritec.BusinessLayer.Activities.CustomerActivity.AllAvailableTypes.LoadItems(filter);
                var activityTypes = Ixritec.BusinessLayer.Activities.CustomerActivity.AllAvailableTypes;
                var type = activityTypes.GetCodelistItem(identifier);
                result = type == null ? null : new CodelistItem(type);
            }
            return result;
        }

        /// <summary>
        /// The selector reads its sales-team data through SalesTeamsDataProvider, which gets this
        /// presenter as a constructor argument.
        /// </summary>
        internal CodelistItem GetDefaultActivityTypeForUserAndCustomer(User user, Customer customer)
        {
            var defaultActivityTypeSelector = new DefaultActivityTypeSelector.DefaultActivityTypeSelector();
            var salesTeamsDataProvider = new SalesTeamsDataProvider(this, user, customer);

            CodelistItem defaultActivityType;
            if (ApplicationSessionContext.Instance.CurrentUser.UserInternalId.Equals(user.UserInternalId))
                defaultActivityType = (CodelistItem)defaultActivityTypeSelector.GetDefaultActivityTypeForCurrentUser(salesTeamsDataProvider);
            else
                defaultActivityType = (CodelistItem)defaultActivityTypeSelector.GetDefaultActivityTypeForSubordinate(salesTeamsDataProvider);
            return defaultActivityType;
        }

        /// <summary>
        /// Clears the travel-time cache for the day before saving, so travel times are recalculated
        /// with the new activity. The activity is created, timed, typed and saved inside the
        /// scheduler, and then added to the future cache. Gamification recalculation and the
        /// recommendations download run only after the save has finished.
        /// </summary>
        private async Task<CustomerActivity> AddActivitiesToDailyPlanUsingBl(DateTime day, CustomerActivityDataForActivitiesDailyPlan customerActivityData, User user)
        {
            CustomerActivity result = null;
            await TravelTimeStorage.ClearCacheAsync(day);
            ActivityCollection activityCollection = new ActivityCollection(user.BlUser);
            await CustomTaskScheduler.Schedule(() =>
            {
                var customerActivity = activityCollection.AddActivity(customerActivityData.Customer.BlCustomer);

                customerActivity.Start = customerActivityData.Start;
                customerActivity.End = customerActivityData.End;
                customerActivity.Type = customerActivityData.ActivityType != null ? customerActivityData.ActivityType.BlCodelistItem : null;
                customerActivity.Save(user.BlUser);

                result = new CustomerActivity(customerActivity, DeleteActivityFromPlannedActivityToFuture, null, null);
                AddActivityToPlannedActivityToFuture(customerActivity);
            });

            await GamificationManager.Instance.RecalculateObjectAsync(GameObjectType.Appointment, result.ActivityInternalId);
            RecommendationsDownloadManager.Instance.DownloadDocumentsInternal(user);

            return result;
        }

        /// <summary>
        /// Ignores activities of other users and does nothing until the cache has been built.
        /// ActivityInternalId must have a value, so only saved activities may be added, and
        /// Dictionary.Add throws if the same activity id is added twice for one customer.
        /// </summary>
        private void AddActivityToPlannedActivityToFuture(Ixritec.BusinessLayer.Activities.CustomerActivity activity)
        {
            if (_customersWithPlannedActivityToFuture != null)
            {
                var customerId = activity.Customer.CustomerInternalId;
                if (ApplicationSessionContext.Instance.CurrentUser.BlUser.UserInternalId == activity.User.UserInternalId)
                {
                    if (_customersWithPlannedActivityToFuture.ContainsKey(customerId))
                        _customersWithPlannedActivityToFuture[customerId].Add(activity.ActivityInternalId.Value, new CustomerActivity(activity, null, null, null));
                    else
                    {
                        var activitiesForSelectedCustomer = new Dictionary<int, CustomerActivity>();
                        activitiesForSelectedCustomer.Add(activity.ActivityInternalId.Value, new CustomerActivity(activity, null, null, null));
                        _customersWithPlannedActivityToFuture.Add(customerId, activitiesForSelectedCustomer);
                    }
                }
            }
        }

        /// <summary>
        /// Removes the activity by id from its customer's entry. An emptied entry stays in the
        /// dictionary, and GetIsActivityPlannedToFutureAsync then reports false for that customer
        /// because the collection has no items.
        /// </summary>
        private void DeleteActivityFromPlannedActivityToFuture(Ixritec.BusinessLayer.Activities.CustomerActivity activity)
        {
            if (_customersWithPlannedActivityToFuture != null && _customersWithPlannedActivityToFuture.ContainsKey(activity.Customer.CustomerInternalId))
                _customersWithPlannedActivityToFuture[activity.Customer.CustomerInternalId].Remove(activity.ActivityInternalId.Value);
        }

        /// <summary>
        /// Loads every subordinate's activities and stops at the first request that does not
        /// succeed. Results go to a private dictionary first and are copied into the caller's
        /// dictionary only when all requests succeeded, so the caller never sees a partial result.
        /// No subordinates gives Successful with nothing added.
        /// </summary>
        private async Task<RequestActivityServiceResultType> GetActivitiesFromService(DateTime start, DateTime end, IEnumerable<ActivitySubordinateSource> subordinates,
            Dictionary<User, List<Activity>> activites)
        {
            var result = RequestActivityServiceResultType.Successful;
            var activitesPrivate = new Dictionary<User, List<Activity>>();
            var activitySubordinateSources = subordinates as ActivitySubordinateSource[] ?? subordinates.ToArray();
            if (activitySubordinateSources.Any())
            {
                var token = await ApplicationSessionContext.Instance.TokenStorage.GetTokenAsync();
                // Shared across subordinates so that a non-customer activity with several
                // attendees is fetched once and reused by attendees identifier.
                var subordinateNonCustomerActivities = new Dictionary<string, NonCustomerActivity>();

                foreach (var subordinate in activitySubordinateSources)
                {
                    var loadedActivites = new List<Activity>();
                    result = await _activityRepository.Execute(() => LoadActivitesFromServiceForUser(start, end, token, subordinate, loadedActivites, subordinateNonCustomerActivities));

                    if (result != RequestActivityServiceResultType.Successful)
                        break;

                    activitesPrivate.Add(subordinate, loadedActivites);
                }
            }

            if (result == RequestActivityServiceResultType.Successful)
            {
                foreach (var pair in activitesPrivate)
                {
                    activites.Add(pair.Key, pair.Value);
                }
            }

            return result;
        }

        /// <summary>
        /// For the current user the answer comes from the local future cache, which is built on
        /// first use. For anyone else it comes from the web service, starting from today's date.
        /// The value is null when the current user has no cache entry for the customer.
        /// </summary>
        private async Task<RequestActivityServiceResult<IEnumerable<CustomerActivity>>> GetActivitiesPlanedToFuture(User user, Customer customer)
        {
            var resultType = RequestActivityServiceResultType.Successful;
            var businessUser = ApplicationSessionContext.Instance.CurrentUser.BlUser;
            IEnumerable<CustomerActivity> nextAppointments = null;
            if (businessUser.UserInternalId == user.UserInternalId)
            {
                await InitCustomersWithPlannedActivityToFutureForCurrentUserIfNeededAsync();
                if (_customersWithPlannedActivityToFuture.ContainsKey(customer.CustomerInternalId))
                    nextAppointments = _customersWithPlannedActivityToFuture[customer.CustomerInternalId].Values;
            }
            else
            {
                var token = await ApplicationSessionContext.Instance.TokenStorage.GetTokenAsync();
                resultType = await _activityRepository.Execute(async () =>
                {
                    nextAppointments = await _activityCalendarPlanningWebServiceClient.GetNextAppointmentsAsync(token.SessionId, user, customer,
                        CurrentDateTime.Instance.Get().Date);
                });
            }
            return new RequestActivityServiceResult<IEnumerable<CustomerActivity>>(nextAppointments, resultType);
        }

        /// <summary>
        /// Builds the cache only when it is still null, so later calls reuse it and the Add and
        /// Delete callbacks keep it current. It covers today onwards, with DateTime.MaxValue as the
        /// upper bound, and only Opened and Scheduled activities of the signed-in user that relate
        /// to a customer.
        /// </summary>
        private async Task InitCustomersWithPlannedActivityToFutureForCurrentUserIfNeededAsync()
        {
            await CustomTaskScheduler.Schedule(() =>
            {
                if (_customersWithPlannedActivityToFuture == null)
                {
                    var businessUser = ApplicationSessionContext.Instance.CurrentUser.BlUser;
                    _customersWithPlannedActivityToFuture = new Dictionary<int, Dictionary<int, CustomerActivity>>();

                    var filter = new ActivityCollectionFilterBuilder();
                    filter.FilterActivitiesWitihinTimeSpan(CurrentDateTime.Instance.Get().Date, DateTime.MaxValue);
                    filter.FilterActivitiesWithStatuses(new[] { Ixritec.BusinessLayer.Activities.ActivityStatus.Opened, Ixritec.BusinessLayer.Activities.ActivityStatus.Scheduled });
                    filter.FilterActivitiesForUser(businessUser);
                    var activityCollection = new ActivityCollection(businessUser);
                    activityCollection.LoadItems(filter);

                    foreach (Ixritec.BusinessLayer.Activities.CustomerActivity activity in activityCollection.Where(x => x.RelatedEntity == Ixritec.BusinessLayer.Activities.RelatedEntity.Customer))
                    {
                        AddActivityToPlannedActivityToFuture(activity);
                    }
                }
            });
        }

        /// <summary>
        /// Requires a running trip, because CurrentTrip is dereferenced. In the two multiday trip
        /// modes the range runs from the trip's calendar date to today's calendar date; in the
        /// other modes it covers only the trip's date. Activities with no trip or with the current
        /// trip are both included.
        /// </summary>
        internal async Task<List<Activity>> GetCustomerActivitiesInCurrentTripAsync(Ixritec.BusinessLayer.Customers.Customer customer, List<ActivityStatus> statuses)
        {
            var result = new List<Activity>();
            var filter = new ActivityCollectionFilterBuilder();
            var startDate = ApplicationSessionContext.Instance.CurrentTrip.CalendarDate;
            var tripMode = await ApplicationSessionContext.Instance.CurrentUser.Configuration.GetTripModeAsync();
            var maxDate = tripMode == TripMode.MultidayStartDayTimeConsidered || tripMode == TripMode.MultidayStartDayTimeNotConsidered ?
                CalendarDateStorage.Instance.GetCalendarDate(ApplicationSessionContext.Instance.CurrentUser, CurrentDateTime.Instance.Get()) : startDate;

            var tuple = CalendarDateStorage.Instance.GetDayTime(ApplicationSessionContext.Instance.CurrentUser, startDate, maxDate);
            var start = tuple.Item1;
            var end = tuple.Item2;

            filter.FilterActivitiesWitihinTimeSpan(start, end);
            filter.FilterActivitiesWhereTripIsEmptyOrIs(ApplicationSessionContext.Instance.CurrentTrip.BlTrip);
            filter.FilterActivitesForCustomer(customer);
            filter.FilterActivitiesWithStatuses(ToBlContractActivityStatusCollection(statuses));
            filter.FilterActivitiesForUser(ApplicationSessionContext.Instance.CurrentUser.BlUser);

            var activityFactory = new ActivityFactory();

            await CustomTaskScheduler.Schedule(() =>
            {
                var activityCollection = new ActivityCollection(ApplicationSessionContext.Instance.CurrentUser.BlUser);
                activityCollection.LoadItems(filter);
                result.AddRange(activityCollection
                    .Select(activity => activityFactory.CreateActivity(activity, ApplicationSessionContext.Instance.CurrentUser, null, null)));
            }
            );

            return result;
        }
        
        /// <summary>
        /// Keeps a customer activity only when it relates to a customer and that customer can be
        /// resolved. Each non-customer activity is tagged with this subordinate. When the same
        /// attendees identifier was already seen for another subordinate, a new activity is built
        /// over the first one's wrapper, so each subordinate gets its own object with its own
        /// RelatedTo.
        /// </summary>
        private async Task LoadActivitesFromServiceForUser(DateTime start, DateTime end, Token token, ActivitySubordinateSource subordinate, List<Activity> loadedActivites, Dictionary<string, NonCustomerActivity> subordinateNonCustomerActivities)
        {
            var customerActivities = await _activityCalendarPlanningWebServiceClient.GetCustomerActivities(token.SessionId, start, end, subordinate);
                foreach (var activity in customerActivities)
                {
                    if (activity.RelatedEntity == RelatedEntity.Customer)
                    {
                        var customer = await activity.GetCustomerAsync();
                        if (customer != null)
                            loadedActivites.Add(activity);
                    }
                }

                var nonCustomerActivities = await _activityCalendarPlanningWebServiceClient.GetNonCustomerActivities(token.SessionId, start, end, subordinate);
                foreach (var activity in nonCustomerActivities)
                {
                    if (subordinateNonCustomerActivities.ContainsKey(activity.AttendeesUniqueIdentifier))
                    {
                        var newActivity = new NonCustomerActivity(subordinateNonCustomerActivities[activity.AttendeesUniqueIdentifier].NonCustomerActivityWrapper);
                        newActivity.RelatedTo = subordinate;
                        loadedActivites.Add(newActivity);
                    }
                    else
                    {
                        activity.RelatedTo = subordinate;
                        loadedActivites.Add(activity);
                        subordinateNonCustomerActivities.Add(activity.AttendeesUniqueIdentifier, activity);
                    }
                }
        }

        /// <summary>
        /// Casts each status to the business-layer enum by its underlying value. A null input gives
        /// an empty list.
        /// </summary>
        private IEnumerable<Ixritec.BusinessLayer.Activities.ActivityStatus> ToBlContractActivityStatusCollection(IEnumerable<ActivityStatus> statuses)
        {
            var blStatuses = new List<Ixritec.BusinessLayer.Activities.ActivityStatus>();

            if (statuses != null)
            {
                foreach (var ssStatus in statuses)
                {
                    blStatuses.Add((Ixritec.BusinessLayer.Activities.ActivityStatus)ssStatus);
                }
            }

            return blStatuses;
        }
    }
}
