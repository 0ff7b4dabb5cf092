/*
 * Loads a task definition from the database for a given user and customer, or builds a new empty
 * one, and keeps it as an editable object with lazily loaded related data. Property setters check
 * IsReadOnly, and group-related setters also check CheckIfUserGroupIsEditable, before changing
 * fields. The task's command and its text parameter select one assigned object, such as a
 * monitoring, form or booking sheet definition, which the getters resolve on demand and some
 * cache. The editable task log is resolved once and cached until the user group or customer
 * changes. Saving and deleting go through TaskRepository with the user's running trip.
 */
using Ixritec.BusinessLayer.Attachments;
using Ixritec.BusinessLayer.BookingSheets.Definition;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Forms;
using Ixritec.BusinessLayer.Groups;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Monitorings;
using Ixritec.BusinessLayer.SalesTeams;
using Ixritec.BusinessLayer.Tasks.Repository;
using Ixritec.BusinessLayer.Users;
using Ixritec.BusinessLayer.WorkingDay;
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace Ixritec.BusinessLayer.Tasks
{
    public class Task
    {
        /// <summary>
        /// Reads one task definition row by internal id. IsAutomatic is 1 only when an application
        /// id is present and the internal type equals the automatic type. The left join adds the
        /// active deployment for the given customer whose validity window, compared by date only,
        /// contains the current date; a null bound leaves that side open. With a null customer id,
        /// CUS_ID = NULL is never true, so ActiveDeploymentInternalId comes back null.
        /// </summary>
        private const string TaskStatement = 
            @"
         select TaskDefinition.TD_ID as taskId,
                TaskDefinition.TD_RealID as Id,
                TaskDefinition.TD_Subject as Subject,
                TaskDefinition.GRP_IDUsr as UserGroupId,
                TaskDefinition.GRP_IDCus as CustomerGroupId,
                TaskDefinition.CUS_ID as CustomerId,
                TaskDefinition.USR_ID as UserId,
                TaskDefinition.TD_Type as TypeInternalId,
                TaskDefinition.TD_ValidFrom as ValidFrom,
                TaskDefinition.TD_ValidTill as ValidTill,
                TaskDefinition.TD_Deadline as Deadline,
                TaskDefinition.TD_Priority as Priority,
                TaskDefinition.TD_Creator as CreatorInternalId,
                TaskDefinition.TD_ToBeDoneBy as ToBeDoneBy,
                TaskDefinition.TD_Notice as Note,
                TaskDefinition.TD_CostCenter as CostCenter,
                TaskDefinition.TD_Cmd as Command,
                TaskDefinition.TD_CmdParam as CommandParam,
                TaskDefinition.ST_Id as SalesTeamId,
                TaskDefinition.TD_Mandatory as Mandatory,
                TaskDefinition.TD_TReserved as TReserved,
                TaskDefinition.TD_LReserved as LReserved,
                TaskDefinition.TD_NReserved as NReserved,
                TaskDefinition.TD_RecurDefinition as RecurrencyDefinition,
                TaskDefinition.TD_RecurAfterCompletion as IsRecurrentAfterCompletion,
                TaskDefinition.TD_Value as Value,
                TaskDefinition.TD_Flags as Flags,
                TaskDefinition.MA_ID as CampaignId,
                exists(select 1
                         from EditableTaskDefinitions
                        where EditableTaskDefinitions.TD_ID = TaskDefinition.TD_ID) as ExistsEditableTaskDefinitions,
                (CASE WHEN (TaskDefinition.APP_ID is not null 
                            AND TaskDefinition.TD_INTTYPE = @automaticTaskType) 
                      THEN 1 else 0 end) as IsAutomatic,
                ActiveDeployment.AD_ID as ActiveDeploymentInternalId
           from TaskDefinition
               left join ActiveDeployment 
                    on  TaskDefinition.TD_ID = ActiveDeployment.TD_ID
                    and ActiveDeployment.CUS_ID = @customerId
                    and (   (date(ActiveDeployment.AD_ValidTill) >= date(@currentDateTime))
                         or 
                            (ActiveDeployment.AD_ValidTill is NULL))
                    and (   (date(ActiveDeployment.AD_ValidFrom) <= date(@currentDateTime))
                         or 
                            (ActiveDeployment.AD_ValidFrom is NULL))
          where TaskDefinition.TD_ID = @taskId";

        /// <summary>
        /// Any returned row means the task is linked to at least one appointment step.
        /// </summary>
        private const string CheckAssignedToActivityStepStatement =
            @"
         select 1
         from AppointmentStepAssignment
         where TD_ID = @taskInternalId";

        /// <summary>
        /// Static, so one task type codelist is built on first access and then shared by every Task
        /// instance.
        /// </summary>
        private static readonly Lazy<CodelistItemCollection> _typeCollection = 
            new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.TaskType));
        private readonly Lazy<TaskLogCollection> _taskLogs;

        private Customer _customerOwner;
        /// <summary>
        /// Item1 says whether the lookup has already run, so a null log found in Item2 is also
        /// cached. UserGroup and Customer setters reset it to (false, null) to force a new lookup.
        /// </summary>
        private Tuple<bool, EditableTaskLog> _editableTaskLog = new Tuple<bool, EditableTaskLog>(false, null);
        private string _subject;
        private Lazy<CodelistItem> _type;
        private DateTime _validFrom;
        private DateTime? _validTill;
        private DateTime? _deadline;
        private TaskPriority _priority;
        private string _note;
        private Lazy<User> _creator;
        private Lazy<CustomerGroup> _customerGroup;
        private Lazy<CodelistItem> _costCenter;
        private Lazy<AttachmentCollection> _attachments;
        private bool _deletedItem;
        private int? _command;
        private MonitoringDefinition _monitoringDefinitionActivity;
        private MonitoringDefinition _monitoringDefinition;
        private FormDefinition _formDefinitionActivity;
        private FormDefinition _formDefinition;
        private Lazy<SalesTeam> _salesTeam;
        private int? _creatorId;
        private UserGroupAssignmentType _toBeDoneBy;
        private UserGroup _userGroup;
        private bool? _isAssignTasksToOtherUsersAllowed;
        private bool _notSyncTaskDefinition;
        private Lazy<FormDefinitionCollection> _assignableFormDefinitions;
        private Lazy<MonitoringDefinitionCollection> _assignableMonitoringDefinitions;

        /// <summary>
        /// Loading constructor: throws RecordNotFoundException when no row matches taskInternalId.
        /// The lazy fields for type, creator, customer group, cost center and sales team are set by
        /// FillFieldsFromDataReader, not here.
        /// </summary>
        internal Task(User user, Customer customer, int taskInternalId, CodelistItem parentCostCenter = null)
        {
            User = user;
            _customerOwner = customer;
            // Holds the customer given at construction; the Customer setter changes _customerOwner
            // but not this value.
            InitialCustomerId = customer?.CustomerInternalId;

            TaskInternalId = taskInternalId;

            ParentCostCenter = parentCostCenter;

            TripPresenter = new TripPresenter();
            TaskRepository = new TaskRepository();

            using (var taskDataReader = DatabaseContext.Current.Database.ExecuteQueryTopOne(
                TaskStatement,
                true,
                new DbIntParameter(@"automaticTaskType", TaskCollection.IntTypeAutomaticTask),
                new DbIntParameter(@"taskId", taskInternalId),
                new DbIntParameter(@"customerId", customer?.CustomerInternalId),
                new DbDateParameter(@"currentDateTime", CurrentDateTime.Instance.Get()),
                new DbIntParameter(@"cmdMonitoring", (int)TaskCommand.MonitoringAnswer),
                new DbIntParameter(@"cmdForm", (int)TaskCommand.FormAnswer),
                new DbIntParameter(@"cmdBookingSheet", (int)TaskCommand.BookingSheet)))
            {
                // A null reader is treated as no matching task row.
                if (taskDataReader == null)
                {
                    throw new RecordNotFoundException();
                }

                FillFieldsFromDataReader(taskDataReader);
            }

            // Attachments are looked up by the task id, and the form definitions available to
            // tasks are loaded only when first read.
            _attachments = new Lazy<AttachmentCollection>(() => new AttachmentCollection(AttachmentReference.Task, taskInternalId));
            _taskLogs = new Lazy<TaskLogCollection>(() => new TaskLogCollection(this));
            _assignableFormDefinitions = new Lazy<FormDefinitionCollection>(() =>
                new FormDefinitionCollection(user, customer, null, FormAvailableAt.DrivenByTask));
        }

        /// <summary>
        /// Constructor for a new, unsaved task. A non-automatic task gets the current user as
        /// creator; an automatic task has no creator.
        /// </summary>
        internal Task(User user, Customer customer, bool isAutomatic)
        {
            User = user;
            _customerOwner = customer;
            InitialCustomerId = customer?.CustomerInternalId;

            if (!isAutomatic)
            {
                _creator = new Lazy<User>(() => User);
                _creatorId = user.UserInternalId;
            }
            // These lazies return null so the getters can read .Value without a database lookup on
            // a task that has no stored data.
            _type = new Lazy<CodelistItem>(() => null);
            _customerGroup = new Lazy<CustomerGroup>(() => null);
            _salesTeam = new Lazy<SalesTeam>(() => null);
            _costCenter = new Lazy<CodelistItem>( () => null);

            _validFrom = DateTime.Now.Date;
            IsAutomatic = isAutomatic;
            // A new task starts with the user group editable.
            _notSyncTaskDefinition = true;

            // Set through the property, so the IsReadOnly check runs. It passes only because
            // _creatorId or IsAutomatic is already set above: an automatic task with IsAutomatic
            // still false would have no creator and be read-only, so this line would throw.
            Priority = TaskPriority.Normal;
            TripPresenter = new TripPresenter();
            TaskRepository = new TaskRepository();

            // A new task has nothing stored yet, so the attachment collection is marked empty
            // instead of being queried.
            _attachments = new Lazy<AttachmentCollection>(() =>
            {
                var attachmentCollection = new AttachmentCollection(AttachmentReference.Task);
                attachmentCollection.SetEmptyCollcetion();
                return attachmentCollection;
            });
            _taskLogs = new Lazy<TaskLogCollection>(() => new TaskLogCollection(this));
            _assignableFormDefinitions = new Lazy<FormDefinitionCollection>(() =>
                new FormDefinitionCollection(user, customer, null, FormAvailableAt.DrivenByTask));
        }

        /// <summary>
        /// Builds a new non-automatic task owned by the current user.
        /// </summary>
        internal Task(User user, Customer customer) : this(user, customer, false)
        {
        }
        
        /// <summary>
        /// Null until the task has been stored; several methods use its presence to tell a saved
        /// task from a new one.
        /// </summary>
        public int? TaskInternalId { get; internal set; }

        public int? ActiveDeploymentInternalId { get; private set; }

        /// <summary>
        /// Example: creator 5 and current user 7 gives read-only; creator 7 and user 7 gives
        /// editable. With no creator id, only an automatic task is editable.
        /// </summary>
        public bool IsReadOnly => (_creatorId.HasValue && User.UserInternalId != _creatorId.Value) || (!_creatorId.HasValue && !IsAutomatic);

        [MandatoryField]
        [StringLength(128)]
        public string Subject
        {
            get { return _subject; }
            set
            {
                if (IsReadOnly)
                {
                    throw new InvalidOperationException();
                }
                _subject = value;
            }
        }

        public UserGroupAssignmentType ToBeDoneBy
        {
            get { return _toBeDoneBy; }
            set
            {
                if (IsReadOnly)
                {
                    throw new InvalidOperationException();
                }
                // Changing who must do the task is also blocked for automatic tasks, when
                // assigning to other users is not allowed, or when the definition is not editable.
                if (!CheckIfUserGroupIsEditable())
                {
                    throw new InvalidOperationException();
                }
                _toBeDoneBy = value;
            }
        }

        public UserGroup UserGroup
        {
            get { return _userGroup; }
            set
            {
                if (IsReadOnly)
                {
                    throw new InvalidOperationException();
                }
                if (!CheckIfUserGroupIsEditable())
                {
                    throw new InvalidOperationException();
                }
                _userGroup = value;
                // The editable log depends on group membership, so the cached lookup is dropped.
                _editableTaskLog = new Tuple<bool, EditableTaskLog>(false, null);
            }
        }

        public TaskLogCollection TaskLogs => _taskLogs.Value;

        /// <summary>
        /// Computes the log once and caches it, including a null result. A task without an id gets
        /// a new log; a saved task reuses one of its stored logs.
        /// </summary>
        public EditableTaskLog GetEditableTaskLog()
        {
            if (!_editableTaskLog.Item1)
            {
                EditableTaskLog editaleTaskLog;
                if (!TaskInternalId.HasValue)
                {
                    editaleTaskLog = GetNewEditableTaskLog();
                }
                else
                {  
                    editaleTaskLog = GetExistingEditableTaskLog();
                }
                _editableTaskLog = new Tuple<bool, EditableTaskLog>(true, editaleTaskLog);
            }
            return _editableTaskLog.Item2;
        }

        public CodelistItem Type
        {
            get
            {
                return _type.Value;
            }
            set
            {
                if(IsReadOnly)
                {
                    throw new InvalidOperationException();
                }
                // Replaces the lazy loader, so a type read from the database is no longer looked
                // up.
                _type = new Lazy<CodelistItem>(() => value);
            }
        }

        public static CodelistItemCollection AvailableTypes => _typeCollection.Value;

        public bool IsAutomatic { get; private set; }

        [MandatoryField]
        public DateTime ValidFrom
        {
            get { return _validFrom; }
            set
            {
                if (IsReadOnly)
                {
                    throw new InvalidOperationException();
                }
                _validFrom = value;
            }
        }

        public DateTime? ValidTill
        {
            get { return _validTill; }
            set
            {
                if (IsReadOnly)
                {
                    throw new InvalidOperationException();
                }
                _validTill = value;
            }
        }

        public DateTime? Deadline
        {
            get { return _deadline; }
            set
            {
                if (IsReadOnly)
                {
                    throw new InvalidOperationException();
                }
                _deadline = value;
            }
        }

        [MandatoryField]
        public TaskPriority Priority
        {
            get { return _priority; }
            set
            {
                if (IsReadOnly)
                {
                    throw new InvalidOperationException();
                }
                _priority = value;
            }
        }

        public User Creator
        {
            get { return _creator?.Value; }
        }

        public string Note
        {
            get { return _note; }
            set
            {
                if (IsReadOnly)
                {
                    throw new InvalidOperationException();
                }
                _note = value;
            }
        }

        public Customer Customer
        {
            get { return _customerOwner; }
            set
            {
                if (IsReadOnly)
                {
                    throw new InvalidOperationException();
                }
                // A task bound to a customer group cannot also be moved to a single customer.
                if (CustomerGroup != null)
                {
                    throw new InvalidOperationException("Customer group is defined !");
                }
                _customerOwner = value;
                // The editable log is computed for the previous customer, so the cache is reset.
                _editableTaskLog = new Tuple<bool, EditableTaskLog>(false, null);
            }
        }

        [MandatoryField]
        public SalesTeam SalesTeam
        {
            get
            {
                return _salesTeam.Value;
            }
            set
            {
                // The sales team can only be chosen before the task has been saved.
                if (IsReadOnly || TaskInternalId.HasValue)
                {
                    throw new InvalidOperationException();
                }
                _salesTeam = new Lazy<SalesTeam>(()=>value);
            }
        }

        public CustomerGroup CustomerGroup => _customerGroup.Value;

        public User User { get; private set; }

        public AttachmentCollection Attachments => _attachments.Value;

        public FormDefinitionCollection AssignableFormDefinitions => _assignableFormDefinitions.Value;

        /// <summary>
        /// Built on first access with the customer and user at that moment and the current date;
        /// later changes to Customer do not rebuild it.
        /// </summary>
        public MonitoringDefinitionCollection AssignableMonitoringDefinitions
        {
            get
            {
                if (_assignableMonitoringDefinitions == null)
                {
                    _assignableMonitoringDefinitions
                        = new Lazy<MonitoringDefinitionCollection>(() => new MonitoringDefinitionCollection(
                            _customerOwner,
                            User,
                            MonitoringAvailableAt.DrivenByTask,
                            null,
                            CurrentDateTime.Instance.Get()));
                }
                return _assignableMonitoringDefinitions.Value;
            }
        }

        public TaskCommand Command
        {
            get
            {
                // A null stored command maps to TaskCommand.Empty; SetCommandAndParam stores Empty
                // back as null.
                return !_command.HasValue ? TaskCommand.Empty : (TaskCommand)_command.Value;
            }
        }

        public bool IsMandatory
        {
            get; private set;
        }

        internal bool IsRecurrentAfterCompletion
        {
            get; private set;
        }

        internal string RecurrencyDefinition
        {
            get; private set;
        }

        internal CodelistItem CostCenter => _costCenter.Value;

        /// <summary>
        /// Fallback cost center passed to assigned monitoring, form and booking sheet definitions
        /// when the task has none of its own.
        /// </summary>
        internal CodelistItem ParentCostCenter { get; }

        internal string TReserved { get; private set; }

        internal int? LReserved { get; private set; }

        internal decimal? NReserved { get; private set; }

        internal string DefinitionId { get; private set; }

        internal decimal? Value { get; private set; }

        public string CommandParam { get; private set; }

        internal int Flags { get; private set; }

        internal int? CampaignId { get; private set; }

        internal TripPresenter TripPresenter { get; }

        internal TaskRepository TaskRepository { get; }

        internal int? InitialCustomerId { get; set; }

        internal int? UserId { get; set; }

        internal int? CustomerId { get; set; }

        /// <summary>
        /// CheckMandatoryField throws instead of returning false, so the repository is reached only
        /// when mandatory fields are filled and the task has not been deleted.
        /// </summary>
        public void Save()
        {
            if (CheckMandatoryField())
            {
                var actualRunningTrip = TripPresenter.GetActualRunningTrip(User);
                TaskRepository.Save(this, null, actualRunningTrip, _customerOwner);
            }
        }

        /// <summary>
        /// Unlike Save, skips the mandatory field and deleted checks before passing the task to the
        /// repository.
        /// </summary>
        public void SaveStatus()
        {
            var actualRunningTrip = TripPresenter.GetActualRunningTrip(User);
            TaskRepository.SaveStatus(this, null, actualRunningTrip, _customerOwner);
        }

        /// <summary>
        /// Same as Save, but passes the activity to the repository along with the task.
        /// </summary>
        public void Save(Activities.CustomerActivity activity)
        {
            if (CheckMandatoryField())
            {
                var actualRunningTrip = TripPresenter.GetActualRunningTrip(User);
                TaskRepository.Save(this, activity, actualRunningTrip, _customerOwner);
            }
        }

        public void SaveStatus(Activities.CustomerActivity activity)
        {
            var actualRunningTrip = TripPresenter.GetActualRunningTrip(User);
            TaskRepository.SaveStatus(this, activity, actualRunningTrip, _customerOwner);
        }

        /// <summary>
        /// Read-only tasks cannot be deleted. An unsaved task is left alone and not marked deleted;
        /// a saved one is removed through the repository and later Save calls then throw.
        /// </summary>
        public void Delete()
        {
            if (IsReadOnly)
            {
                throw new InvalidOperationException();
            }

            if (TaskInternalId.HasValue)
            {
                TaskRepository.Delete(this);
                _deletedItem = true;
            }
        }

        /// <summary>
        /// The cached definition is kept only while its activity id matches the given activity's;
        /// otherwise it is rebuilt from CommandParam. The task cost center is used, or the parent
        /// one when the task has none.
        /// </summary>
        public MonitoringDefinition GetMonitoringDefinition(Activities.CustomerActivity activity)
        {
            if (_command.HasValue && _command.Value == (int) TaskCommand.MonitoringAnswer && CommandParam != null && _monitoringDefinitionActivity?.Activity.ActivityInternalId != activity.GetActivityInternalId())
            {
                int monitoringDefinitionIdFromParam;
                // Needs a customer, a CommandParam that parses as an integer and an existing
                // definition with that id; otherwise the previous cached value is returned
                // unchanged.
                if (_customerOwner != null && int.TryParse(CommandParam, out monitoringDefinitionIdFromParam) && MonitoringDefinition.CheckIfExists(monitoringDefinitionIdFromParam))
                {
                    _monitoringDefinitionActivity = new MonitoringDefinition(monitoringDefinitionIdFromParam, activity, CostCenter ?? ParentCostCenter);
                }
            }
            return _monitoringDefinitionActivity;
        }

        /// <summary>
        /// Cached until ClearCachedAssignedObjects runs. When the id is missing or cannot be
        /// resolved the cache stays null, so the lookup is tried again on the next call.
        /// </summary>
        public MonitoringDefinition GetMonitoringDefinition()
        {
            if (_command.HasValue && _command.Value == (int)TaskCommand.MonitoringAnswer && CommandParam != null && _monitoringDefinition == null)
            {
                int monitoringDefinitionIdFromParam;
                if (_customerOwner != null && int.TryParse(CommandParam, out monitoringDefinitionIdFromParam) && MonitoringDefinition.CheckIfExists(monitoringDefinitionIdFromParam))
                {
                    _monitoringDefinition = new MonitoringDefinition(monitoringDefinitionIdFromParam, _customerOwner, User);
                }
            }
            return _monitoringDefinition;
        }

        /// <summary>
        /// Stores the definition id as the command parameter; null clears both the command and its
        /// parameter. Throws through SetCommandAndParam when the assigned object is not editable.
        /// </summary>
        public void SetMonitoringDefinition(MonitoringDefinition monitoringDefinition)
        {
            if (monitoringDefinition != null)
            {
                SetCommandAndParam(TaskCommand.MonitoringAnswer, monitoringDefinition.MonitoringDefinitionInternalId.ToString());
            }
            else
            {
                SetCommandAndParam(TaskCommand.Empty, null);
            }
        }

        /// <summary>
        /// Works like SetMonitoringDefinition but with the FormAnswer command.
        /// </summary>
        public void SetFormDefinition(FormDefinition formDefinition)
        {
            if (formDefinition != null)
            {
                SetCommandAndParam(TaskCommand.FormAnswer, formDefinition.FormDefinitionInternalId.ToString());
            }
            else
            {
                SetCommandAndParam(TaskCommand.Empty, null);
            }
        }

        /// <summary>
        /// Loads all form definitions available to tasks for this user and customer, then picks the
        /// one whose id is in CommandParam. The result is cached like the monitoring definition.
        /// </summary>
        public FormDefinition GetFormDefinition()
        {
            if (_command.HasValue && _command.Value == (int)TaskCommand.FormAnswer && CommandParam != null && _formDefinition == null)
            {
                int formDefinitionIdFromParam;
                if (int.TryParse(CommandParam, out formDefinitionIdFromParam) &&
                    FormDefinition.CheckIfExists(formDefinitionIdFromParam))
                {
                    var formDefinitionCollection = new FormDefinitionCollection(
                        User,
                        _customerOwner,
                        null,
                        FormAvailableAt.DrivenByTask);
                    formDefinitionCollection.LoadItems();
                    _formDefinition = formDefinitionCollection.GetFormDefinition(formDefinitionIdFromParam);
                }
            }
            return _formDefinition;
        }

        /// <summary>
        /// Uses the activity's user and customer, and gives the found definition the task or parent
        /// cost center. The cached value is reused only while it belongs to the same activity.
        /// </summary>
        public FormDefinition GetFormDefinition(Activities.CustomerActivity activity)
        {
            if (_command.HasValue && _command.Value == (int)TaskCommand.FormAnswer && CommandParam != null && _formDefinitionActivity?.ActivityOwner.ActivityInternalId != activity.GetActivityInternalId())
            {
                int formDefinitionIdFromParam;
                if (int.TryParse(CommandParam, out formDefinitionIdFromParam) &&
                    FormDefinition.CheckIfExists(formDefinitionIdFromParam))
                {
                    var formDefinitionCollection = new FormDefinitionCollection(
                        activity.User,
                        activity.Customer,
                        activity,
                        FormAvailableAt.DrivenByTask);
                    formDefinitionCollection.LoadItems();
                    _formDefinitionActivity = formDefinitionCollection.GetFormDefinition(formDefinitionIdFromParam);
                    if (_formDefinitionActivity != null)
                    {
                        _formDefinitionActivity.ParentCostCenter = CostCenter ?? ParentCostCenter;
                    }
                }
            }
            return _formDefinitionActivity;
        }

        /// <summary>
        /// Not cached: each call loads the collection again and returns a new lookup result, or
        /// null when the command is not BookingSheet or the id cannot be resolved.
        /// </summary>
        public BookingSheetDefinition GetBookingSheetDefinition()
        {
            BookingSheetDefinition bookingSheetDefinition = null;
            if (_command.HasValue && _command.Value == (int)TaskCommand.BookingSheet &&
                CommandParam != null)
            {
                int formDefinitionIdFromParam;
                if (int.TryParse(CommandParam, out formDefinitionIdFromParam) &&
                    BookingSheetDefinition.CheckIfExists(formDefinitionIdFromParam))
                {
                    var bookingSheetDefinitionCollection = new BookingSheetDefinitionCollection(_customerOwner, User, true);
                    bookingSheetDefinitionCollection.LoadItems();
                    bookingSheetDefinition =
                        bookingSheetDefinitionCollection.GetBookingSheetDefinition(formDefinitionIdFromParam);
                }
            }
            return bookingSheetDefinition;
        }

        /// <summary>
        /// Same as the parameterless version, but uses the activity's customer and copies the cost
        /// center fallback onto the definition found.
        /// </summary>
        public BookingSheetDefinition GetBookingSheetDefinition(Activities.CustomerActivity activity)
        {
            BookingSheetDefinition bookingSheetDefinition = null;
            if (_command.HasValue && _command.Value == (int)TaskCommand.BookingSheet &&
                CommandParam != null)
            {
                int formDefinitionIdFromParam;
                if (int.TryParse(CommandParam, out formDefinitionIdFromParam) &&
                    BookingSheetDefinition.CheckIfExists(formDefinitionIdFromParam))
                {
                    var bookingSheetDefinitionCollection = new BookingSheetDefinitionCollection(activity.Customer, User, true);
                    bookingSheetDefinitionCollection.LoadItems();
                    bookingSheetDefinition =
                        bookingSheetDefinitionCollection.GetBookingSheetDefinition(formDefinitionIdFromParam);
                    if (bookingSheetDefinition != null)
                    {
                        bookingSheetDefinition.ParentCostCenter = CostCenter ?? ParentCostCenter;
                    }
                }
            }
            return bookingSheetDefinition;
        }

        /// <summary>
        /// For the PartialPosAudit command, CommandParam holds a codelist item id of the POS
        /// material type list. Unlike the other getters, there is no existence check before the
        /// lookup.
        /// </summary>
        public CodelistItem GetPosMaterialType()
        {
            CodelistItem codelistItem = null;
            if (_command.HasValue && _command.Value == (int) TaskCommand.PartialPosAudit &&
                CommandParam != null)
            {
                int codelistItemIdFromParam;
                if (int.TryParse(CommandParam, out codelistItemIdFromParam))
                {
                    codelistItem = CodelistItemCollection.GetCodelistItem(CodelistItemId.PosMaterialType, codelistItemIdFromParam);
                }
            }
            return codelistItem;
        }

        /// <summary>
        /// Conditions are checked in order, so the user configuration is read only for a task that
        /// is neither automatic nor read-only.
        /// </summary>
        public bool CheckIfUserGroupIsEditable()
        {
            return !IsAutomatic && !IsReadOnly && IsAssignTasksToOtherUsersAllowed() && _notSyncTaskDefinition;
        }

        /// <summary>
        /// Example: setting FormAnswer with "12" when the task already holds FormAnswer and "12"
        /// keeps the cached definitions; any change to command or parameter clears them before the
        /// new values are stored.
        /// </summary>
        public void SetCommandAndParam(TaskCommand command, string commandParam)
        {
            if (!CheckIfAssignedObjectIsEditable())
            {
                throw new InvalidOperationException();
            }
            int? newCommandValue = command == TaskCommand.Empty ? null : (int?) command;
            if (_command != newCommandValue || CommandParam != commandParam)
            {
                ClearCachedAssignedObjects();
            }
            _command = newCommandValue;
            CommandParam = commandParam;
        }

        /// <summary>
        /// A saved task reads all its logs each time. It stays editable only if every log is still
        /// NotStarted (true when there are no logs) and, when a user group is set, the definition
        /// is marked editable.
        /// </summary>
        public bool CheckIfAssignedObjectIsEditable()
        {
            bool isEditable = !IsAutomatic && !IsReadOnly;
            if (isEditable)
            {
                if (TaskInternalId.HasValue)
                {
                    var taskLogCollection = new TaskLogCollection(this);
                    taskLogCollection.LoadItems();
                    isEditable = taskLogCollection.All(x => x.Status.Equals(TaskStatus.NotStarted)) && (_userGroup == null || (_userGroup != null && _notSyncTaskDefinition));
                }
            }
            return isEditable;
        }

        /// <summary>
        /// An unsaved task has no id and is reported as not linked, without a query.
        /// </summary>
        public bool CheckIfAssignedToActivityStep()
        {
            var assignedToActivityStep = false;
            if (TaskInternalId.HasValue)
            {
                using (var result = DatabaseContext.Current.Database.ExecuteQueryTopOne(
                    CheckAssignedToActivityStepStatement,
                    true,
                    new DbIntParameter(@"taskInternalId", TaskInternalId.Value)))
                {
                    assignedToActivityStep = result != null;
                }
            }
            return assignedToActivityStep;
        }

        /// <summary>
        /// Checks mandatory fields before the deleted flag, so a deleted task with missing fields
        /// reports the mandatory field error.
        /// </summary>
        private bool CheckMandatoryField()
        {
            var checkFields = new CheckFields();
            if (!checkFields.AreMandatoryFieldsFilled(this))
            {
                throw new InvalidOperationException("Mandatory field not filled !");
            }
            if (_deletedItem)
            {
                throw new InvalidOperationException("Task is deleted !");
            }
            return true;
        }

        /// <summary>
        /// Columns read with .Value (ValidFrom, Mandatory, IsAutomatic,
        /// ExistsEditableTaskDefinitions, IsRecurrentAfterCompletion) must not be null, or
        /// Nullable.Value throws. Priority and Flags fall back to 0.
        /// </summary>
        private void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow)
        {
            _subject = dataReaderRow.GetStringValue("Subject");
            _validFrom = dataReaderRow.GetDateTimeValue("ValidFrom").Value;
            _validTill = dataReaderRow.GetDateTimeValue("ValidTill");
            _deadline = dataReaderRow.GetDateTimeValue("Deadline");
            IsMandatory = dataReaderRow.GetBoolValue("Mandatory").Value;
            IsAutomatic = dataReaderRow.GetBoolValue("IsAutomatic").Value;
            // The EXISTS result from the query; a task with no row in EditableTaskDefinitions gets
            // false, which blocks user group changes.
            _notSyncTaskDefinition = dataReaderRow.GetBoolValue("ExistsEditableTaskDefinitions").Value;
            _priority = (TaskPriority)dataReaderRow.GetIntValue("Priority").GetValueOrDefault();
            _creatorId = dataReaderRow.GetIntValue("CreatorInternalId");
            // Resolved on first use; null when there is no creator id or that user no longer
            // exists.
            _creator = new Lazy<User>(() =>
            {
                if (_creatorId.HasValue && User.CheckIfExists(_creatorId.Value))
                    return new User(_creatorId.Value);
                return null;
            });

            // Ids are copied into locals so each lazy loader uses the value read from this row.
            var customerGroupId = dataReaderRow.GetIntValue("CustomerGroupId");
            _customerGroup = new Lazy<CustomerGroup>(() =>
            {
                if (customerGroupId.HasValue)
                    return new CustomerGroup(customerGroupId.Value);

                return null;
            });
            var typeId = dataReaderRow.GetIntValue("TypeInternalId");
            _type = new Lazy<CodelistItem>(() =>
            {
                if (typeId.HasValue)
                {
                    return CodelistItemCollection.GetCodelistItem(CodelistItemId.TaskType, typeId.Value);
                }
                return null;
            });

            var costCenterId = dataReaderRow.GetIntValue("CostCenter");
            _costCenter = new Lazy<CodelistItem>(() =>
            {
                if (costCenterId.HasValue)
                {
                    return CodelistItemCollection.GetCodelistItem(CodelistItemId.CostCenter, costCenterId.Value);
                }
                return null;
            });
            _note = dataReaderRow.GetStringValue("Note");
            _command = dataReaderRow.GetIntValue("Command");
            CommandParam = dataReaderRow.GetStringValue("CommandParam");

            var salesTeamId = dataReaderRow.GetIntValue("SalesTeamId");
            _salesTeam = new Lazy<SalesTeam>(() => salesTeamId != null ? new SalesTeam(salesTeamId.Value) : null);

            TReserved = dataReaderRow.GetStringValue("TReserved");
            LReserved = dataReaderRow.GetIntValue("LReserved");
            NReserved = dataReaderRow.GetDecimalValue("NReserved");
            DefinitionId = dataReaderRow.GetStringValue("Id");
            IsRecurrentAfterCompletion = dataReaderRow.GetBoolValue("IsRecurrentAfterCompletion").Value;
            RecurrencyDefinition = dataReaderRow.GetStringValue("RecurrencyDefinition");
            Value = dataReaderRow.GetDecimalValue("Value");
            Flags = dataReaderRow.GetIntValue("Flags").GetValueOrDefault();
            CampaignId = dataReaderRow.GetIntValue("CampaignId");

            var userGroupId = dataReaderRow.GetIntValue("UserGroupId");
            // Built right away, unlike the other related objects, so the UserGroup getter needs no
            // loader.
            _userGroup = userGroupId.HasValue ? new UserGroup(userGroupId.Value) : null;
            var toBeDoneByToDbValueConverter = new ToBeDoneByToDbValueConverter();
            // The stored text is mapped to the assignment type by the converter.
            _toBeDoneBy = toBeDoneByToDbValueConverter.Convert(dataReaderRow.GetStringValue("ToBeDoneBy"));

            ActiveDeploymentInternalId = dataReaderRow.GetIntValue("ActiveDeploymentInternalId");
            UserId = dataReaderRow.GetIntValue("UserId");
            CustomerId = dataReaderRow.GetIntValue("CustomerId");
        }

        /// <summary>
        /// Reads the user configuration once and caches the answer for this task instance.
        /// </summary>
        private bool IsAssignTasksToOtherUsersAllowed()
        {
            bool isAssignTasksToOtherUsersAllowed;
            if (_isAssignTasksToOtherUsersAllowed.HasValue)
            {
                isAssignTasksToOtherUsersAllowed = _isAssignTasksToOtherUsersAllowed.Value;
            }
            else
            {
                isAssignTasksToOtherUsersAllowed = User.Configuration.IsAssignTasksToOtherUsersAllowed;
                _isAssignTasksToOtherUsersAllowed = isAssignTasksToOtherUsersAllowed;
            }
            return isAssignTasksToOtherUsersAllowed;
        }

        /// <summary>
        /// With no user group the log is for the current user; with a group, it is created only if
        /// the user's id is in the group's user list, otherwise null.
        /// </summary>
        private EditableTaskLog GetNewEditableTaskLog()
        {
            EditableTaskLog editableTaskLog = null;
            var taskIsForUser = true;
            if (UserGroup != null)
            {
                taskIsForUser = UserGroup.Users.LoadItems().Any(x => x == User.UserInternalId);
            }
            if (taskIsForUser)
            {
                editableTaskLog = new EditableTaskLog(this, User);
            }
            return editableTaskLog;
        }

        /// <summary>
        /// For a group task that anyone may do, the most recently changed log is wrapped for the
        /// current user. Otherwise, or if no such log exists, the newest log that is not read-only
        /// is chosen from the editable ones.
        /// </summary>
        private EditableTaskLog GetExistingEditableTaskLog()
        {
            EditableTaskLog editableTaskLog = null;
            var taskLogCollection = new TaskLogCollection(this);
            if (UserGroup != null)
            {
                if (ToBeDoneBy.Equals(UserGroupAssignmentType.Anyone))
                {
                    var filterLastChangedTaskLog = new TaskLogCollectionFilterBuilder();
                    filterLastChangedTaskLog.FilterLastChangedTaskLog();
                    taskLogCollection.LoadItems(filterLastChangedTaskLog);
                    var lastChange = taskLogCollection.FirstOrDefault();
                    if (lastChange != null)
                    {
                        editableTaskLog = new EditableTaskLog(this, User, lastChange);
                    }
                }
            }
            if (editableTaskLog == null)
            {
                var filterOnlyEditable = new TaskLogCollectionFilterBuilder();
                filterOnlyEditable.FilterOnlyEditable();
                // The same collection is loaded again with the editable filter.
                taskLogCollection.LoadItems(filterOnlyEditable);
                editableTaskLog =
                    taskLogCollection.OrderByDescending(x => x.StatusLastChange)
                        .FirstOrDefault(x => !x.IsReadOnly) as EditableTaskLog;
            }
            return editableTaskLog;
        }

        /// <summary>
        /// Booking sheet definitions are not cached, so only monitoring and form caches are cleared
        /// here.
        /// </summary>
        private void ClearCachedAssignedObjects()
        {
            _monitoringDefinitionActivity = null;
            _monitoringDefinition = null;
            _formDefinitionActivity = null;
            _formDefinition = null;
        }
    }
}
