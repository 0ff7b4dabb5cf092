/*
 * Exposes one customer visit activity to the presentation side and builds the presenters for its
 * contracts, tasks, POS materials, steps, attending contacts, commitments and compensations. All
 * field reads go through CustomerActivityWrapper. It wraps either a business-layer activity from
 * the local database or an ICustomerActivity handed in directly. Members that need the business
 * object go through CustomerActivityBl, which throws when there is none. Most reads of
 * business-layer state run inside CustomTaskScheduler.Schedule, are captured into a local and
 * returned after the await. Several presenter getters first check that the activity is running or
 * that the current user has a permission, and throw InvalidOperationException otherwise.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Activities.ActivityCalendarPlanningService;
using Ixritec.ApplicationLayer.Activities.ExternalActivitySupport;
using Ixritec.ApplicationLayer.Contracts;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.Attributes;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Customers;
using Ixritec.ApplicationLayer.Documents.Compensations;
using Ixritec.ApplicationLayer.Infrastructure.Blobs;
using Ixritec.ApplicationLayer.OperationLogs;
using Ixritec.ApplicationLayer.PosMaterials;
using Ixritec.ApplicationLayer.Recommendations;
using Ixritec.ApplicationLayer.Tasks;
using Ixritec.ApplicationLayer.Users;
using Ixritec.ApplicationLayer.WorkingDay;
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Monitorings;
using Ixritec.BusinessLayer.Recommendations;
using Ixritec.BusinessLayer.Tasks;

namespace Ixritec.ApplicationLayer.Activities
{
    public partial class CustomerActivity : Activity
    {
        internal const int OnLocationFlag = 1;

        private readonly ActivityRepository _activityRepository;
        /// <summary>
        /// Delete callback; only the optional-argument constructor sets it, so it is null for
        /// instances built any other way.
        /// </summary>
        private readonly Action<BusinessLayer.Activities.CustomerActivity> _deleteAction;
        private readonly IOperationLog _operationLog;
        /// <summary>
        /// Change callback taking the activity, a flag and an optional time; only the
        /// optional-argument constructor sets it, and it may be null there too.
        /// </summary>
        private Func<Activity, bool, DateTime?, System.Threading.Tasks.Task> _activityChanged;
        /// <summary>
        /// Cached attending-contacts presenter; GetAttendingContactsPresenterAsync creates it on
        /// the first call and returns the same instance afterwards.
        /// </summary>
        private ActivityAttendingContactsPresenter _activityAttendingContactPresenter;
        /// <summary>
        /// Null when the instance was built from an ICustomerActivity; CustomerActivityBl then
        /// throws and GetTripAsync returns null.
        /// </summary>
        private BusinessLayer.Activities.CustomerActivity _customerActivityBl;
        private ActivityCalendarPlanningWebServiceClient _webServiceClient;
        /// <summary>
        /// Replaced with a new list at the start of every step-presenter build. It then collects
        /// the recommendation steps of every enabled step in every group, including steps later
        /// dropped as hidden.
        /// </summary>
        private List<ActivityStepRelatedToRecommendation> _recommendationActivitySteps;
        private readonly BlobUploader _blobUploader;

        /// <summary>
        /// Builds an activity without a business-layer object: the wrapper is taken as given, and
        /// the business object, delete callback and change callback stay null.
        /// </summary>
        internal CustomerActivity(ICustomerActivity customerActivity)
            : base(customerActivity)
        {
            CustomerActivityWrapper = customerActivity;
            _activityRepository = new ActivityRepository();
            _operationLog = new OperationLog();
            _blobUploader = new BlobUploader();
        }

        /// <summary>
        /// Builds a local-database activity. The wrapper and _customerActivityBl refer to the same
        /// business object, so wrapper reads and CustomerActivityBl see the same data. When no
        /// operation log is passed, a new OperationLog is created.
        /// </summary>
        internal CustomerActivity(BusinessLayer.Activities.CustomerActivity customerActivity,
            Action<BusinessLayer.Activities.CustomerActivity> deleteAction = null,
            Func<Activity, bool, DateTime?, System.Threading.Tasks.Task> activityChanged = null,
            IOperationLog operationLog = null)
            : base(customerActivity)
        {
            CustomerActivityWrapper = new BlWrapperCustomerActivity(customerActivity);
            _customerActivityBl = customerActivity;
            _activityRepository = new ActivityRepository();
            _deleteAction = deleteAction;
            _activityChanged = activityChanged;
            _operationLog = operationLog ?? new OperationLog();
            _blobUploader = new BlobUploader();
        }

        /// <summary>
        /// Unlike the optional-argument constructor, this one stores the given log as is, with no
        /// fallback when it is null, and leaves both callbacks null.
        /// </summary>
        internal CustomerActivity(BusinessLayer.Activities.CustomerActivity customerActivity,
            IOperationLog operationLog)
            : base(customerActivity)
        {
            CustomerActivityWrapper = new BlWrapperCustomerActivity(customerActivity);
            _customerActivityBl = customerActivity;
            _activityRepository = new ActivityRepository();
            _operationLog = operationLog;
            _blobUploader = new BlobUploader();
        }

        /// <summary>
        /// True only while the wrapped status is Scheduled; confirmed, running or finished
        /// activities keep their user.
        /// </summary>
        public bool CanChangeUser => CustomerActivityWrapper.Status == BusinessLayer.Activities.ActivityStatus.Scheduled;

        public string CustomerInfo
        {
            get
            {
                // Local activities compose the text themselves. Any other activity is cast to
                // CustomerActivityFromService, so a wrapper of a different type would raise
                // InvalidCastException here.
                return IsFromLocalDatabase ? ComposeCustomerInfo() : ((CustomerActivityFromService)CustomerActivityWrapper).CustomerInfo;
            }
        }

        /// <summary>
        /// The attributes declare validation limits of 14 digits and 4 decimal places for this
        /// value.
        /// </summary>
        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal? DecimalField => CustomerActivityWrapper.DecimalField;

        [System.ComponentModel.DataAnnotations.StringLength(128)]
        public string Id => CustomerActivityWrapper.Id;

        public int? IntegerField => CustomerActivityWrapper.IntegerField;

        [System.ComponentModel.DataAnnotations.StringLength(128)]
        public string TextField => CustomerActivityWrapper.TextField;

        /// <summary>
        /// Returns null when the activity has no user; otherwise wraps the business user in a new
        /// User on each call.
        /// </summary>
        public async Task<User> GetUserAsync()
        {
            User user = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                if (CustomerActivityWrapper.User != null)
                {
                    user = new User(CustomerActivityWrapper.User);
                }
            });
            return user;
        }

        /// <summary>
        /// The running-state check comes before the permission query, so a non-running activity
        /// throws without contacting the permission store. A missing permission throws
        /// InvalidOperationException without a message.
        /// </summary>
        public async Task<ContractsPresenter> GetContractsPresenterAsync()
        {
            ThrowExceptionIfActivityIsNotCurrentlyRunning();
            if (!await ApplicationSessionContext.Instance.CurrentUser.Permissions.HasPermissionToViewContractsAsync())
            {
                throw new InvalidOperationException();
            }
            return new ContractsPresenter(this);
        }

        /// <summary>
        /// Checks _customerActivityBl directly instead of going through CustomerActivityBl.
        /// Activities without a business object therefore get null here rather than an exception,
        /// as do activities with no trip.
        /// </summary>
        public async Task<Trip> GetTripAsync()
        {
            Trip trip = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                if (_customerActivityBl != null && _customerActivityBl.Trip != null)
                {
                    trip = new Trip(_customerActivityBl.Trip);
                }
            });
            return trip;
        }

        /// <summary>
        /// Guard for members that need the business-layer object; it throws
        /// InvalidOperationException for instances built from an ICustomerActivity.
        /// </summary>
        internal BusinessLayer.Activities.CustomerActivity CustomerActivityBl
        {
            get
            {
                if (_customerActivityBl == null)
                {
                    throw new InvalidOperationException("Activity from service!");
                }
                return _customerActivityBl;
            }
        }

        /// <summary>
        /// Set only by the constructors; every field and status read in this class goes through it.
        /// </summary>
        internal ICustomerActivity CustomerActivityWrapper { get; private set; }

        /// <summary>
        /// Both conditions must hold: the status rule of CanReorderActivityInternalAsync, and a
        /// calendar day not earlier than the current user's stored calendar date. For example, a
        /// scheduled activity one day before the stored date returns false. Because &amp;&amp;
        /// short-circuits, the calendar date is read only when the status rule passes.
        /// </summary>
        public override async Task<bool> CanReorderActivityAsync()
        {
            return await CanReorderActivityInternalAsync() &&
                   CalendarDate.Date >= CalendarDateStorage.Instance.GetCalendarDate(ApplicationSessionContext.Instance.CurrentUser, CurrentDateTime.Instance.Get());
        }

        /// <summary>
        /// Scheduled activities can always be reordered and confirmed ones only with the
        /// edit-confirmed-start-time permission; any other status gives false. The permission is
        /// queried only for the confirmed case.
        /// </summary>
        internal override async Task<bool> CanReorderActivityInternalAsync()
        {
            bool canReorderActivityInternal = Status == ActivityStatus.Scheduled;
            if (!canReorderActivityInternal && Status == ActivityStatus.Confirmed)
            {
                canReorderActivityInternal = await ApplicationSessionContext.Instance.CurrentUser.Permissions.HasPermissionToEditConfirmedActivityStartTimeAsync();
            }
            return canReorderActivityInternal;
        }

        /// <summary>
        /// The customer is fetched first. The task list is passed as a lambda, so it is read
        /// whenever the presenter calls it and not now. The lambda passes _customerActivityBl,
        /// which is null for activities without a business object.
        /// </summary>
        public async Task<TaskPresenter> GetTaskPresenterAsync()
        {
            Customer customer = await GetCustomerAsync();
            return new TaskPresenter(() => customer.BlCustomer.GetTasks(ApplicationSessionContext.Instance.CurrentUser.BlUser, _customerActivityBl), customer, this);
        }

        /// <summary>
        /// The presenter is built before the permission check; without permission it is discarded
        /// and InvalidOperationException is thrown.
        /// </summary>
        public async Task<ActivityPosMaterialsPresenter> GetActivityPosMaterialsPresenterAsync()
        {
            Customer customer = await GetCustomerAsync();
            ActivityPosMaterialsPresenter presenter = new ActivityPosMaterialsPresenter(this, customer);
            if (!await ApplicationSessionContext.Instance.CurrentUser.Permissions.HasPermissionToViewPosMaterialsAsync())
            {
                throw new InvalidOperationException();
            }
            return presenter;
        }

        /// <summary>
        /// Same list as the overload without a formatter, with a suggestion group of automatic
        /// tasks appended after the regular steps.
        /// </summary>
        public async Task<ActivityStepCollectionPresenter> GetActivityStepsPresenterAsync(IActivityStepFormatter activityStepFormatter, ActivityStepStatus? status = null)
        {
            return await GetActivityStepPresenterAsync(() => GetSuggestionActivitySteps(activityStepFormatter), status);
        }

        /// <summary>
        /// Counts the items of the base-class list, asked for with the argument true.
        /// </summary>
        public async Task<int> GetNotFilledHighPriorityFormCountAsync()
        {
            return (await GetNotFilledHighPriorityFormsAsync(true)).Count;
        }

        public async Task<int> GetNotFilledHighPriorityMonitoringCountAsync()
        {
            return (await GetNotFilledHighPriorityMonitoringsAsync(true)).Count;
        }

        /// <summary>
        /// Regular steps only, with no suggestion group.
        /// </summary>
        public async Task<ActivityStepCollectionPresenter> GetActivityStepsPresenterAsync(ActivityStepStatus? status = null)
        {
            return await GetActivityStepPresenterAsync(null, status);
        }

        /// <summary>
        /// Builds the flat list behind the step presenter in one scheduled callback. It walks
        /// groups, then steps, then assignments, filtering by status and step type. It attaches
        /// child and recommendation steps to each kept step, then drops hidden steps and empty
        /// groups.
        /// </summary>
        private async Task<ActivityStepCollectionPresenter> GetActivityStepPresenterAsync(Func<List<ActivityStepListItem>> suggestionActivityStepsAction, ActivityStepStatus? status)
        {
            ThrowExceptionIfActivityIsNotCurrentlyRunning();
            ActivityStepCollectionFilterBuilder activityStepCollectionFilter = new ActivityStepCollectionFilterBuilder();
            ActivityStepAssignmentCollectionFilterBuilder activityStepAssignmentCollectionFilterBuilder = new ActivityStepAssignmentCollectionFilterBuilder();
            // A null status loads everything. Completed maps to Completed and every other value
            // maps to NotCompleted, and the same filter is applied to both steps and assignments.
            if (status.HasValue)
            {
                BusinessLayer.Activities.ActivityStepStatus activityStepStatus = status == ActivityStepStatus.Completed ? BusinessLayer.Activities.ActivityStepStatus.Completed : BusinessLayer.Activities.ActivityStepStatus.NotCompleted;
                activityStepCollectionFilter.FilterActivityStepsWithStatus(activityStepStatus);
                activityStepAssignmentCollectionFilterBuilder.FilterActivityStepAssignmentsWithStatus(activityStepStatus);
            }
            List<ActivityStepListItem> activityStepListItems = new List<ActivityStepListItem>();
            // Reset before loading so the field holds only the recommendation steps of this build.
            _recommendationActivitySteps = new List<ActivityStepRelatedToRecommendation>();
            await CustomTaskScheduler.Schedule(() =>
            {
                ActivityStepGroupCollection activityStepGroups = CustomerActivityWrapper.ActivityStepGroups;
                activityStepGroups.LoadItems();
                foreach (BusinessLayer.Activities.ActivityStepGroup activityStepGroup in activityStepGroups)
                {
                    List<ActivityStepWithChildren> activityStepWithChildrens = new List<ActivityStepWithChildren>();
                    ActivityStepCollection activitySteps = activityStepGroup.ActivitySteps;
                    activitySteps.LoadItems(activityStepCollectionFilter);
                    foreach (BusinessLayer.Activities.ActivityStepWithCommand activityStepBl in activitySteps)
                    {
                        // Steps are enabled by default; only the two types checked below can
                        // disable one.
                        bool activityStepIsEnabled = true;
                        if (activityStepBl.Type == BusinessLayer.Activities.ActivityStepType.TakeAuditPhotos)
                        {
                            // Audit-photo steps stay only if the customer has at least one
                            // digital-merchandising monitoring definition available for this
                            // activity. This path uses CustomerActivityBl, so it throws for
                            // activities without a business object.
                            MonitoringDefinitionCollection monitoringDefinitions = CustomerActivityWrapper.Customer.GetAvailableMonitorings(CustomerActivityBl);
                            MonitoringDefinitionCollectionFilterBuilder digitalMerchandisingFilter = new MonitoringDefinitionCollectionFilterBuilder();
                            digitalMerchandisingFilter.FilterDigitalMerchandisingMonitoringOnly();
                            monitoringDefinitions.LoadItems(digitalMerchandisingFilter, MonitoringDefinitionSorting.MonitoringDefinitionNameAscending);
                            activityStepIsEnabled = monitoringDefinitions.Count > 0;
                        }
                        else if (activityStepBl.Type == BusinessLayer.Activities.ActivityStepType.ExternalApplication)
                        {
                            // External-application steps start disabled. Windows uses the step's
                            // Windows flag and iPad or iPhone use its iOS flag; any other platform
                            // leaves the step out.
                            activityStepIsEnabled = false;
                            if (ApplicationSessionContext.Instance.PlatformType == PlatformType.Win)
                            {
                                activityStepIsEnabled = activityStepBl.IsForWindows;
                            }
                            else if (ApplicationSessionContext.Instance.PlatformType == PlatformType.iPad || ApplicationSessionContext.Instance.PlatformType == PlatformType.iPhone)
                            {
                                activityStepIsEnabled = activityStepBl.IsForIos;
                            }
                        }
                        if (activityStepIsEnabled)
                        {
                            // Picks the presentation-side class by step type; every type not named
                            // below becomes a plain ActivityStepWithCommand.
                            ActivityStepWithChildren activityStepAl;
                            if (activityStepBl.Type == BusinessLayer.Activities.ActivityStepType.TradeAssetAudit)
                            {
                                activityStepAl = new ActivityStepRelatedToPosAudit(activityStepBl, this);
                            }
                            else if (activityStepBl.Type == BusinessLayer.Activities.ActivityStepType.ExternalLink)
                            {
                                activityStepAl = new ActivityStepWithExternalLink(activityStepBl, this);
                            }
                            else if (activityStepBl.Type == BusinessLayer.Activities.ActivityStepType.ExternalApplication)
                            {
                                activityStepAl = new ActivityStepWithExternalApplication(activityStepBl, this);
                            }
                            else
                            {
                                activityStepAl = new ActivityStepWithCommand(activityStepBl, this);
                            }

                            ActivityStepAssignmentCollection assignmentCollection = activityStepBl.ActivityStepAssignments;
                            // Assignments use the same status filter as their step, so a
                            // completed-only view shows only completed assignments.
                            assignmentCollection.LoadItems(activityStepAssignmentCollectionFilterBuilder);
                            List<ActivityStepRelatedToObject> childrenActivitySteps = new List<ActivityStepRelatedToObject>();
                            List<ActivityStepRelatedToObject> deployedChildrenActivitySteps = new List<ActivityStepRelatedToObject>();

                            foreach (ActivityStepAssignment assignment in assignmentCollection)
                            {
                                // Planogram assignments never become child steps here. The rest
                                // are split by whether they are deployed.
                                if (assignment.Type != ActivityStepAssignmentType.Planogram)
                                {
                                    if (IsDeployed(assignment))
                                    {
                                        // Deployed and not-yet-deployed assignments go into
                                        // separate child lists, both built by
                                        // CreateActivityStepRelatedToObject from the assignment
                                        // and its step.
                                        deployedChildrenActivitySteps.Add(CreateActivityStepRelatedToObject(assignment, activityStepBl));
                                    }
                                    else
                                    {
                                        childrenActivitySteps.Add(CreateActivityStepRelatedToObject(assignment, activityStepBl));
                                    }
                                }
                            }

                            // Each step gets its own recommendation steps, and the same items are
                            // also appended to the activity-wide field.
                            List<ActivityStepRelatedToRecommendation> recommendationActivitySteps = GetRecommendationActivitySteps(activityStepAl, activityStepBl);
                            _recommendationActivitySteps.AddRange(recommendationActivitySteps);
                            activityStepAl.DeployedChildrenActivitySteps = deployedChildrenActivitySteps;
                            activityStepAl.RecommendationActivitySteps = recommendationActivitySteps;
                            activityStepAl.ChildrenActivitySteps = childrenActivitySteps;
                            // All three child lists are assigned before the hidden check, so the
                            // check sees the complete step.
                            if (!IsActivityStepHidden(activityStepAl))
                            {
                                activityStepWithChildrens.Add(activityStepAl);
                            }
                        }
                    }
                    // Groups left with no visible steps are skipped. A virtual group adds its
                    // steps directly to the top level, and any other group is wrapped in an
                    // ActivityStepGroup.
                    if (activityStepWithChildrens.Count > 0)
                    {
                        if (activityStepGroup.IsVirtual)
                        {
                            activityStepListItems.AddRange(activityStepWithChildrens);
                        }
                        else
                        {
                            activityStepListItems.Add(new ActivityStepGroup(activityStepGroup, activityStepWithChildrens, this));
                        }
                    }
                }
                // Suggestions are built inside the same scheduled callback, after all groups, so
                // they always end up last in the list.
                if (suggestionActivityStepsAction != null)
                {
                    activityStepListItems.AddRange(suggestionActivityStepsAction());
                }
            });
            // The locked-sequence flag is passed on so the presenter knows whether steps must
            // follow their order.
            return await ActivityStepCollectionPresenter.CreateAsync(activityStepListItems, CustomerActivityWrapper.HasLockedSequenceOfActivitySteps);
        }

        /// <summary>
        /// Returns an empty list when the customer has no automatic tasks for this activity.
        /// Otherwise it returns one suggestion group holding one suggested step per task. The
        /// filter uses CustomerActivityBl, so activities without a business object throw here.
        /// </summary>
        private List<ActivityStepListItem> GetSuggestionActivitySteps(IActivityStepFormatter activityStepFormatter)
        {
            List<ActivityStepListItem> activityStepListItems = new List<ActivityStepListItem>();
            TaskCollection autoTasks = CustomerActivityWrapper.Customer.GetAllTasks(ApplicationSessionContext.Instance.CurrentUser.BlUser);
            TaskCollectionFilterBuilder filterBuilder = new TaskCollectionFilterBuilder();
            filterBuilder.FilterOnlyAutomaticTasks(CustomerActivityBl);
            autoTasks.LoadItems(filterBuilder);
            if (autoTasks.Count > 0)
            {
                List<SuggestedActivityStepRelatedToTask> suggestedActivityStepRelatedToTasks = new List<SuggestedActivityStepRelatedToTask>();
                string ids = string.Empty;
                foreach (BusinessLayer.Tasks.Task task in autoTasks)
                {
                    // The group key joins the internal task ids with no separator; for example,
                    // ids 12 and 3 give "123".
                    ids += task.TaskInternalId.ToString();
                    EditableTaskLog editableTaskLog = task.GetEditableTaskLog();
                    // Each task is paired with its editable log and wrapped as an unlinked task
                    // before becoming a suggested step.
                    suggestedActivityStepRelatedToTasks.Add(new SuggestedActivityStepRelatedToTask(this, new UnlinkedTask(task, editableTaskLog, this, null, null, null)));
                }
                SuggestedActivityStepGroup suggestedActivityStep = new SuggestedActivityStepGroup(activityStepFormatter, new List<SuggestedActivityStep>(suggestedActivityStepRelatedToTasks), this, ids);
                activityStepListItems.Add(suggestedActivityStep);
            }
            return activityStepListItems;
        }

        /// <summary>
        /// Loads the customer's recommendations that relate to the given step and are not yet
        /// completed on this activity. Each one is wrapped with the business step and the
        /// presentation step as its parent. The result is an empty list when none match.
        /// </summary>
        private List<ActivityStepRelatedToRecommendation> GetRecommendationActivitySteps(ActivityStepWithChildren activityStepAl, BusinessLayer.Activities.ActivityStepWithCommand activityStepBl)
        {
            List<ActivityStepRelatedToRecommendation> result = new List<ActivityStepRelatedToRecommendation>();
            RecommendationCollection recommendationCollection = CustomerActivityWrapper.Customer.GetRecommendations(ApplicationSessionContext.Instance.CurrentUser.BlUser);
            RecommendationCollectionFilterBuilder filterBuilder = new RecommendationCollectionFilterBuilder();
            filterBuilder.FilterRecommendationsRelatedToActivityStep(activityStepBl);
            filterBuilder.FilterOnlyNotCompletedRecommendationsOnActivity(_customerActivityBl);

            recommendationCollection.LoadItems(filterBuilder);
            if (recommendationCollection.Count > 0)
            {
                List<ActivityStepRelatedToRecommendation> recommendationActivitySteps = new List<ActivityStepRelatedToRecommendation>();
                foreach (BusinessLayer.Recommendations.Recommendation recommendation in recommendationCollection)
                {
                    recommendationActivitySteps.Add(new ActivityStepRelatedToRecommendation(new Recommendations.Recommendation(recommendation, activityStepBl), this, activityStepAl));
                }
                result.AddRange(recommendationActivitySteps);
            }
            return result;
        }

        /// <summary>
        /// Unlike most getters here, this one is synchronous and performs no permission or
        /// running-state check.
        /// </summary>
        public ActivitySummaryPresenter GetActivitySummaryPresenter()
        {
            return new ActivitySummaryPresenter(this);
        }

        /// <summary>
        /// The zero TimeSpan is only an initial value and is replaced by the wrapper's duration
        /// inside the scheduled callback.
        /// </summary>
        public async Task<TimeSpan> GetActualDurationAsync()
        {
            TimeSpan actualDuration = new TimeSpan();
            await CustomTaskScheduler.Schedule(() =>
            {
                actualDuration = CustomerActivityWrapper.ActualDuration;
            });
            return actualDuration;
        }

        /// <summary>
        /// The first call loads the contacts for the current user and caches the presenter. Later
        /// calls return the cached presenter, so contacts added after that first call are not
        /// reloaded.
        /// </summary>
        public async Task<ActivityAttendingContactsPresenter> GetAttendingContactsPresenterAsync()
        {
            ActivityAttendingContactsPresenter presenter = null;
            if (_activityAttendingContactPresenter == null)
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    ActivityAttendingContactCollection contacts = CustomerActivityWrapper.GetAttendingContacts(ApplicationSessionContext.Instance.CurrentUser.BlUser);
                    contacts.LoadItems();
                    _activityAttendingContactPresenter = new ActivityAttendingContactsPresenter(contacts, this);
                    presenter = _activityAttendingContactPresenter;
                });
            }
            else
            {
                presenter = _activityAttendingContactPresenter;
            }
            return presenter;
        }

        /// <summary>
        /// The six codelist labels, like the decimal-field label, are static on the business-layer
        /// Activity class. They are the same for every activity and are read through the scheduler.
        /// </summary>
        public async Task<string> GetCodelist1LabelAsync()
        {
            string label = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                label = BusinessLayer.Activities.Activity.Codelist1Label;
            });
            return label;
        }

        public async Task<string> GetCodelist2LabelAsync()
        {
            string label = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                label = BusinessLayer.Activities.Activity.Codelist2Label;
            });
            return label;
        }

        public async Task<string> GetCodelist3LabelAsync()
        {
            string label = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                label = BusinessLayer.Activities.Activity.Codelist3Label;
            });
            return label;
        }

        public async Task<string> GetCodelist4LabelAsync()
        {
            string label = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                label = BusinessLayer.Activities.Activity.Codelist4Label;
            });
            return label;
        }

        public async Task<string> GetCodelist5LabelAsync()
        {
            string label = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                label = BusinessLayer.Activities.Activity.Codelist5Label;
            });
            return label;
        }

        public async Task<string> GetCodelist6LabelAsync()
        {
            string label = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                label = BusinessLayer.Activities.Activity.Codelist6Label;
            });
            return label;
        }

        /// <summary>
        /// Needs both the budget-view permission and at least one budget for the current user. Both
        /// are awaited before the check. Unlike contracts and compensations, the activity does not
        /// have to be running.
        /// </summary>
        public async Task<Budgets.CommitmentsPresenter> GetCommitmentsPresenterAsync()
        {
            bool hasPermissionToViewBudgets = await ApplicationSessionContext.Instance.CurrentUser.Permissions.HasPermissionToViewBudgetsAsync();
            bool hasAnyBudgets = await ApplicationSessionContext.Instance.CurrentUser.HasAnyBudgetsAsync();
            if (!hasPermissionToViewBudgets || !hasAnyBudgets)
            {
                throw new InvalidOperationException();
            }
            return new Budgets.CommitmentsPresenter(await GetCustomerAsync());
        }

        /// <summary>
        /// Same gate order as contracts: running-state check first, then the compensation-view
        /// permission.
        /// </summary>
        public async Task<CompensationsPresenter> GetCompensationsPresenterAsync()
        {
            ThrowExceptionIfActivityIsNotCurrentlyRunning();
            if (!await ApplicationSessionContext.Instance.CurrentUser.Permissions.HasPermissionToViewCompensationsAsync())
            {
                throw new InvalidOperationException();
            }
            return new CompensationsPresenter(this);
        }

        /// <summary>
        /// Runs the base-class GetCustomer inside the scheduler and returns its result after the
        /// await.
        /// </summary>
        public async Task<Customer> GetCustomerAsync()
        {
            Customer customer = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                customer = GetCustomer();
            });
            return customer;
        }

        public async Task<string> GetDecimalFieldLabelAsync()
        {
            string label = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                label = BusinessLayer.Activities.Activity.DecimalFieldLabel;
            });
            return label;
        }

        /// <summary>
        /// Returns null when no proof reference is stored; otherwise it loads the existing blob
        /// named by that reference.
        /// </summary>
        public async Task<BlobFile> GetCancelReasonProofAsync()
        {
            BlobFile cancelReasonProof = null;
            if (!string.IsNullOrEmpty(_customerActivityBl.CancelReasonProof))
            {
                cancelReasonProof = await BlobFile.LoadExistingFileAsync(_customerActivityBl.CancelReasonProof);
            }
            return cancelReasonProof;
        }

        /// <summary>
        /// Copies the activity's editable values into a new data object. The permission is awaited
        /// before the scheduled callback, which only reads already-loaded values.
        /// </summary>
        public async Task<EditableCustomerActivityData> GetEditableActivityDataAsync()
        {
            EditableCustomerActivityData activityData = null;
            bool canChangeConfirmedActivityTime = await ApplicationSessionContext.Instance.CurrentUser.Permissions.HasPermissionToEditConfirmedActivityStartTimeAsync();

            await CustomTaskScheduler.Schedule(() =>
            {
                // Local activities pass their stored was-confirmed flag. Other activities can only
                // tell whether they are confirmed right now, so they pass whether the status is
                // Confirmed.
                activityData = new EditableCustomerActivityData(Status, IsFromLocalDatabase ? CustomerActivityBl.WasConfirmed : Status == ActivityStatus.Confirmed)
                {
                    Description = CustomerActivityWrapper.Description,
                    Note = CustomerActivityWrapper.Note,
                    TextField = CustomerActivityWrapper.TextField,
                    IntegerField = CustomerActivityWrapper.IntegerField,
                    DecimalField = CustomerActivityWrapper.DecimalField,
                };
                // Start and End must both have values, or .Value throws InvalidOperationException.
                activityData.SetStart(CustomerActivityWrapper.Start.Value);
                activityData.SetEnd(CustomerActivityWrapper.End.Value);
                activityData.SetCanChangeConfirmedActivityTime(canChangeConfirmedActivityTime);
                // Codelist values, reasons, type, purpose and user are copied only when set, so
                // missing ones keep the data object's defaults.
                if (CustomerActivityWrapper.Codelist1Value != null)
                {
                    activityData.Codelist1Value = new Codelists.CodelistItem(CustomerActivityWrapper.Codelist1Value);
                }
                if (CustomerActivityWrapper.Codelist2Value != null)
                {
                    activityData.Codelist2Value = new Codelists.CodelistItem(CustomerActivityWrapper.Codelist2Value);
                }
                if (CustomerActivityWrapper.Codelist3Value != null)
                {
                    activityData.Codelist3Value = new Codelists.CodelistItem(CustomerActivityWrapper.Codelist3Value);
                }
                if (CustomerActivityWrapper.Codelist4Value != null)
                {
                    activityData.Codelist4Value = new Codelists.CodelistItem(CustomerActivityWrapper.Codelist4Value);
                }
                if (CustomerActivityWrapper.Codelist5Value != null)
                {
                    activityData.Codelist5Value = new Codelists.CodelistItem(CustomerActivityWrapper.Codelist5Value);
                }
                if (CustomerActivityWrapper.Codelist6Value != null)
                {
                    activityData.Codelist6Value = new Codelists.CodelistItem(CustomerActivityWrapper.Codelist6Value);
                }
                if (CustomerActivityWrapper.NoOrderReason != null)
                {
                    activityData.NoOrderReason = new Codelists.CodelistItem(CustomerActivityWrapper.NoOrderReason);
                }
                if (CustomerActivityWrapper.NoVisitReason != null)
                {
                    activityData.NoVisitReason = new Codelists.CodelistItem(CustomerActivityWrapper.NoVisitReason);
                }
                if (CustomerActivityWrapper.OutOfPositionStartReason != null)
                {
                    activityData.OutOfPositionStartReason = new Codelists.CodelistItem(CustomerActivityWrapper.OutOfPositionStartReason);
                }
                if (CustomerActivityWrapper.OutOfPositionEndReason != null)
                {
                    activityData.OutOfPositionEndReason = new Codelists.CodelistItem(CustomerActivityWrapper.OutOfPositionEndReason);
                }
                if (CustomerActivityWrapper.Type != null)
                {
                    activityData.SetType(new Codelists.CodelistItem(CustomerActivityWrapper.Type));
                }
                if (CustomerActivityWrapper.Purpose != null)
                {
                    activityData.SetPurpose(new Codelists.CodelistItem(CustomerActivityWrapper.Purpose));
                }
                if (CustomerActivityWrapper.User != null)
                {
                    activityData.User = new User(CustomerActivityWrapper.User);
                }

                // Priority is set last, after every other value has been copied.
                activityData.SetPriority(Priority);
            });
            return activityData;
        }
    }
}
