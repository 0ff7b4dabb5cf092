/*
 * Loads, holds and edits one activity stored as a row of the Appointment table. A loaded activity
 * is read by its internal id in a single query. A new one starts as a scheduled activity for a
 * given user. Codelist fields keep their stored integer keys and turn them into CodelistItem
 * objects only on first read. Subclasses supply the codelists used for type and purpose, plus the
 * related entity. Duration, in-progress start, deletion and the object check are handed to lazily
 * created repositories, and edit rules compare against the status last read from the database.
 */
using System;
using System.Collections.Generic;
using Ixritec.BusinessLayer.Activities.Repository;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Users;
using Ixritec.BusinessLayer.WorkingDay;

namespace Ixritec.BusinessLayer.Activities
{
    public abstract class Activity
    {
        private const string ActivityStatement = @"
         select Appointment.APP_ID as ActivityInternalId,
                Appointment.APP_RealID as Id,
                Appointment.APP_Note as Note,
                Appointment.APP_Desc as Description,
                Appointment.APP_Start as PlannedStart,
                Appointment.APP_End as PlannedFinish,
                Appointment.APP_Status as ActivityStatus,
                Appointment.APP_Priority as ActivityPriority,                
                Appointment.APP_Type as ActivityType,
                Appointment.APP_Purpose as ActivityPurpose,
                Appointment.APP_CancelReason as ActivityNoVisitReason,
                Appointment.USR_ID as UserID,
                Appointment.APP_CL1 as ActivityCL1,
                Appointment.APP_CL2 as ActivityCL2,
                Appointment.APP_CL3 as ActivityCL3,
                Appointment.APP_CL4 as ActivityCL4,
                Appointment.APP_CL5 as ActivityCL5,
                Appointment.APP_CL6 as ActivityCL6,
                Appointment.APP_TReserved as ActivityTextReserved, 
                Appointment.APP_LReserved as ActivityIntegerReserved,
                Appointment.APP_NReserved as ActivityDecimalReserved,
                Appointment.APP_CancelReasonProof_StorageFileName as CancelReasonProof,
                (case when (Appointment.APP_Status = @statusInProgress)
                  then (select AppointmentItem.APPI_ID
                          from AppointmentItem
                         where AppointmentItem.APP_ID = Appointment.APP_ID
                         order by APPI_ID desc limit 1)
                  else null
                 end) as InProgressActivityItemId,
                 Appointment.TRIP_ID as TripId
         from Appointment
         where Appointment.APP_ID = @app_id";

        /// <summary>
        /// Selects the constant 1, so only whether a row exists matters to CheckIfExists.
        /// </summary>
        private const string CheckActivityStatement = @"
         select 1
         from Appointment
         where APP_ID = @app_id";

        /// <summary>
        /// These static collections are shared by all activities. Each is built once, on the first
        /// read of its matching PossibleValues property, and Lazy's default mode runs that factory
        /// only once even across threads.
        /// </summary>
        private static readonly Lazy<NoVisitReasonCodelistItemCollection>
            _noVisitReasonCollection = new Lazy<NoVisitReasonCodelistItemCollection>(
                () => new NoVisitReasonCodelistItemCollection());

        private static readonly Lazy<CodelistItemCollection>
            _codelist1Collection = new Lazy<CodelistItemCollection>(
            () => new CodelistItemCollection(CodelistItemId.ActivityCodelist1));

        private static readonly Lazy<CodelistItemCollection>
            _codelist2Collection = new Lazy<CodelistItemCollection>(
            () => new CodelistItemCollection(CodelistItemId.ActivityCodelist2));

        private static readonly Lazy<CodelistItemCollection>
            _codelist3Collection = new Lazy<CodelistItemCollection>(
            () => new CodelistItemCollection(CodelistItemId.ActivityCodelist3));

        private static readonly Lazy<CodelistItemCollection>
            _codelist4Collection = new Lazy<CodelistItemCollection>(
            () => new CodelistItemCollection(CodelistItemId.ActivityCodelist4));

        private static readonly Lazy<CodelistItemCollection>
            _codelist5Collection = new Lazy<CodelistItemCollection>(
            () => new CodelistItemCollection(CodelistItemId.ActivityCodelist5));

        private static readonly Lazy<CodelistItemCollection>
            _codelist6Collection = new Lazy<CodelistItemCollection>(
            () => new CodelistItemCollection(CodelistItemId.ActivityCodelist6));

        /// <summary>
        /// Each of these per-instance Lazy fields holds either a fixed value (from a setter or the
        /// new-activity constructor) or a deferred lookup of a stored key. Setters replace the
        /// whole Lazy, so a later read returns exactly the value assigned, with no lookup.
        /// </summary>
        private Lazy<CodelistItem> _typeValue;

        private Lazy<CodelistItem> _purposeValue;

        private Lazy<CodelistItem> _noVisitReasonValue;

        private Lazy<CodelistItem> _codelist1Value;

        private Lazy<CodelistItem> _codelist2Value;

        private Lazy<CodelistItem> _codelist3Value;

        private Lazy<CodelistItem> _codelist4Value;

        private Lazy<CodelistItem> _codelist5Value;

        private Lazy<CodelistItem> _codelist6Value;

        /// <summary>
        /// Stays null when a loaded row has no user id or that user does not exist, and UserBase
        /// then returns null.
        /// </summary>
        private Lazy<User> _user;
        /// <summary>
        /// Null for an activity built from a user until Trip is set, which is why the Trip getter
        /// checks for null.
        /// </summary>
        private Lazy<Trip> _trip;
        private DateTime? _start;
        private DateTime? _end;
        /// <summary>
        /// Holds the raw user id from the row even when _user is null because no such user exists.
        /// </summary>
        private int? _userInternalId;

        /// <summary>
        /// Throws RecordNotFoundException when no row matches. Passing the enum's int value as
        /// statusInProgress makes the SQL test the same value as ActivityStatus.InProgress.
        /// </summary>
        internal Activity(int activityInternalId)
        {
            using (DbDataReaderRow dataReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(ActivityStatement, true,
                new DbIntParameter("statusInProgress", (int)ActivityStatus.InProgress),
                new DbIntParameter("app_id", activityInternalId)))
            {
                if (dataReaderRow == null)
                {
                    throw new RecordNotFoundException();
                }

                this.FillFieldsFromDataReader(dataReaderRow);
            }

            // The repositories are created only on first use, so merely loading an activity does
            // not build them.
            this.ActivityRepository = new Lazy<ActivityRepository>(() => new ActivityRepository());
            this.ValidationRepository = new Lazy<ValidationRepository>(() => new ValidationRepository());
        }

        /// <summary>
        /// ActivityInternalId stays null here, so GetActivityInternalId throws until it is set. The
        /// starting status is Scheduled, so AllowedDelete is true and the Type and Purpose setters
        /// are allowed.
        /// </summary>
        internal Activity(User user)
        {
            // The user is read on the next line, so a null user throws NullReferenceException
            // here.
            this._user = new Lazy<User>(() => user);
            this._userInternalId = user.UserInternalId;

            this.ActualDatabaseStatus = ActivityStatus.Scheduled;

            // Status starts equal to ActualDatabaseStatus but can be changed freely.
            // ActualDatabaseStatus keeps the stored state, and that is the value the Type and
            // Purpose setters check.
            this.Status = this.ActualDatabaseStatus;
            this.Priority = ActivityPriority.Normal;

            this._typeValue = new Lazy<CodelistItem>(() => null);
            this._purposeValue = new Lazy<CodelistItem>(() => null);
            this._noVisitReasonValue = new Lazy<CodelistItem>(() => null);
            this._codelist1Value = new Lazy<CodelistItem>(() => null);
            this._codelist2Value = new Lazy<CodelistItem>(() => null);
            this._codelist3Value = new Lazy<CodelistItem>(() => null);
            this._codelist4Value = new Lazy<CodelistItem>(() => null);
            this._codelist5Value = new Lazy<CodelistItem>(() => null);
            this._codelist6Value = new Lazy<CodelistItem>(() => null);
            this.ActivityRepository = new Lazy<ActivityRepository>(() => new ActivityRepository());
            this.ValidationRepository = new Lazy<ValidationRepository>(() => new ValidationRepository());
        }

        public int? ActivityInternalId { get; internal set; }

        /// <summary>
        /// The setter checks ActualDatabaseStatus, not Status, so changing Status alone neither
        /// locks nor unlocks editing. ChangedActivityType runs after the new value is stored, so an
        /// override can already read the new Type. The base hook does nothing.
        /// </summary>
        public CodelistItem Type
        {
            get => _typeValue.Value;

            set
            {
                if (this.ActualDatabaseStatus == ActivityStatus.Cancelled
                    || this.ActualDatabaseStatus == ActivityStatus.Closed)
                {
                    throw new InvalidOperationException();
                }

                this._typeValue = new Lazy<CodelistItem>(() => value);

                this.ChangedActivityType();
            }
        }

        /// <summary>
        /// Uses the same Cancelled/Closed guard as Type, but calls no change hook.
        /// </summary>
        public CodelistItem Purpose
        {
            get => _purposeValue.Value;

            set
            {
                if (this.ActualDatabaseStatus == ActivityStatus.Cancelled
                    || this.ActualDatabaseStatus == ActivityStatus.Closed)
                {
                    throw new InvalidOperationException();
                }

                this._purposeValue = new Lazy<CodelistItem>(() => value);
            }
        }

        [MandatoryField]
        public ActivityStatus Status { get; set; }

        [MandatoryField]
        public ActivityPriority Priority { get; set; }

        [MandatoryField]
        public DateTime? Start
        {
            get => this._start;

            set
            {
                this._start = value;
            }
        }

        [MandatoryField]
        public DateTime? End
        {
            get => this._end;

            set
            {
                this._end = value;
            }
        }

        public string Id { get; internal set; }

        /// <summary>
        /// Asks the repository on every read, and the result is not cached.
        /// </summary>
        public TimeSpan ActualDuration => this.ActivityRepository.Value.GetDuration(this);
        /// <summary>
        /// Checks the in-memory Status, not the stored one, so setting Status to InProgress is
        /// enough to pass the check before anything is saved.
        /// </summary>
        public DateTime StartOfInProgressActivity
        {
            get
            {
                if (this.Status != ActivityStatus.InProgress)
                {
                    throw new InvalidOperationException("Activity is not in progress.");
                }

                return this.ActivityRepository.Value.GetStartOfInProgressActivity(this);
            }
        }

        public string Description { get; set; }

        public string Note { get; set; }

        /// <summary>
        /// Unlike Type and Purpose, this setter has no status guard, so it works on cancelled and
        /// closed activities.
        /// </summary>
        public CodelistItem NoVisitReason
        {
            get => _noVisitReasonValue.Value;

            set
            {
                this._noVisitReasonValue = new Lazy<CodelistItem>(() => value);
            }
        }

        public string CancelReasonProof { get; set; }

        /// <summary>
        /// The six codelist setters accept any item, null included. Nothing here checks the value
        /// against the matching PossibleValues collection.
        /// </summary>
        public CodelistItem Codelist1Value
        {
            get => this._codelist1Value.Value;

            set
            {
                this._codelist1Value = new Lazy<CodelistItem>(() => value);
            }
        }

        public CodelistItem Codelist2Value
        {
            get => this._codelist2Value.Value;

            set
            {
                this._codelist2Value = new Lazy<CodelistItem>(() => value);
            }
        }

        public CodelistItem Codelist3Value
        {
            get => this._codelist3Value.Value;

            set
            {
                this._codelist3Value = new Lazy<CodelistItem>(() => value);
            }
        }

        public CodelistItem Codelist4Value
        {
            get => this._codelist4Value.Value;

            set
            {
                this._codelist4Value = new Lazy<CodelistItem>(() => value);
            }
        }

        public CodelistItem Codelist5Value
        {
            get => this._codelist5Value.Value;

            set
            {
                this._codelist5Value = new Lazy<CodelistItem>(() => value);
            }
        }

        public CodelistItem Codelist6Value
        {
            get => this._codelist6Value.Value;

            set
            {
                this._codelist6Value = new Lazy<CodelistItem>(() => value);
            }
        }

        /// <summary>
        /// Each label is fetched through CustomLabelLoader on every access, and nothing is cached
        /// in this class.
        /// </summary>
        public static string Codelist1Label => CustomLabelLoader.GetLabel(CustomLabel.ActivityCodelist1);
        public static string Codelist2Label => CustomLabelLoader.GetLabel(CustomLabel.ActivityCodelist2);
        public static string Codelist3Label => CustomLabelLoader.GetLabel(CustomLabel.ActivityCodelist3);
        public static string Codelist4Label => CustomLabelLoader.GetLabel(CustomLabel.ActivityCodelist4);
        public static string Codelist5Label => CustomLabelLoader.GetLabel(CustomLabel.ActivityCodelist5);
        public static string Codelist6Label => CustomLabelLoader.GetLabel(CustomLabel.ActivityCodelist6);

        public string TextField { get; set; }

        public int? IntegerField { get; set; }

        public decimal? DecimalField { get; set; }


        public static string TextFieldLabel => CustomLabelLoader.GetLabel(CustomLabel.ActivityCustomText);

        public static string DecimalFieldLabel => CustomLabelLoader.GetLabel(CustomLabel.ActivityCustomDecimal);

        public static string IntegerFieldLabel => CustomLabelLoader.GetLabel(CustomLabel.ActivityCustomInteger);

        /// <summary>
        /// For loaded activities _trip is always set, and its lazy yields null when the row had no
        /// trip id.
        /// </summary>
        public Trip Trip
        {
            get => this._trip == null ? null : this._trip.Value;

            set
            {
                this._trip = new Lazy<Trip>(() => value);
            }
        }

        /// <summary>
        /// The first access builds the shared collection, and every activity after that reuses it.
        /// </summary>
        public static NoVisitReasonCodelistItemCollection NoVisitReasonPossibleValues => _noVisitReasonCollection.Value;

        public static CodelistItemCollection Codelist1PossibleValues => _codelist1Collection.Value;

        public static CodelistItemCollection Codelist2PossibleValues => _codelist2Collection.Value;

        public static CodelistItemCollection Codelist3PossibleValues => _codelist3Collection.Value;

        public static CodelistItemCollection Codelist4PossibleValues => _codelist4Collection.Value;

        public static CodelistItemCollection Codelist5PossibleValues => _codelist5Collection.Value;

        public static CodelistItemCollection Codelist6PossibleValues => _codelist6Collection.Value;

        /// <summary>
        /// Hands the whole decision to ValidationRepository, which is created on first call.
        /// </summary>
        public bool IsAnyObjectOnActivity()
        {
            return this.ValidationRepository.Value.IsAnyObjectOnActivity(this);
        }

        /// <summary>
        /// Non-null only when the loaded row was in progress and had at least one AppointmentItem.
        /// It is never set for new activities.
        /// </summary>
        internal int? InProgressActivityItemId { get; set; }

        /// <summary>
        /// Only a stored status of Scheduled allows deletion, so new activities qualify and edits
        /// to Status have no effect here.
        /// </summary>
        internal bool AllowedDelete => this.ActualDatabaseStatus.Equals(ActivityStatus.Scheduled);

        internal ActivityStatus ActualDatabaseStatus { get; set; }

        internal Lazy<ActivityRepository> ActivityRepository { get; set; }

        internal Lazy<ValidationRepository> ValidationRepository { get; set; }

        internal int? UserInternalId => this._userInternalId;

        protected User UserBase => this._user == null ? null : this._user.Value;

        internal static bool CheckIfExists(int customerInternalId)
        {
            using (DbDataReaderRow dataReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(CheckActivityStatement, true,
                new DbIntParameter("app_id", customerInternalId)))
            {
                return dataReaderRow != null;
            }
        }

        internal abstract CodelistItemId GetActivityTypeId();

        internal abstract CodelistItemId GetActivityPurposeId();

        /// <summary>
        /// Throws InvalidOperationException for an activity that has no internal id yet.
        /// </summary>
        internal int GetActivityInternalId()
        {
            if (!this.ActivityInternalId.HasValue)
            {
                throw new InvalidOperationException("Activity is not saved.");
            }

            return this.ActivityInternalId.Value;
        }

        /// <summary>
        /// Hands the delete to the repository; this method itself does not test AllowedDelete.
        /// </summary>
        internal void Delete()
        {
            this.ActivityRepository.Value.Delete(this);
        }

        internal virtual void ChangedActivityType()
        {
        }

        public abstract RelatedEntity RelatedEntity { get; }

        /// <summary>
        /// Copies the editable values from this activity into the target. Status, ids, user, trip,
        /// no-visit reason and cancel proof are not copied. Because it goes through the Type and
        /// Purpose setters, it throws if the target's stored status is Cancelled or Closed, and it
        /// runs the target's ChangedActivityType. Reading this.Type and the codelist values forces
        /// their deferred lookups on the source.
        /// </summary>
        internal void CopyActivity(Activity activity)
        {
            activity.Start = this.Start;
            activity.End = this.End;
            activity.Note = this.Note;
            activity.Description = this.Description;
            activity.Type = this.Type;
            activity.Purpose = this.Purpose;
            activity.Priority = this.Priority;
            activity.Codelist1Value = this.Codelist1Value;
            activity.Codelist2Value = this.Codelist2Value;
            activity.Codelist3Value = this.Codelist3Value;
            activity.Codelist4Value = this.Codelist4Value;
            activity.Codelist5Value = this.Codelist5Value;
            activity.Codelist6Value = this.Codelist6Value;
            activity.TextField = this.TextField;
            activity.IntegerField = this.IntegerField;
            activity.DecimalField = this.DecimalField;
        }

        /// <summary>
        /// Called only by the loading constructor, with a row from ActivityStatement.
        /// </summary>
        private void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow)
        {
            // GetValueOrDefault turns a null column into 0, for the id and for the casts to
            // priority and status.
            this.ActivityInternalId = dataReaderRow.GetIntValue("ActivityInternalId").GetValueOrDefault();
            this.Priority = (ActivityPriority)dataReaderRow.GetIntValue("ActivityPriority").GetValueOrDefault();
            this.Status = (ActivityStatus)dataReaderRow.GetIntValue("ActivityStatus").GetValueOrDefault();
            // Records the loaded status separately, so later changes to Status do not affect the
            // edit and delete rules.
            this.ActualDatabaseStatus = this.Status;

            this.Id = dataReaderRow.GetStringValue("Id", true);
            this.Description = dataReaderRow.GetStringValue("Description", true);
            this.Note = dataReaderRow.GetStringValue("Note", true);

            // A null date becomes DateTime.MinValue, so Start and End are never null for a loaded
            // activity.
            this._start = dataReaderRow.GetDateTimeValue("PlannedStart").GetValueOrDefault();
            this._end = dataReaderRow.GetDateTimeValue("PlannedFinish").GetValueOrDefault();

            int? userId = dataReaderRow.GetIntValue("UserID");
            this._userInternalId = userId;
            // The existence check runs now as an extra query, but the User object is built only
            // when UserBase is first read.
            this._user = userId != null && User.CheckIfExists(userId.Value)
                ? new Lazy<User>(() => new User(userId.Value))
                : null;

            // Keys are read now, while the row is open. The lambdas below capture these locals, so
            // the lookups can run later after the reader is disposed.
            int? activityTypeKey = dataReaderRow.GetIntValue("ActivityType");
            int? activityPurposeKey = dataReaderRow.GetIntValue("ActivityPurpose");
            int? activityNoVisitReasonKey = dataReaderRow.GetIntValue("ActivityNoVisitReason");
            int? codelist1Key = dataReaderRow.GetIntValue("ActivityCL1");
            int? codelist2Key = dataReaderRow.GetIntValue("ActivityCL2");
            int? codelist3Key = dataReaderRow.GetIntValue("ActivityCL3");
            int? codelist4Key = dataReaderRow.GetIntValue("ActivityCL4");
            int? codelist5Key = dataReaderRow.GetIntValue("ActivityCL5");
            int? codelist6Key = dataReaderRow.GetIntValue("ActivityCL6");
            // The type and purpose lookups call the subclass's abstract id methods on first read,
            // not during loading. A null key gives a null item without any lookup.
            this._typeValue = new Lazy<CodelistItem>(() => activityTypeKey != null
                ? CodelistItemCollection.GetCodelistItem(this.GetActivityTypeId(), activityTypeKey.Value)
                : null);
            this._purposeValue = new Lazy<CodelistItem>(() => activityPurposeKey != null
                ? CodelistItemCollection.GetCodelistItem(this.GetActivityPurposeId(), activityPurposeKey.Value)
                : null);
            this._noVisitReasonValue = new Lazy<CodelistItem>(() => activityNoVisitReasonKey != null
                ? CodelistItemCollection.GetCodelistItem(CodelistItemId.ActivityNoVisitReason, activityNoVisitReasonKey.Value)
                : null);
            this._codelist1Value = new Lazy<CodelistItem>(() => codelist1Key != null
                ? CodelistItemCollection.GetCodelistItem(CodelistItemId.ActivityCodelist1, codelist1Key.Value)
                : null);
            this._codelist2Value = new Lazy<CodelistItem>(() => codelist2Key != null
                ? CodelistItemCollection.GetCodelistItem(CodelistItemId.ActivityCodelist2, codelist2Key.Value)
                : null);
            this._codelist3Value = new Lazy<CodelistItem>(() => codelist3Key != null
                ? CodelistItemCollection.GetCodelistItem(CodelistItemId.ActivityCodelist3, codelist3Key.Value)
                : null);
            this._codelist4Value = new Lazy<CodelistItem>(() => codelist4Key != null
                ? CodelistItemCollection.GetCodelistItem(CodelistItemId.ActivityCodelist4, codelist4Key.Value)
                : null);
            this._codelist5Value = new Lazy<CodelistItem>(() => codelist5Key != null
                ? CodelistItemCollection.GetCodelistItem(CodelistItemId.ActivityCodelist5, codelist5Key.Value)
                : null);
            this._codelist6Value = new Lazy<CodelistItem>(() => codelist6Key != null
                ? CodelistItemCollection.GetCodelistItem(CodelistItemId.ActivityCodelist6, codelist6Key.Value)
                : null);
            // The reserved text, integer and decimal columns feed the custom fields whose labels
            // come from CustomLabelLoader.
            this.TextField = dataReaderRow.GetStringValue("ActivityTextReserved", true);
            this.IntegerField = dataReaderRow.GetIntValue("ActivityIntegerReserved");
            this.DecimalField = dataReaderRow.GetDecimalValue("ActivityDecimalReserved");
            this.InProgressActivityItemId = dataReaderRow.GetIntValue("InProgressActivityItemId");

            int? tripId = dataReaderRow.GetIntValue("TripId");
            // The Trip object is built only on first read, and a null trip id yields null.
            this._trip = new Lazy<Trip>(() => tripId == null
                ? null
                : new Trip(tripId.Value));

            this.CancelReasonProof = dataReaderRow.GetStringValue("CancelReasonProof", true);
        }
    }
}
