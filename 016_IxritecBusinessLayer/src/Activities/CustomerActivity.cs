/*
 * Represents an activity tied to a customer, built either from a stored Appointment row or as a
 * new, unsaved activity for a customer and user. The loading constructor reads the customer id,
 * route template name and three reason ids in one query, then wraps the customer and codelist
 * lookups in Lazy values so they are resolved only when first read. Save checks that the caller is
 * the activity's user, validates the pending Status against the stored status, persists through
 * the activity repository, then moves customer objectives between future and current according to
 * the transition from ActualDatabaseStatus to Status. Codelist collections of possible values are
 * static and shared by all instances.
 */
using System;
using System.Linq;
using Ixritec.BusinessLayer.Activities.Repository;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Objectives;
using Ixritec.BusinessLayer.RouteTemplates;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.Activities
{
    public class CustomerActivity : Activity
    {
        internal const int OnLocationFlag = 1;
        internal const int MandatoryPhotoOnCancelationFlag = 1;

        const string ActivityCustomerStatement = @"
         select Appointment.CUS_ID as CustomerId,
                Appointment.APP_TmplName as TmplName,
                Appointment.APP_NoOrderReason as ActivityNoOrderReason,
                Appointment.APP_OutOfGPSPositionAtStartReason as ActivityOutOfPositionStartReason,
                Appointment.APP_OutOfGPSPositionAtEndReason as ActivityOutOfPositionEndReason
         from Appointment
         where Appointment.APP_ID = @app_id";

        /// <summary>
        /// Each Lazy defers loading until the matching property is first read, so constructing an
        /// activity costs only the single query above.
        /// </summary>
        private readonly Lazy<ActivityCostCenterCollection> _activityCostCenterCollection;
        /// <summary>
        /// Set only by the constructor for new activities; stays null for loaded activities and
        /// copies, so Save then registers no primary key with a parent collection.
        /// </summary>
        private readonly ActivityCollection _parentActivityCollection;
        private readonly Lazy<ActivityStepCollection> _activityStepCollection;
        private readonly Lazy<ActivityStepGroupCollection> _activityStepGroupCollection;
        private readonly Lazy<Ixritec.BusinessLayer.Customers.Customer> _customer;

        /// <summary>
        /// Not readonly because each reason setter replaces its Lazy with one that returns the
        /// assigned value.
        /// </summary>
        private Lazy<CodelistItem> _noOrderReasonValue;
        private Lazy<CodelistItem> _outOfPositionStartReasonValue;
        private Lazy<CodelistItem> _outOfPositionEndReasonValue;

        /// <summary>
        /// Filled on the first GetAttendingContacts call and kept for the life of this instance.
        /// </summary>
        private ActivityAttendingContactCollection _attendingContacts;
        private string _routeTemplateName;
        /// <summary>
        /// Cache for SubType; ChangedActivityType clears it so the next read queries again.
        /// </summary>
        private ActivitySubType _activitySubType;

        /// <summary>
        /// Loads an existing activity; the base constructor receives the id, and this constructor
        /// adds the customer-specific columns.
        /// </summary>
        internal CustomerActivity(int activityInternalId) : base(activityInternalId)
        {
            // Locals are captured by the lambdas below so their values outlive the disposed row.
            int? customerInternalId;
            int? activityNoOrderReason;
            int? outOfPositionStartReason;
            int? outOfPositionEndReason;
            using (var row = DatabaseContext.Current.Database.ExecuteQueryTopOne(
                ActivityCustomerStatement,
                true,
                new DbIntParameter("app_id", activityInternalId)))
            {
                customerInternalId = row.GetIntValue("CustomerId");
                activityNoOrderReason = row.GetIntValue("ActivityNoOrderReason");
                outOfPositionStartReason = row.GetIntValue("ActivityOutOfPositionStartReason");
                outOfPositionEndReason = row.GetIntValue("ActivityOutOfPositionEndReason");

                _routeTemplateName = row.GetStringValue("TmplName",true);
            }

            // A null customer id makes Customer return null, which later flows into the SubType
            // lookup.
            _customer = new Lazy<Ixritec.BusinessLayer.Customers.Customer>(() =>
            {
                if (!customerInternalId.HasValue)
                {
                    return null;
                }
                return new Ixritec.BusinessLayer.Customers.Customer(customerInternalId.Value);
            });

            // The codelist item is looked up only on first read of NoOrderReason; a null id yields
            // null without a lookup.
            _noOrderReasonValue = new Lazy<CodelistItem>(
            () =>
            {
                if (!activityNoOrderReason.HasValue)
                {
                    return null;
                }
                return
                    CodelistItemCollection.GetCodelistItem(
                        CodelistItemId.ActivityNoOrderReason,
                        activityNoOrderReason.Value);
            });
            _outOfPositionStartReasonValue = new Lazy<CodelistItem>(
            () =>
            {
                if (!outOfPositionStartReason.HasValue)
                {
                    return null;
                }
                return
                    CodelistItemCollection.GetCodelistItem(
                        CodelistItemId.ActivityOutOfPositionStartReason,
                        outOfPositionStartReason.Value);
            });
            _outOfPositionEndReasonValue = new Lazy<CodelistItem>(
            () =>
            {
                if (!outOfPositionEndReason.HasValue)
                {
                    return null;
                }
                return
                    CodelistItemCollection.GetCodelistItem(
                        CodelistItemId.ActivityOutOfPositionEndReason,
                        outOfPositionEndReason.Value);
            });
            // The lambdas capture this, so each collection is built for this instance on first
            // access.
            _activityStepGroupCollection = new Lazy<ActivityStepGroupCollection>(
                () => new ActivityStepGroupCollection(this));

            _activityCostCenterCollection = new Lazy<ActivityCostCenterCollection>(
                () => new ActivityCostCenterCollection(this));

        }

        /// <summary>
        /// Creates a new, unsaved activity; the reason values start as null and the customer is
        /// returned as given.
        /// </summary>
        internal CustomerActivity(Ixritec.BusinessLayer.Customers.Customer customer, User user, ActivityCollection parentActivityCollection)
            : base(user)
        {
            _customer = new Lazy<Ixritec.BusinessLayer.Customers.Customer>(() => customer);

            _parentActivityCollection = parentActivityCollection;

            _noOrderReasonValue = new Lazy<CodelistItem>(() => null);
            _outOfPositionStartReasonValue = new Lazy<CodelistItem>(() => null);
            _outOfPositionEndReasonValue = new Lazy<CodelistItem>(() => null);

            _activityStepGroupCollection = new Lazy<ActivityStepGroupCollection>(
                () => new ActivityStepGroupCollection(this));
            _activityCostCenterCollection = new Lazy<ActivityCostCenterCollection>(
                () => new ActivityCostCenterCollection(this));
        }

        /// <summary>
        /// Stays null for loaded activities; only Save(User, RouteTemplate) assigns it.
        /// </summary>
        internal RouteTemplate RouteTemplate { get; private set; }

        public Ixritec.BusinessLayer.Customers.Customer Customer
        {
            get { return _customer.Value; }
        }

        public ActivityStepGroupCollection ActivityStepGroups
        {
            get { return _activityStepGroupCollection.Value; }
        }

        public ActivityCostCenterCollection ActivityCostCenters
        {
            get { return _activityCostCenterCollection.Value; }
        }

        /// <summary>
        /// True when the current Status is Confirmed, or, for a stored activity, when the
        /// repository reports Confirmed as its previous status; an activity without an internal id
        /// checks only the current Status.
        /// </summary>
        public bool WasConfirmed
        {
            get
            {
                var result = Status == ActivityStatus.Confirmed;
                if (!result && ActivityInternalId.HasValue)
                {
                    result = ValidationRepository.Value.GetPreviousStatusActivity(ActivityInternalId.Value) ==
                             ActivityStatus.Confirmed;
                }
                return result;
            }
        }


        /// <summary>
        /// Assigning replaces the lazy lookup, so a stored id is never resolved after a set;
        /// assigning null clears the reason.
        /// </summary>
        public CodelistItem NoOrderReason
        {
            get { return _noOrderReasonValue.Value; }
            set { _noOrderReasonValue = new Lazy<CodelistItem>(() => value); }
        }

        public CodelistItem OutOfPositionStartReason
        {
            get { return _outOfPositionStartReasonValue.Value; }
            set { _outOfPositionStartReasonValue = new Lazy<CodelistItem>(() => value); }
        }

        public CodelistItem OutOfPositionEndReason
        {
            get { return _outOfPositionEndReasonValue.Value; }
            set { _outOfPositionEndReasonValue = new Lazy<CodelistItem>(() => value); }
        }

        /// <summary>
        /// Static, so the codelist is built once on first access and shared by every
        /// CustomerActivity.
        /// </summary>
        private static readonly Lazy<CodelistItemCollection> _noOrderReasonCollection =
            new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.ActivityNoOrderReason));
        public static CodelistItemCollection NoOrderReasonPossibleValues
        {
            get { return _noOrderReasonCollection.Value; }
        }

        public override RelatedEntity RelatedEntity
        {
            get { return RelatedEntity.Customer; }
        }

        public User User
        {
            get { return UserBase; }
        }

        private static readonly Lazy<CodelistItemCollection> _allActivityTypeCollection =
            new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.ActivityType));

        public static CodelistItemCollection AllAvailableTypes
        {
            get { return _allActivityTypeCollection.Value; }
        }

        private static readonly Lazy<CodelistItemCollection> _purposeCollection =
            new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.ActivityPurpose));
        public static CodelistItemCollection PurposePossibleValues
        {
            get { return _purposeCollection.Value; }
        }

        private static readonly Lazy<CodelistItemCollection> _outOfPositionStartReasonCollection =
            new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.ActivityOutOfPositionStartReason));
        public static CodelistItemCollection OutOfPositionStartReasonPossibleValues
        {
            get { return _outOfPositionStartReasonCollection.Value; }
        }

        private static readonly Lazy<CodelistItemCollection> _outOfPositionEndReasonCollection =
            new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.ActivityOutOfPositionEndReason));
        public static CodelistItemCollection OutOfPositionEndReasonPossibleValues
        {
            get { return _outOfPositionEndReasonCollection.Value; }
        }

        /// <summary>
        /// False when no subtype can be resolved, for example while Type is null.
        /// </summary>
        public bool HasLockedSequenceOfActivitySteps
        {
            get
            {
                var result = false;
                if (SubType != null)
                {
                    result = SubType.HasLockedSequenceOfActivitySteps;
                }
                return result;
            }
        }

        /// <summary>
        /// Resolved from Type and Customer through the repository; while the result is null the
        /// lookup is repeated on every read.
        /// </summary>
        internal ActivitySubType SubType
        {
            get
            {
                if (_activitySubType == null && Type != null)
                {
                    var repo = new ActivitySubTypeRepository();
                    _activitySubType = repo.GetActivitySubType(Type, Customer);
                }
                return _activitySubType;
            }
        }

        public string RouteTemplateName
        {
            get { return _routeTemplateName; }
        }

        internal bool IsAttendingContactsInitialize { get; private set; }

        /// <summary>
        /// The user is used only on the first call; later calls return the cached collection
        /// whatever user they pass.
        /// </summary>
        public ActivityAttendingContactCollection GetAttendingContacts(User user)
        {
            if (_attendingContacts == null)
            {
                _attendingContacts = GetActivityAttendingContactCollection(user);
            }
            return _attendingContacts;
        }

        /// <summary>
        /// The copy is a new, unsaved activity for the same customer and user, with no parent
        /// collection; the base CopyActivity fills the remaining values.
        /// </summary>
        public CustomerActivity Copy()
        {
            var newActivity = new CustomerActivity(Customer, User, null);
            CopyActivity(newActivity);
            return newActivity;
        }

        /// <summary>
        /// Throws ArgumentException when the caller's internal id differs from the activity's user,
        /// and InvalidOperationException when validation of the current Status reports an error.
        /// </summary>
        public void Save(User user, GeographicCoordinates currentCoordinates= null)
        {
            if (User.UserInternalId != user.UserInternalId)
            {
                throw new ArgumentException();
            }
            // The no-visit photo reason check is skipped here by passing true.
            if (!Validate(Status, currentCoordinates, true).Result)
            {
                throw new InvalidOperationException();
            }
            // The stored status is passed so the repository can act on the transition from it to
            // Status.
            ActivityRepository.Value.Save(this, user, ActualDatabaseStatus);
            // Both objective moves compare Status with ActualDatabaseStatus, which still holds the
            // pre-save value; updating it first would stop either move from happening.
            MoveFutureObjectivesIfNeeded();
            MoveCurrentObjectivesIfNeeded();
            ActualDatabaseStatus = Status;
            if (_parentActivityCollection != null)
            {
                // Lets the parent collection record the key assigned by the save of a new
                // activity.
                _parentActivityCollection.SetPrimaryKey(this);
            }
        }

        /// <summary>
        /// Stores the template and its name before saving, without coordinates.
        /// </summary>
        public void Save(User user, RouteTemplate routeTemplate)
        {
            _routeTemplateName = routeTemplate.Name;
            RouteTemplate = routeTemplate;
            Save(user);
        }

        /// <summary>
        /// The repository compares the requested status with the stored one; the result collects
        /// every failed check.
        /// </summary>
        public CustomerActivityValidation Validate(ActivityStatus validateStatus, GeographicCoordinates currentCoordinates = null,bool ignoreNoVisitPhotoReason=false)
        {
            return ValidationRepository.Value.Validate(this, validateStatus, ActualDatabaseStatus,
                currentCoordinates,ignoreNoVisitPhotoReason);
        }

        /// <summary>
        /// Builds a new collection on each call, filtered for this user and customer, unlike the
        /// shared AllAvailableTypes.
        /// </summary>
        public static CodelistItemCollection GetAvailableTypesForUserAndCustomer(User user, Ixritec.BusinessLayer.Customers.Customer customer)
        {
            return new CodelistItemCollection(CodelistItemId.ActivityType, user, customer);
        }

        public bool IsOutOfPosition(GeographicCoordinates currentCoordinates)
        {
            return ValidationRepository.Value.IsActivityOutOfPossition(this, currentCoordinates);
        }

        /// <summary>
        /// Reading Value creates the step group collection if needed, then refreshes it for the new
        /// type; the subtype cache is cleared so it is resolved again.
        /// </summary>
        internal override void ChangedActivityType()
        {
            _activitySubType = null;
            _activityStepGroupCollection.Value.RefreshCollection();
        }

        internal override CodelistItemId GetActivityTypeId()
        {
            return CodelistItemId.ActivityType;
        }

        internal override CodelistItemId GetActivityPurposeId()
        {
            return CodelistItemId.ActivityPurpose;
        }

        /// <summary>
        /// Runs only when a stored InProgress activity is being saved as Scheduled or Closed. For
        /// Scheduled every current objective is reset to NotStarted, saved and marked future; for
        /// Closed only those not Completed are, so of one Completed and one unfinished objective
        /// only the unfinished one moves.
        /// </summary>
        private void MoveCurrentObjectivesIfNeeded()
        {
            if (ActualDatabaseStatus == ActivityStatus.InProgress)
            {
                if (Status == ActivityStatus.Scheduled || Status == ActivityStatus.Closed)
                {
                    var currentObjectiveCollection = Customer.GetObjectivesForCustomer(this).CurrentObjectives;
                    currentObjectiveCollection.LoadItems();
                    if (currentObjectiveCollection.Count > 0)
                    {
                        foreach (var objective in currentObjectiveCollection)
                        {
                            if ((Status == ActivityStatus.Closed && objective.Status != ObjectiveStatus.Completed)
                                || Status == ActivityStatus.Confirmed || Status == ActivityStatus.Scheduled)
                            {
                                objective.Status = ObjectiveStatus.NotStarted;
                                objective.Save();
                                objective.MarkAsFuture();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs when a Confirmed or Scheduled activity becomes InProgress: future objectives still
        /// NotStarted become current, and any others stay future.
        /// </summary>
        private void MoveFutureObjectivesIfNeeded()
        {
            if (Status == ActivityStatus.InProgress)
            {
                if (ActualDatabaseStatus == ActivityStatus.Confirmed || ActualDatabaseStatus == ActivityStatus.Scheduled)
                {
                    var futureAgreedObjectiveCollection = Customer.GetObjectivesForCustomer(this).FutureObjectives;
                    futureAgreedObjectiveCollection.LoadItems();
                    if (futureAgreedObjectiveCollection.Count > 0)
                    {
                        foreach (var objective in futureAgreedObjectiveCollection)
                        {
                            if (objective.Status == ObjectiveStatus.NotStarted)
                            {
                                objective.MarkAsCurrent();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The flag is set only after Init has completed.
        /// </summary>
        private ActivityAttendingContactCollection GetActivityAttendingContactCollection(User user)
        {
            var attendingContacts = new ActivityAttendingContactCollection(this, user);
            attendingContacts.Init();
            IsAttendingContactsInitialize = true;
            return attendingContacts;
        }
    }
}
