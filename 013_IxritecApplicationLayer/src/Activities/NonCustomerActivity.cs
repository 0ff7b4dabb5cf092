/*
 * Wraps a non-customer activity that comes either from the local business-layer database or from
 * XML returned by the calendar-planning web service, and decides what the current user may do with
 * it. Delete, edit, reschedule and reorder checks combine presenter flags, the start date, the
 * source type and the organizer. Attendees are loaded lazily and cached behind a one-slot
 * semaphore that is shared by the multi-user check and the attendee list. Saving runs
 * SaveEditableActivityDataAsync, then SaveActivityDataAsync: the service copy is updated first
 * when either the old or the new attendee list is non-empty, then the local record. The result
 * holds one instance per affected user, told apart by RelatedTo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Ixritec.ApplicationLayer.Activities.ActivityActionsValidations;
using Ixritec.ApplicationLayer.Activities.ActivityCalendarPlanningService;
using Ixritec.ApplicationLayer.Activities.ExternalActivitySupport;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Core.Security;
using Ixritec.ApplicationLayer.Users;
using Ixritec.ApplicationLayer.WorkingDay;

namespace Ixritec.ApplicationLayer.Activities
{
    /// <summary>
    /// Represents non customer activity
    /// </summary>
    public class NonCustomerActivity : Activity
    {
        #region -- Constants --

        /// <summary>
        /// Joins the base identifier to a user's internal id; used by both UniqueIdentifier and
        /// AttendeesUniqueIdentifier.
        /// </summary>
        private const string IdentifierSeparator = "_";

        #endregion

        #region -- Fields --

        /// <summary>
        /// Its Execute wraps the service calls in delete and save and turns their outcome into a
        /// RequestActivityServiceResultType.
        /// </summary>
        private readonly ActivityRepository _activityRepository;
        /// <summary>
        /// Stays null when the first constructor is used. NonCustomerActivityBl then throws, and
        /// GetTripAsync yields no trip.
        /// </summary>
        private readonly BusinessLayer.Activities.NonCustomerActivity _nonCustomerActivityBl;

        /// <summary>
        /// Cached attendee users; null means not built yet. SaveEditableActivityDataAsync resets it
        /// to null after a save.
        /// </summary>
        private List<User> _attendees;
        /// <summary>
        /// The loaded attendee collection, shared by GetIsMultiUserEventAsync and
        /// GetAttendeesInternalAsync so that LoadItems runs only once between resets.
        /// </summary>
        private IUserCollection _attendeesCollection;

        /// <summary>
        /// Initial count 1, so it works as an async lock around building _attendeesCollection and
        /// _attendees.
        /// </summary>
        private readonly SemaphoreSlim _semaphoreSlim;

        /// <summary>
        /// Created on first need by CreateWebServiceClientIfNeeded and then reused for delete and
        /// lookup calls.
        /// </summary>
        private ActivityCalendarPlanningWebServiceClient _webServiceClient;

        #endregion

        #region -- Ctors --

        /// <summary>
        /// Takes any INonCustomerActivity, such as the service-parsed wrapper from
        /// ParseActivityFromXml, and keeps no business-layer object.
        /// </summary>
        internal NonCustomerActivity(INonCustomerActivity nonCustomerActivity) : base(nonCustomerActivity)
        {
            NonCustomerActivityWrapper = nonCustomerActivity;
            _activityRepository = new ActivityRepository();
            _semaphoreSlim = new SemaphoreSlim(1);
        }

        /// <summary>
        /// Keeps the business-layer object for local saves and also wraps it, so property reads use
        /// the same interface as service activities.
        /// </summary>
        internal NonCustomerActivity(BusinessLayer.Activities.NonCustomerActivity nonCustomerActivity) : base(nonCustomerActivity)
        {
            _nonCustomerActivityBl = nonCustomerActivity;
            NonCustomerActivityWrapper = new BlWrapperNonCustomerActivity(nonCustomerActivity);
            _activityRepository = new ActivityRepository();
            _semaphoreSlim = new SemaphoreSlim(1);
        }

        #endregion

        #region -- Properties --

        /// <summary>
        /// Location of this activity
        /// </summary>
        public string Location => NonCustomerActivityWrapper.Location;

        /// <summary>
        /// A user for whom we retrieved this activity(found on his calendar)
        /// </summary>
        public User RelatedTo { get; internal set; }

        /// <summary>
        /// Unique identifier of the activity for given user
        /// </summary>
        public override string UniqueIdentifier
        {
            // Example: with base identifier "A1" and RelatedTo having internal id 42, this gives
            // "A1_42"; without RelatedTo it stays "A1". The same activity shown for several users
            // therefore gets distinct identifiers.
            get
            {
                var id = base.UniqueIdentifier;
                if (RelatedTo != null)
                    id = $"{base.UniqueIdentifier}{IdentifierSeparator}{RelatedTo.UserInternalId}";

                return id;
            }
        }
        /// <summary>
        /// The base identifier plus a trailing separator and no user id, e.g. "A1_", which is a
        /// prefix of every per-user identifier such as "A1_42".
        /// </summary>
        public string AttendeesUniqueIdentifier => $"{base.UniqueIdentifier}{IdentifierSeparator}";

        /// <summary>
        /// User who organized this activity.
        /// </summary>
        /// <returns></returns>
        public async Task<User> GetOrganizedByAsync()
        {
            // Builds a new User on the scheduler on each call; returns null when the wrapper has
            // no organizer.
            User organizedBy = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                if (NonCustomerActivityWrapper.OrganizedBy != null)
                    organizedBy = new User(NonCustomerActivityWrapper.OrganizedBy);
            });
            return organizedBy;
        }

        /// <summary>
        /// Trip of which this activity is a part
        /// </summary>
        /// <returns></returns>
        public async Task<Trip> GetTripAsync()
        {
            Trip trip = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                // An activity parsed from the service has no _nonCustomerActivityBl, so it
                // returns no trip.
                if (_nonCustomerActivityBl?.Trip != null)
                    trip = new Trip(_nonCustomerActivityBl.Trip);
            });
            return trip;
        }

        /// <summary>
        /// Throws for activities built from the service wrapper; GetNonCustomerActivityBl reads it
        /// only after checking IsFromLocalDatabase.
        /// </summary>
        internal BusinessLayer.Activities.NonCustomerActivity NonCustomerActivityBl
        {
            get
            {
                if (_nonCustomerActivityBl == null)
                    throw new InvalidOperationException("Activity from service!");
                return _nonCustomerActivityBl;
            }
        }

        internal INonCustomerActivity NonCustomerActivityWrapper { get; private set; }

        #endregion

        #region -- Methods --

        /// <summary>
        /// Validates if activity can be deleted
        /// </summary>
        /// <returns></returns>
        public override async Task<DeleteActivityValidation> CanDeleteActivityAsync()
        {
            // Every failing rule is added rather than stopping at the first, so the validation
            // reports all reasons together.
            var failedValidations = new List<DeleteActivityValidationFailure>();

            if (!ActivitiesPresenter.CanEditNonCustomerActivityFromPast)
            {
                // Only dates are compared, so an activity that started earlier today is not
                // treated as past.
                if (Start.Date < CurrentDateTime.Instance.Get().Date)
                    failedValidations.Add(DeleteActivityValidationFailure.CannotDeleteNonCustomerActivityFromPast);
            }

            // When multi-user edits are not allowed, both an attendee list and a non-local source
            // block deletion. When they are allowed, only an external-calendar source blocks it.
            if (!ActivitiesPresenter.CanEditDeleteMultiNonCustomerActivity)
            {
                if (await GetIsMultiUserEventAsync())
                    failedValidations.Add(DeleteActivityValidationFailure.CannotDeleteMultiUserNonCustomerActivity);
                if (!IsFromLocalDatabase)
                    failedValidations.Add(DeleteActivityValidationFailure.CannotDeleteExternalNonCustomerActivity);
            }
            else if (NonCustomerActivityWrapper.SourceType == ActivitySourceType.ExternalCalendar)
            {
                failedValidations.Add(DeleteActivityValidationFailure.CannotDeleteExternalNonCustomerActivity);
            }

            var organizedBy = await GetOrganizedByAsync();
            // The organizer rule applies only to an organizer stored locally; a null organizer or
            // one not from the local database does not block deletion.
            if (organizedBy != null && organizedBy.IsFromLocalDatabase &&
                organizedBy.UserInternalId != ApplicationSessionContext.Instance.CurrentUser.UserInternalId)
                failedValidations.Add(DeleteActivityValidationFailure.CannotDeleteOrganizedByOtherUser);

            return new DeleteActivityValidation(failedValidations);
        }

        /// <summary>
        /// Delegates to the internal check, which always answers false for this type.
        /// </summary>
        public override async Task<bool> CanReorderActivityAsync()
        {
            return await CanReorderActivityInternalAsync();
        }

        /// <summary>
        /// Returns true if activity can be edited
        /// </summary>
        /// <returns></returns>
        public async Task<bool> CanEditActivityAsync()
        {
            var organizedBy = await GetOrganizedByAsync();

            // All conditions must hold: past editing allowed or a start today or later, a source
            // other than the external calendar, and an organizer who is the current user. Unlike
            // deletion, a missing organizer blocks editing.
            return (ActivitiesPresenter.CanEditNonCustomerActivityFromPast ||
                    Start.Date >= CurrentDateTime.Instance.Get().Date) &&
                   NonCustomerActivityWrapper.SourceType != ActivitySourceType.ExternalCalendar &&
                   organizedBy != null &&
                   organizedBy.UserInternalId == ApplicationSessionContext.Instance.CurrentUser.UserInternalId;
        }

        internal override Task<bool> CanReorderActivityInternalAsync()
        {
            // Non-customer activities are never reorderable.
            return Task.FromResult(false);
        }

        /// <summary>
        /// Makes request to web service and deletes the activity if it is from local db
        /// </summary>
        /// <returns></returns>
        public override async Task<RequestActivityServiceResult<DeleteActivityValidation>> DeleteActivityAsync()
        {
            // Stays Successful when no service call is made, i.e. the validation fails or there
            // are no attendees.
            var serviceResultType = RequestActivityServiceResultType.Successful;
            var deleteActivityValidation = await CanDeleteActivityAsync();
            // When validation fails nothing is deleted, and the failures are returned with a
            // Successful service result.
            if (deleteActivityValidation.Result)
            {
                // The service is contacted only when the activity has attendees.
                if ((await GetAttendeesPresenterAsync()).GetAttendingUsers().ToList().Any())
                {
                    CreateWebServiceClientIfNeeded();
                    // The service outcome is returned to the caller, but the local removal below
                    // runs whatever that outcome is.
                    serviceResultType = await _activityRepository.Execute(async () =>
                    {
                        var token = await ApplicationSessionContext.Instance.TokenStorage.GetTokenAsync();
                        await _webServiceClient.DeleteAppointmentsAsync(token.SessionId, this);
                    });
                }

                var userDeletor = ApplicationSessionContext.Instance.CurrentUser.BlUser;
                await CustomTaskScheduler.Schedule(() =>
                {
                    // Loads the current user's activities fresh and removes this one by internal
                    // id; if it is not found locally, nothing is removed.
                    var activities = new BusinessLayer.Activities.ActivityCollection(ApplicationSessionContext.Instance.CurrentUser.BlUser);
                    activities.LoadItems();
                    var activity = activities.GetActivity(NonCustomerActivityWrapper.ActivityInternalId.Value);
                    if (activity != null)
                    {
                        activities.RemoveActivity(activity, userDeletor);
                    }
                });
            }

            return new RequestActivityServiceResult<DeleteActivityValidation>(deleteActivityValidation, serviceResultType);
        }

        /// <summary>
        /// Returns all users who take part of this activity
        /// </summary>
        /// <returns></returns>
        public async Task<CollectionPresenter<User>> GetAttendeesAsync()
        {
            // Each call wraps its own copy of the cached attendee list.
            return new CollectionPresenter<User>(await GetAttendeesInternalAsync());
        }

        public async Task<ActivityAttendingUsersPresenter> GetAttendeesPresenterAsync()
        {
            return new ActivityAttendingUsersPresenter(await GetAttendeesInternalAsync());
        }

        /// <summary>
        /// Gets data on this activity which can be edited
        /// </summary>
        /// <returns></returns>
        public async Task<EditableNonCustomerActivityData> GetEditableActivityDataAsync()
        {
            var attendees = await GetAttendeesInternalAsync();
            // The editable flag is computed now; the start passed here is then replaced by
            // SetStart with the wrapper's start.
            var result = new EditableNonCustomerActivityData(Start, attendees, await CanEditActivityAsync());
            result.Description = this.NonCustomerActivityWrapper.Description;
            result.Note = this.NonCustomerActivityWrapper.Note;
            // .Value requires the wrapper to have both start and end set.
            result.SetStart(NonCustomerActivityWrapper.Start.Value);
            result.SetEnd(NonCustomerActivityWrapper.End.Value);

            // Codelist wrappers are built on the scheduler; a null type or purpose leaves that
            // field of the result unset.
            await CustomTaskScheduler.Schedule(() =>
            {
                if (this.NonCustomerActivityWrapper.Type != null)
                    result.SetType(new CodelistItem(this.NonCustomerActivityWrapper.Type));
                if (this.NonCustomerActivityWrapper.Purpose != null)
                    result.SetPurpose(new CodelistItem(this.NonCustomerActivityWrapper.Purpose));
            });

            return result;
        }

        public async Task<bool> GetIsMultiUserEventAsync()
        {
            var isMultiUserEvent = false;
            // Takes the same lock as GetAttendeesInternalAsync but fills only
            // _attendeesCollection, not _attendees.
            await _semaphoreSlim.WaitAsync();
            try
            {
            if (_attendeesCollection != null)
                isMultiUserEvent = _attendeesCollection.Any();
            else
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    _attendeesCollection = this.NonCustomerActivityWrapper.Attendees;
                    _attendeesCollection.LoadItems();

                    // True as soon as there is one attendee; e.g. one attendee gives true, an
                    // empty collection gives false.
                    isMultiUserEvent = _attendeesCollection.Any();
                });
            }
            }
            finally
            {
                _semaphoreSlim.Release();
            }
            return isMultiUserEvent;
        }

        public override async Task<bool> GetIsReschedulableAsync()
        {
            // An activity that cannot be edited is never reschedulable. Otherwise the same split
            // as the delete rules applies: no attendees and a local source, or simply not from the
            // external calendar.
            var result = await CanEditActivityAsync();
            if (result)
            {
                if (!ActivitiesPresenter.CanEditDeleteMultiNonCustomerActivity)
                    result = !(await GetIsMultiUserEventAsync()) && IsFromLocalDatabase;
                else
                    result = !(this.NonCustomerActivityWrapper.SourceType == ActivitySourceType.ExternalCalendar);
            }
            
            return result;
        }

        /// <summary>
        /// Nature of purpose in which this activity is done.
        /// </summary>
        /// <returns></returns>
        public override async Task<CodelistItem> GetPurposeAsync()
        {
            CodelistItem purpose = null;
            // Creates the codelist wrapper on the scheduler and returns null when the wrapper has
            // no purpose.
            await CustomTaskScheduler.Schedule(() =>
                purpose = this.NonCustomerActivityWrapper.Purpose != null
                    ? new CodelistItem(this.NonCustomerActivityWrapper.Purpose)
                    : null);
            return purpose;
        }

        /// <summary>
        /// Reason why this actvity was not done.
        /// </summary>
        /// <returns></returns>
        public override async Task<CodelistItem> GetNoVisitReasonAsync()
        {
            CodelistItem noVisitReason = null;
            await CustomTaskScheduler.Schedule(() =>
                noVisitReason = this.NonCustomerActivityWrapper.NoVisitReason != null
                    ? new CodelistItem(this.NonCustomerActivityWrapper.NoVisitReason)
                    : null);
            return noVisitReason;
        }

        /// <summary>
        /// Gets activity type
        /// </summary>
        /// <returns></returns>
        public override async Task<ActivityTypeCodelistItem> GetTypeAsync()
        {
            ActivityTypeCodelistItem activityType = null;
            // Passes along whether the type's flags include OnLocation; null when no type is set.
            await CustomTaskScheduler.Schedule(() =>
                activityType = this.NonCustomerActivityWrapper.Type != null
                    ? new ActivityTypeCodelistItem(this.NonCustomerActivityWrapper.Type, this.NonCustomerActivityWrapper.Type.Flags.IsSet(ActivityTypeFlags.OnLocation))
                    : null);
            return activityType;
        }

        /// <summary>
        /// Updates this activity using given editable activity data.
        /// </summary>
        /// <param name="editableActivityData">Updated editable activity data</param>
        /// <returns></returns>
        public async Task<RequestActivityServiceResult<CollectionPresenter<NonCustomerActivity>>> SaveEditableActivityDataAsync(EditableNonCustomerActivityData editableActivityData)
        {
            // Editing rights are enforced by an exception here rather than by a validation result.
            if (!await CanEditActivityAsync())
                throw new InvalidOperationException("Non customer activity can not be edited.");

            // Starts as an empty collection, so if the repository's action fails before
            // SaveActivityDataAsync completes, the caller gets no activities together with the
            // failure result.
            var activities = new CollectionPresenter<NonCustomerActivity>(new List<NonCustomerActivity>());
            var serviceResult =
                await _activityRepository.Execute(
                    async () => { activities = await SaveActivityDataAsync(editableActivityData); });

            // Clears both caches so the next attendee read reloads them from the wrapper and
            // reflects the saved attendees.
            _attendeesCollection = null;
            _attendees = null;

            return new RequestActivityServiceResult<CollectionPresenter<NonCustomerActivity>>(activities, serviceResult);
        }

        #endregion

        #region -- Internal methods --

        internal static NonCustomerActivity ParseActivityFromXml(XElement xmlElement, XNamespace defaultNamespace,
           ActivitySubordinateSource subordinate)
        {
            // Produces a service-backed instance with no business-layer object, so
            // IsFromLocalDatabase-dependent paths use the wrapper.
            return new NonCustomerActivity(new NonCustomerActivityFromService(xmlElement, defaultNamespace, subordinate));
        }

        #endregion

        #region -- Private methods --

        /// <summary>
        /// The attendee list is built once and cached. Each call returns a new copy, so callers
        /// cannot change the cache. The semaphore is always released.
        /// </summary>
        private async Task<List<User>> GetAttendeesInternalAsync()
        {
            await _semaphoreSlim.WaitAsync();
            try
            {
            // Only the first caller builds the list; callers queued on the semaphore find it
            // already set.
            if (_attendees == null)
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    // Reuses a collection already loaded by GetIsMultiUserEventAsync instead of
                    // loading again.
                    if (_attendeesCollection == null)
                    {
                        _attendeesCollection = this.NonCustomerActivityWrapper.Attendees;
                        _attendeesCollection.LoadItems();
                    }

                    _attendees = new List<User>(_attendeesCollection.Select(x => new User(x)));
                });
            }
            }
            finally
            {
                _semaphoreSlim.Release();
            }

            // The copy is taken after the lock is released.
            return _attendees.ToList();
        }

        private bool EqualsCodelist(BusinessLayer.Codelists.CodelistItem codelistItemX, CodelistItem codelistItemY)
        {
            // Equal when both are null or both share an internal id. Example: null versus an item
            // gives false, so the assignment below runs and sets or clears the value.
            return (codelistItemX == null && codelistItemY == null) ||
                   codelistItemX != null && codelistItemY != null &&
                   codelistItemX.CodelistItemInternalId == codelistItemY.CodelistItemInternalId;
        }

        private async Task UpdateActivityInLocalDatabase(BusinessLayer.Activities.NonCustomerActivity nonCustomerActivity,
            EditableNonCustomerActivityData editableActivityData)
        {
            // Computed before the assignments below, because afterwards the values would always
            // compare equal.
            var changeStartOrEnd = editableActivityData.Start != nonCustomerActivity.Start
                                   || editableActivityData.End != nonCustomerActivity.End;

            if (editableActivityData.Start != nonCustomerActivity.Start)
                nonCustomerActivity.Start = editableActivityData.Start;

            if (editableActivityData.End != nonCustomerActivity.End)
                nonCustomerActivity.End = editableActivityData.End;

            if (editableActivityData.Description != nonCustomerActivity.Description)
                nonCustomerActivity.Description = editableActivityData.Description;
            if (editableActivityData.Note != nonCustomerActivity.Note)
                nonCustomerActivity.Note = editableActivityData.Note;

            // Codelist comparison, attendee replacement and Save run together on the scheduler.
            await CustomTaskScheduler.Schedule(() =>
            {
                if (!this.EqualsCodelist(nonCustomerActivity.Type, editableActivityData.Type))
                    nonCustomerActivity.Type = editableActivityData.Type != null
                        ? editableActivityData.Type.BlCodelistItem
                        : null;

                if (!this.EqualsCodelist(nonCustomerActivity.Purpose, editableActivityData.Purpose))
                    nonCustomerActivity.Purpose = editableActivityData.Purpose != null
                        ? editableActivityData.Purpose.BlCodelistItem
                        : null;

                //attendees
                var attendees = nonCustomerActivity.GetAttendingUsers();
                // Iterates over a snapshot so that removing users does not change the sequence
                // being walked.
                foreach (var user in attendees.ToList())
                {
                    attendees.RemoveAttendingUser(user);
                }
                // Attendees are replaced wholesale rather than compared. E.g. old {A, B} and new
                // {B, C} gives removal of A and B, then addition of B and C.
                foreach (var user in editableActivityData.Attendees)
                {
                    attendees.AddNewAttendingUser(user.BlUser);
                }

                // The save is attributed to the current user.
                nonCustomerActivity.Save(ApplicationSessionContext.Instance.CurrentUser.BlUser);
            });

            // Hidden trip entries for this activity are dropped only when its start or end
            // changed.
            if (changeStartOrEnd)
                await HiddenTripItemStorage.Instance.DeleteHiddenActivitiesAsync(new List<Activity> {this});
        }

        private void CreateWebServiceClientIfNeeded()
        {
            if (_webServiceClient == null)
                _webServiceClient =
                    new ActivityCalendarPlanningWebServiceClient(ApplicationSessionContext.Instance.ServerBasePath);
        }

        private async Task<CollectionPresenter<NonCustomerActivity>> SaveActivityDataAsync(
            EditableNonCustomerActivityData editableActivityData)
        {
            // Service-side copies for other attendees go here; the local copy is inserted at index
            // 0 at the end.
            var activites = new List<NonCustomerActivity>();

            // The times before the edit are kept so the existing service copy can be looked up in
            // its old time range.
            var actualStart = Start;
            var actualEnd = End;

            var currentAttendees = (await GetAttendeesPresenterAsync()).GetAttendingUsers();
            var newAttendees = editableActivityData.Attendees;

            // Here "multi user" means at least one attendee in that list.
            var areNewAttendeesMultiUser = newAttendees.Any();
            var areCurrentAttendeesMultiUser = currentAttendees.Any();

            // The service is updated if either list is non-empty, so removing every attendee still
            // reaches the service copy.
            if (areNewAttendeesMultiUser || areCurrentAttendeesMultiUser)
            {
                var token = await ApplicationSessionContext.Instance.TokenStorage.GetTokenAsync();
                var activityFromService =
                    await GetActivityFromService(
                        areCurrentAttendeesMultiUser ? currentAttendees : new CollectionPresenter<User>(newAttendees),
                        token, editableActivityData, actualStart, actualEnd);

                // The service copy is saved before the local record is changed.
                await UpdateActivityOnService(activityFromService, editableActivityData);

                if (areNewAttendeesMultiUser)
                {
                    // One instance per new attendee other than the current user. They all share
                    // the same service wrapper and differ only in RelatedTo, and so in
                    // UniqueIdentifier.
                    foreach (var attendee in newAttendees)
                    {
                        if (attendee.UserInternalId !=
                            ApplicationSessionContext.Instance.CurrentUser.UserInternalId)
                            activites.Add(new NonCustomerActivity(activityFromService)
                            {
                                RelatedTo = attendee
                            });
                    }
                }
            }

            BusinessLayer.Activities.NonCustomerActivity nonCustomerActivityBl = null;
            // The business-layer lookup, which may load the whole activity collection, runs on the
            // scheduler.
            await CustomTaskScheduler.Schedule(() => { nonCustomerActivityBl = GetNonCustomerActivityBl(); });

            await UpdateActivityInLocalDatabase(nonCustomerActivityBl, editableActivityData);

            // The current user's local activity is always first in the returned collection, even
            // when no service call was made.
            activites.Insert(0, new NonCustomerActivity(nonCustomerActivityBl)
            {
                RelatedTo = ApplicationSessionContext.Instance.CurrentUser
            });

            return new CollectionPresenter<NonCustomerActivity>(activites);
        }

        private async Task UpdateActivityOnService(INonCustomerActivity nonCustomerActivityWrapper,
            EditableNonCustomerActivityData editableActivityData)
        {
            var serviceClient = new ActivityCalendarPlanningWebServiceClient(ApplicationSessionContext.Instance.ServerBasePath);
            var token = await ApplicationSessionContext.Instance.TokenStorage.GetTokenAsync();
            // Sends XML built from the edited data, then copies the data into the wrapper so the
            // in-memory object matches what was saved. The cast requires a service-backed wrapper.
            await serviceClient.SaveActivity(token.SessionId,
                ((NonCustomerActivityFromService)nonCustomerActivityWrapper).GetXmlString(editableActivityData));

            ((NonCustomerActivityFromService)nonCustomerActivityWrapper).TransferDataFromEditableActivityData(editableActivityData);
        }

        private BusinessLayer.Activities.NonCustomerActivity GetNonCustomerActivityBl()
        {
            BusinessLayer.Activities.NonCustomerActivity nonCustomerActivityBl;
            // A local activity uses its own business-layer object. A service activity is looked up
            // among the current user's loaded activities by internal id and cast to the
            // non-customer type.
            if (IsFromLocalDatabase)
                nonCustomerActivityBl = NonCustomerActivityBl;
            else
            {
                var activityCollection = new BusinessLayer.Activities.ActivityCollection(ApplicationSessionContext.Instance.CurrentUser.BlUser);
                activityCollection.LoadItems();
                nonCustomerActivityBl = (BusinessLayer.Activities.NonCustomerActivity)activityCollection.GetActivity(ActivityInternalId.Value);
            }

            return nonCustomerActivityBl;
        }

        private async Task<INonCustomerActivity> GetActivityFromService (CollectionPresenter<User> attendees, Token token,
            EditableNonCustomerActivityData data, DateTime actualStart, DateTime actualEnd)
        {
            INonCustomerActivity activityFromService;
            // Only a local activity needs a search of the service; a service activity already is
            // the service copy, so its own wrapper is returned.
            if (IsFromLocalDatabase)
            {
                CreateWebServiceClientIfNeeded();

                // An attendee other than the current user is preferred, so the search uses a
                // subordinate's calendar. First is safe because the caller always passes a
                // non-empty list.
                var subordinate = attendees.FirstOrDefault(x => x.UserInternalId != ApplicationSessionContext.Instance.CurrentUser.UserInternalId);
                if (subordinate == null)
                    subordinate = attendees.First();

                // Searches the subordinate's calendar within the pre-edit time range and matches
                // by internal id.
                var activitiesFromService = await _webServiceClient.GetNonCustomerActivities(token.SessionId,
                    actualStart, actualEnd, new ActivitySubordinateSource(subordinate.BlUser));
                var activityInAttendeesCalendar = activitiesFromService.FirstOrDefault(x => x.ActivityInternalId == ActivityInternalId);
                // When no service copy exists, one is created from the edited data, saved, fetched
                // again by the returned id within the new time range, and then saved again through
                // UpdateActivityOnService.
                if (activityInAttendeesCalendar == null)
                {
                    var serviceClient =
                        new ActivityCalendarPlanningWebServiceClient(
                            ApplicationSessionContext.Instance.ServerBasePath);
                    var sessionId = (await ApplicationSessionContext.Instance.TokenStorage.GetTokenAsync()).SessionId;

                    var newActivity = new NonCustomerActivityFromService(ActivityInternalId.Value, data.Start, data.End, data.Description,
                        data.Type, data.Attendees, new ActivitySubordinateSource(subordinate.BlUser));
                    // SaveActivity returns the internal id of the created service activity, which
                    // is used to find it in the fetch below.
                    var newActivityInternalId = await serviceClient.SaveActivity(sessionId, await newActivity.GetXmlString());
                    var activities = await serviceClient.GetNonCustomerActivities(sessionId, data.Start,
                        data.End, new ActivitySubordinateSource(subordinate.BlUser));
                    // First throws if the newly saved activity is not in the returned range.
                    var newCreatedActivity = activities.First(x => x.ActivityInternalId == newActivityInternalId).NonCustomerActivityWrapper;
                    // The second save sends XML built from the full editable data and copies that
                    // data into the new wrapper, beyond the fields passed to the constructor
                    // above.
                    await UpdateActivityOnService(newCreatedActivity, data);
                    activityFromService = newCreatedActivity;
                }
                else
                    activityFromService = activityInAttendeesCalendar.NonCustomerActivityWrapper;
            }
            else
            {
                activityFromService = NonCustomerActivityWrapper;
            }

            return activityFromService;
        }

        #endregion
    }
}
