/*
 * Represents an activity not tied to a customer, organized by one user and typed through the event
 * codelists. It is loaded by id or created new for a user, optionally with a parent collection and
 * a preset internal id. Save checks that the caller is the organizer, validates the pending Status
 * against the stored status and persists through the activity repository, then reports the key to
 * the parent collection when one is set.
 */
using System;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.Activities
{
    public class NonCustomerActivity : Activity
    {
        /// <summary>
        /// Set only for new activities; when null, Save reports no key to a collection.
        /// </summary>
        private readonly ActivityCollection _parentActivityCollection;
        /// <summary>
        /// Given by the caller when a new activity is created; null for loaded activities and
        /// copies.
        /// </summary>
        private readonly int? _newActivityInternalId;

        /// <summary>
        /// Filled on the first GetAttendingUsers call and kept for the life of this instance.
        /// </summary>
        private NonCustomerActivityAttendingUserCollection _attendeesUsers;

        /// <summary>
        /// Loads a stored activity; the parent collection and new internal id stay null.
        /// </summary>
        internal NonCustomerActivity(int activityInternalId) : base(activityInternalId)
        {
        }

        internal NonCustomerActivity(User user, ActivityCollection parentActivityCollection, int? newActivityInternalId)
            : base(user)
        {
            _parentActivityCollection = parentActivityCollection;
             _newActivityInternalId = newActivityInternalId;
        }

        public override RelatedEntity RelatedEntity
        {
            get { return Activities.RelatedEntity.None; }
        }

        /// <summary>
        /// Static, so the event type codelist is built once and shared by every
        /// NonCustomerActivity.
        /// </summary>
        private static readonly Lazy<CodelistItemCollection> _allActivityTypeCollection =
           new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.EventType));

        public static CodelistItemCollection AllAvailableTypes
        {
            get { return _allActivityTypeCollection.Value; }
        }

        private static readonly Lazy<CodelistItemCollection> _purposeCollection =
            new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.EventPurpose));
        public static CodelistItemCollection PurposePossibleValues
        {
            get { return _purposeCollection.Value; }
        }

        public User OrganizedBy
        {
            get { return UserBase; }
        }

        internal int? NewActivityInternalId
        {
            get { return _newActivityInternalId; }
        }

        internal bool IsAttendingUsersInitialize { get; private set; }

        /// <summary>
        /// The copy is unsaved, with the same organizer and no parent collection or preset id.
        /// </summary>
        public NonCustomerActivity Copy()
        {
            var newActivity = new NonCustomerActivity(OrganizedBy, null, null);
            CopyActivity(newActivity);
            return newActivity;
        }

        /// <summary>
        /// Throws ArgumentException when the caller is not the organizer, and
        /// InvalidOperationException when validating the current Status reports an error.
        /// </summary>
        public void Save(User user)
        {
            if (OrganizedBy.UserInternalId != user.UserInternalId)
            {
                throw new ArgumentException();
            }
            if (!Validate(Status).Result)
            {
                throw new InvalidOperationException();
            }
            // The stored status is passed so the repository can act on the transition from it to
            // Status.
            ActivityRepository.Value.Save(this, user, ActualDatabaseStatus);
            
            if (_parentActivityCollection != null)
            {
                _parentActivityCollection.SetPrimaryKey(this);
            }
        }

        public NonCustomerActivityValidation Validate(ActivityStatus validateStatus)
        {
            return ValidationRepository.Value.Validate(this, validateStatus, ActualDatabaseStatus);
        }

        /// <summary>
        /// Built and initialized on the first call only; later calls return the same collection.
        /// </summary>
        public NonCustomerActivityAttendingUserCollection GetAttendingUsers()
        {
            if (_attendeesUsers == null)
            {
                _attendeesUsers = GetActivityAttendingUserCollection();
            }
            return _attendeesUsers;
        }

        internal override CodelistItemId GetActivityTypeId()
        {
            return CodelistItemId.EventType;
        }

        internal override CodelistItemId GetActivityPurposeId()
        {
            return CodelistItemId.EventPurpose;
        }
 
        /// <summary>
        /// The flag is set only after Init has completed.
        /// </summary>
        private NonCustomerActivityAttendingUserCollection GetActivityAttendingUserCollection()
        {
            var attendingUsers = new NonCustomerActivityAttendingUserCollection(this);
            attendingUsers.Init();
            IsAttendingUsersInitialize = true;
            return attendingUsers;
        }
    }
}
