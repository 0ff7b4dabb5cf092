/*
 * Loads one user row from User_tab by internal id and exposes the data that belongs to that user
 * through lazily built properties. The constructor runs UserStatement once and throws
 * RecordNotFoundException when no row comes back. It copies the columns into properties through
 * FillFieldsFromDataReader, then sets up a Lazy factory for each related collection or object,
 * most of which receive this user. Nothing behind a Lazy-backed property is queried until it is
 * first read, and later reads return that same instance. A few methods write back: device
 * information, the profile photo name and a privacy policy confirmation.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.BookingSheets.Order;
using Ixritec.BusinessLayer.Budgets;
using Ixritec.BusinessLayer.Cars;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Configurations;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Devices;
using Ixritec.BusinessLayer.DistributionLists;
using Ixritec.BusinessLayer.Documents.Compensations;
using Ixritec.BusinessLayer.Documents.Orders;
using Ixritec.BusinessLayer.Forms;
using Ixritec.BusinessLayer.Forms.Repository;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Infrastructure.Printing;
using Ixritec.BusinessLayer.Messages;
using Ixritec.BusinessLayer.Monitorings;
using Ixritec.BusinessLayer.OperationLogs;
using Ixritec.BusinessLayer.PrintTemplates;
using Ixritec.BusinessLayer.PrivacyPolicy;
using Ixritec.BusinessLayer.PrivacyPolicy.Repository;
using Ixritec.BusinessLayer.Products;
using Ixritec.BusinessLayer.ReceivablePayments;
using Ixritec.BusinessLayer.Recommendations;
using Ixritec.BusinessLayer.RouteTemplates;
using Ixritec.BusinessLayer.SalesFolder;
using Ixritec.BusinessLayer.SalesTeams;
using Ixritec.BusinessLayer.StoreRatings;
using Ixritec.BusinessLayer.StoreRatings.Repository;
using Ixritec.BusinessLayer.Tasks;
using Ixritec.BusinessLayer.Targets;
using Ixritec.BusinessLayer.Territories;
using Ixritec.BusinessLayer.Warehouses;
using Ixritec.BusinessLayer.WorkingDay;
using Ixritec.BusinessLayer.Payments;
using Ixritec.BusinessLayer.Expenses;
using Ixritec.BusinessLayer.Absences;

namespace Ixritec.BusinessLayer.Users
{
    /// <summary>
    /// Built only from a user id passed to the single constructor, so each instance matches a
    /// User_tab row that existed when it was loaded; the scalar properties are not refreshed
    /// afterwards.
    /// </summary>
    public class User
    {
        private const string DirLicenseConifgurationName = "DirLicense";
        /// <summary>
        /// Substring searched for inside the licence value to set IsDirExceedraRir; no Config entry
        /// is queried by this name.
        /// </summary>
        private const string DirExceedraRirConfiguration = "DIRExceedraRirConfiguration";

        /// <summary>
        /// SelectedRoute is filled only when USR_BranchRelated is true and the stored route id
        /// matches a Route row; otherwise it is null. DirLicense takes the first non-null of the
        /// three Config data columns for the named entry. IsSynchronizedUser is true when the user
        /// has at least one Devices row whose DEV_FLAGS has the bit with value 2 set. The left join
        /// keeps users that have no SecurityRole row, leaving RoleManagement null.
        /// </summary>
        private const string UserStatement =
        @"
      select User_tab.USR_ID as UserInternalId,
             User_tab.USR_LastName as LastName,
             User_tab.USR_FirstName as FirstName,
             User_tab.USR_LNAME as LoginName,
             User_tab.USR_Email as Email,
             User_tab.USR_Phone as Phone,
             User_tab.USR_Mobile as Mobile,
             User_tab.USR_Fax as Fax,
             SecurityRole.SR_ID as RoleManagement,
             User_tab.USR_ProfilePicture_StorageFileName as ProfilePicture,
             User_tab.USR_RealID as Id,
             User_tab.usr_occupation as Occupation,
             User_tab.USR_BranchRelated as BranchRelated,
             (case when User_tab.USR_BranchRelated
               then (select Route.ROU_ID
                       from Route
                      where Route.ROU_ID = User_tab.USR_SelectedRoute)
               else null
             end) as SelectedRoute,
             (select Coalesce(Config.CFG_DATASD, Config.CFG_DATACD, Config.CFG_DATAVD)
                from Config
               where Config.CFG_Name = @dirLicenseName limit 1) as DirLicense,
             exists (select 1 
                       from Devices 
                      where (Devices.DEV_FLAGS & 2) = 2
                        and Devices.USR_ID = User_tab.USR_ID limit 1) as IsSynchronizedUser
      from User_tab       
           left outer join SecurityRole
             on SecurityRole.SR_ID = User_tab.SR_ID
      where User_tab.USR_ID = @usr_id";

        /// <summary>
        /// Existence probe for CheckIfExists; it yields a row only when a User_tab entry with that
        /// id is present, and no columns are read.
        /// </summary>
        private const string CheckUserStatement =
        @"
         select 1
         from User_tab
         where USR_ID = @usr_id";

        /// <summary>
        /// Each related object is wrapped in Lazy, so its query runs only on first access. Lazy
        /// keeps whatever the factory returns, including null, so for example a user with no
        /// matching warehouse keeps getting null without a second query.
        /// </summary>
        private readonly Lazy<DistributionListCollection> _distributionLists;
        private readonly Lazy<CashDeskCollection> _cashDesks;
        private readonly Lazy<Device> _device;
        private readonly Lazy<HistoricalReceivablePaymentCollection> _historicalReceivablePaymentCollection;
        private readonly Lazy<HistoricalPaymentCollection> _historicalPaymentCollection;
        private readonly Lazy<BookingSheetOrderCollection> _historicalBookingSheetsCollection;
        private readonly Lazy<SalesTeam> _defaultSalesTeam;
        /// <summary>
        /// Tasks, AllTasks and CustomerTasks differ only in the three flags handed to
        /// TaskCollection in the constructor: (false, true, true), (false, true, false) and (true,
        /// false, false).
        /// </summary>
        private readonly Lazy<TaskCollection> _taskCollection;
        private readonly Lazy<TaskCollection> _allTaskCollection;
        private readonly Lazy<TaskCollection> _customerTaskCollection;
        private readonly Lazy<MessageCollection> _sentMessagesCollection;
        private readonly Lazy<MessageCollection> _receivedMessagesCollection;
        private readonly Lazy<ExpenseCollection> _expenseCollection;
        private readonly Lazy<FormDefinitionCollection> _formDefinitionCollection;
        private readonly Lazy<Warehouse> _warehouse;
        private readonly Lazy<TargetCollection> _targetCollection;
        private readonly Lazy<FinalOrderCollection> _finalOrders;
        private readonly Lazy<FinalCompensationCollection> _finalCompensations;
        private readonly Lazy<HistoricalMonitoringAnswerCollection> _historicalMonitoringAnswers;
        private readonly Lazy<FormAnswerCollection> _formAnswerCollection;
        private readonly Lazy<RouteTemplateCollection> _routeTemplateCollection;
        private readonly Lazy<CarCollection> _carCollection;
        private readonly Lazy<DriversLogCollection> _driversLogCollection;
        private readonly Lazy<ActivitySummaryConfiguration> _activitySummaryConfiguration;
        private readonly Lazy<ActivityPlanningConfiguration> _activityPlanningConfiguration;
        private readonly Lazy<ProductSearchFieldConfiguration> _productSearchFieldConfiguration;
        private readonly Lazy<OrderSearchFieldConfiguration> _orderSearchFieldConfiguration;
        
        private readonly Lazy<TerritoryCollection> _assignedTopTerritories;
        private readonly Lazy<PrivacyPolicyConfirmationCollection> _privacyPolicyConfirmationCollection;
        private readonly Lazy<OperationLogCollection> _operationLogCollection;
        private readonly Lazy<SalesFolderDocumentCollection> _salesFolderDocumentCollection;
        private readonly Lazy<SalesFolderLabelNodeCollection> _salesFolderLabelNodeCollection;
        private readonly Lazy<AbsenceCollection> _absenceCollection;

        private readonly Lazy<RecommendationLogCollection> _recommendationLogs;
        private readonly Lazy<UserTaskLogCollection> _userTaskLogCollection;
        private readonly Lazy<StoreRatingScore> _storeRatingScore;

        /// <summary>
        /// This field and _roleManagement are assigned in FillFieldsFromDataReader rather than in
        /// the constructor body, and C# lets a readonly field be assigned only in a constructor or
        /// initializer.
        /// </summary>
        private Lazy<CodelistItem> _occupation;
        private Lazy<SecurityRole> _roleManagement;
        private Lazy<Configuration> _configuration;
        private Lazy<BudgetCollection> _budgetCollection;
        private Lazy<SystemFormRepository> _systemFormRepository;
        private Lazy<TripCollection> _tripCollection;
        private Lazy<UserRepository> _userRepository;
        /// <summary>
        /// Built on the first ExistAnyUploadData call and reused afterwards. The exclusion list is
        /// fixed, so the text does not change once built.
        /// </summary>
        private string _existAnyUploadDataStatement;

        /// <summary>
        /// SyncTable table names that ExistAnyUploadData ignores, so changes recorded for these
        /// tables do not count as pending upload data.
        /// </summary>
        private readonly IEnumerable<string> _existAnyUploadDataExceptTableList =
            new List<string>
            {
                "OperationLog", "TABID", "DexLog", "Devices", "Config",
                "Appointment", "AppointmentItem", "PrivacyPolicyConfirmation",
                "Blob", "StockAudit", "StockAuditProduct"
            };

        /// <summary>
        /// Cache for GetAllContacts, valid only for the flag value stored in
        /// _onlyDefaultStForContact.
        /// </summary>
        private CustomerContactCollection _contacts;
        private bool _onlyDefaultStForContact;

        public User(int userInternalId)
        {
            // The reader row is disposed by the using block once its fields have been copied, so
            // nothing below reads from it.
            using (var row = DatabaseContext.Current.Database.ExecuteQueryTopOne(UserStatement, true,
                                                                                  new DbIntParameter("usr_id",
                                                                                                     userInternalId),
                                                                                  new DbStringParameter("dirLicenseName",
                                                                                                        DirLicenseConifgurationName, true)))
            {
                if (row == null)
                    throw new RecordNotFoundException();

                // Must run before SecurityRole or Occupation can be read, because it creates their
                // Lazy wrappers from this row's values.
                FillFieldsFromDataReader(row);
            }

            // The factories below capture this and run only when the matching property is first
            // read, which is after the constructor has finished.
            _cashDesks = new Lazy<CashDeskCollection>(() => new CashDeskCollection(this));
            _device = new Lazy<Device>(() => new Device(this));
            _historicalReceivablePaymentCollection = new Lazy<HistoricalReceivablePaymentCollection>(() => new HistoricalReceivablePaymentCollection(this));
            _historicalBookingSheetsCollection = new Lazy<BookingSheetOrderCollection>(() => new BookingSheetOrderCollection(this));
            _historicalPaymentCollection = new Lazy<HistoricalPaymentCollection>(() => new HistoricalPaymentCollection(this));
            // The repository is created once here and captured by the factory, so the default
            // sales team is looked up only when DefaultSalesTeam is first read.
            var salesTeamRepository = new SalesTeamRepository();
            _defaultSalesTeam = new Lazy<SalesTeam>(() => salesTeamRepository.GetDefaultSalesTeam(this));
            _taskCollection = new Lazy<TaskCollection>(() => new TaskCollection(this, false, true, true));
            _allTaskCollection = new Lazy<TaskCollection>(() => new TaskCollection(this, false, true, false));
            _customerTaskCollection = new Lazy<TaskCollection>(() => new TaskCollection(this, true, false, false));
            _sentMessagesCollection = new Lazy<MessageCollection>(() => new MessageCollection(this, MessageType.SentMessage));
            _receivedMessagesCollection = new Lazy<MessageCollection>(() => new MessageCollection(this, MessageType.ReceivedMessage));
            _absenceCollection = new Lazy<AbsenceCollection>(() => new AbsenceCollection(this));
            _expenseCollection = new Lazy<ExpenseCollection>(() => new ExpenseCollection(this));
            _formDefinitionCollection = new Lazy<FormDefinitionCollection>(() => new FormDefinitionCollection(this));
            _targetCollection = new Lazy<TargetCollection>(() => new TargetCollection(this));
            _distributionLists = new Lazy<DistributionListCollection>(() => new DistributionListCollection(this));
            // Applies both the user filter and the van-sales-for-goods-for-sales type filter, then
            // takes the first warehouse in the order LoadItems returns them.
            _warehouse = new Lazy<Warehouse>(() =>
            {
                var warehouseCollection = new WarehouseCollection();
                var warehouseCollectionFilterBuilder = new WarehouseCollectionFilterBuilder();
                warehouseCollectionFilterBuilder.FilterWarehousesForUser(this);
                warehouseCollectionFilterBuilder.FilterWarehousesWithType(WarehouseType.VanSalesWarehouseForGoodsForSales);
                warehouseCollection.LoadItems(warehouseCollectionFilterBuilder);
                // The count is checked before indexing, so an empty result yields null and that
                // null is then cached by the Lazy.
                return warehouseCollection.Count > 0 ? warehouseCollection.GetWarehouseAtIndex(0) : null;
            });
            _finalOrders = new Lazy<FinalOrderCollection>(() => new FinalOrderCollection(this));
            _finalCompensations = new Lazy<FinalCompensationCollection>(() => new FinalCompensationCollection(this));
            _historicalMonitoringAnswers = new Lazy<HistoricalMonitoringAnswerCollection>(() => new HistoricalMonitoringAnswerCollection(this));
            _formAnswerCollection = new Lazy<FormAnswerCollection>(() => new FormAnswerCollection(this));
            _routeTemplateCollection = new Lazy<RouteTemplateCollection>(() => new RouteTemplateCollection(this));
            _systemFormRepository = new Lazy<SystemFormRepository>(() => new SystemFormRepository());
            _configuration = new Lazy<Configuration>(() => new Configuration(this));
            _tripCollection = new Lazy<TripCollection>(() => new TripCollection(this));
            _carCollection = new Lazy<CarCollection>(() => new CarCollection(this));
            _driversLogCollection = new Lazy<DriversLogCollection>(() => new DriversLogCollection(this));
            _budgetCollection = new Lazy<BudgetCollection>(() => new BudgetCollection(this));
            _privacyPolicyConfirmationCollection = new Lazy<PrivacyPolicyConfirmationCollection>(() => new PrivacyPolicyConfirmationCollection(this));
            _activitySummaryConfiguration = new Lazy<ActivitySummaryConfiguration>(() => new ActivitySummaryConfiguration(this));
            _activityPlanningConfiguration = new Lazy<ActivityPlanningConfiguration>(() => new ActivityPlanningConfiguration(this));
            _productSearchFieldConfiguration = new Lazy<ProductSearchFieldConfiguration>(() => new ProductSearchFieldConfiguration(this));
            _orderSearchFieldConfiguration = new Lazy<OrderSearchFieldConfiguration>(() => new OrderSearchFieldConfiguration(this));
            _assignedTopTerritories = new Lazy<TerritoryCollection>(() => new TerritoryCollection(this));
            // As with the sales team repository, one instance is captured, and the score is
            // fetched only on first read of StoreRatingScore. The call takes no user argument.
            var storeRatingGlobalConfigurationRepository = new StoreRatingGlobalConfigurationRepository();
            _storeRatingScore = new Lazy<StoreRatingScore>(() => storeRatingGlobalConfigurationRepository.GetStoreRatingScore());
            _userRepository = new Lazy<UserRepository>(() => new UserRepository());

            _operationLogCollection = new Lazy<OperationLogCollection>(() => new OperationLogCollection(this));
            _salesFolderLabelNodeCollection = new Lazy<SalesFolderLabelNodeCollection>(() => new SalesFolderLabelNodeCollection(this));
            _salesFolderDocumentCollection = new Lazy<SalesFolderDocumentCollection>(() => new SalesFolderDocumentCollection(this));
            _recommendationLogs = new Lazy<RecommendationLogCollection>(() => new RecommendationLogCollection(this));
            _userTaskLogCollection = new Lazy<UserTaskLogCollection>(() => new UserTaskLogCollection(this));
        }

        public int UserInternalId { get; internal set; }
        public string LastName { get; internal set; }
        public string FirstName { get; internal set; }
        public string LoginName { get; internal set; }
        public string Id { get; internal set; }
        public string Email { get; internal set; }
        public string Phone { get; internal set; }
        public string Mobile { get; internal set; }
        public string Fax { get; internal set; }
        public string ProfilePictureFileName { get; internal set; }
		/// <summary>
		/// Null when the row had no occupation id; otherwise the UserOccupation codelist item for
		/// that id, resolved on first read.
		/// </summary>
		public CodelistItem Occupation
		{
			get
			{
				return _occupation.Value;
			}
		}
		public SalesTeam DefaultSalesTeam
        {
            get
            {
                return _defaultSalesTeam.Value;
            }
        }
        public CashDeskCollection CashDesks
        {
            get
            {
                return _cashDesks.Value;
            }
        }
		public HistoricalReceivablePaymentCollection ReceivablePayments
        {
            get
            {
                return _historicalReceivablePaymentCollection.Value;
            }
        }
		public BookingSheetOrderCollection BookingSheetOrders
        {
            get
            {
				return _historicalBookingSheetsCollection.Value;
            }
        }
        public HistoricalPaymentCollection Payments
        {
            get
            {
                return _historicalPaymentCollection.Value;
            }
        }
        /// <summary>
        /// Reading this forces Device to load if it has not yet been loaded, and gives null when
        /// that device object is null.
        /// </summary>
        public string SynchronizationId
        {
            get
            {
                return Device == null ? null : Device.Id;
            }
        }
        public MessageCollection SentMessages
        {
            get
            {
                return _sentMessagesCollection.Value;
            }
        }
        public MessageCollection ReceivedMessages
        {
            get
            {
                return _receivedMessagesCollection.Value;
            }
        }
        public AbsenceCollection Absences
        {
            get
            {
                return _absenceCollection.Value;
            }
        }
        public TaskCollection Tasks
        {
            get
            {
                return _taskCollection.Value;
            }
        }
        public TaskCollection AllTasks
        {
            get
            {
                return _allTaskCollection.Value;
            }
        }
        public TaskCollection CustomerTasks
        {
            get
            {
                return _customerTaskCollection.Value;
            }
        }
        public UserTaskLogCollection TaskLogCollection
        {
            get
            {
                return _userTaskLogCollection.Value;
            }
        }
        public ExpenseCollection Expenses
        {
            get
            {
                return _expenseCollection.Value;
            }
        }
        public FormDefinitionCollection FormDefinitions
        {
            get
            {
                return _formDefinitionCollection.Value;
            }
        }
        public BudgetCollection Budgets
        {
            get
            {
                return _budgetCollection.Value;
            }
        }
        /// <summary>
        /// Null when the user has no role id in User_tab; the role object is created only on first
        /// read.
        /// </summary>
        public SecurityRole SecurityRole
        {
            get
            {
                return _roleManagement.Value;
            }
        }
        public Configuration Configuration
        {
            get
            {
                return _configuration.Value;
            }
        }
        public Warehouse Warehouse
        {
            get
            {
                return _warehouse.Value;
            }
        }
        public TargetCollection Targets
        {
            get
            {
                return _targetCollection.Value;
            }
        }
        public DistributionListCollection DistributionLists
        {
            get
            {
                return _distributionLists.Value;
            }
        }
        public RouteTemplateCollection RouteTemplates
        {
            get
            {
                return _routeTemplateCollection.Value;
            }
        }
		public FinalOrderCollection FinalOrders
        {
			get {
				return _finalOrders.Value;
			}
        }
        public FinalCompensationCollection FinalCompensations
        {
			get {
				return _finalCompensations.Value;
			}
        }
        public HistoricalMonitoringAnswerCollection MonitoringAnswers
        {
            get
            {
                return _historicalMonitoringAnswers.Value;
            }
        }
        public FormAnswerCollection FormAnswers
        {
            get
            {
                return _formAnswerCollection.Value;
            }
        }
        public Device Device
        {
            get
            {
                return _device.Value;
            }
        }
        public TripCollection Trips
        {
        	get
        	{
        		return _tripCollection.Value;
        	}
        }
        public CarCollection Cars
        {
            get
            {
                return _carCollection.Value;
            }
        }
        public DriversLogCollection DriversLogs
        {
            get
            {
                return _driversLogCollection.Value;
            }
        }
        public PrivacyPolicyConfirmationCollection PrivacyPolicyConfirmations
        {
            get
            {
                return _privacyPolicyConfirmationCollection.Value;
            }
        }
        public ActivitySummaryConfiguration ActivitySummaryConfiguration
        {
            get
            {
                return _activitySummaryConfiguration.Value;
            }
        }
        public ActivityPlanningConfiguration ActivityPlanningConfiguration
        {
            get
            {
                return _activityPlanningConfiguration.Value;
            }
        }
		public ProductSearchFieldConfiguration ProductSearchFieldConfiguration
		{
			get
			{
				return _productSearchFieldConfiguration.Value;
			}
		}

        public OrderSearchFieldConfiguration OrderSearchFieldConfiguration
        {
            get
            {
                return _orderSearchFieldConfiguration.Value;
            }
        }


        /// <summary>
        /// Reads Device, which loads it if needed, and inserts the confirmation through a new
        /// repository with null as the second argument.
        /// </summary>
        public void ConfirmPrivacyPolicy()
        {
            var privacyPolicyRepository = new PrivacyPolicyRepository();
            privacyPolicyRepository.Insert(this, null, Device);
        }

        public TerritoryCollection AssignedTopTerritories
        {
            get
            {
                return _assignedTopTerritories.Value;
            }
        }

        /// <summary>
        /// Unlike the Lazy-backed properties, this builds a new collection on every read, so two
        /// reads return different instances.
        /// </summary>
        public CustomerModificationRequestCollection CustomerModificationRequests
        {
            get
            {
                return new CustomerModificationRequestCollection(this);
            }
        }

        public OperationLogCollection OperationLogs
        {
            get
            {
                return _operationLogCollection.Value;
            }
        }

        public SalesFolderDocumentCollection SalesFolderDocuments
        {
            get
            {
                return _salesFolderDocumentCollection.Value;
            }
        }

        public SalesFolderLabelNodeCollection SalesFolderLabelNodes
        {
            get
            {
                return _salesFolderLabelNodeCollection.Value;
            }
        }

        /// <summary>
        /// True when the DirLicense Config entry has a non-null value in any of its three data
        /// columns. The subquery has no user condition, so the value is the same for every loaded
        /// user.
        /// </summary>
        public bool ExistsDirLicense { get; private set; }

        /// <summary>
        /// True only when ExistsDirLicense is true and the licence text contains
        /// DirExceedraRirConfiguration.
        /// </summary>
        public bool IsDirExceedraRir { get; private set; }
        
        /// <summary>
        /// Comes from USR_BranchRelated, with a null column read as false.
        /// </summary>
        public bool RouteRelated { get; private set; }

        /// <summary>
        /// Null unless RouteRelated is true and the stored route id still matches a Route row.
        /// </summary>
        public int? RouteInternalId { get; private set; }

        public bool IsSynchronizedUser { get; private set; }

        /// <summary>
        /// Loads the role's permission collection on each call and looks up CustomerCreate. Throws
        /// InvalidOperationException when the user has no role, the permission is absent, or its
        /// level is Deny. For AllowWithApproval the draft receives true as its third argument; for
        /// any other level that is not denied it receives false.
        /// </summary>
        public CustomerModificationRequestDraft CreateCustomerModificationRequest()
        {
            SecurityPermissionCollection securityPermissionCollection = null;
            SecurityPermission securityPermission = null;
            if (SecurityRole != null)
            {
                securityPermissionCollection = new SecurityPermissionCollection(SecurityRole);
                securityPermissionCollection.LoadItems();
                securityPermission = securityPermissionCollection.GetSecurityPermission(SecurityPermissionId.CustomerCreate);
            }
            if (securityPermissionCollection == null || securityPermission == null || securityPermission.AccessLevel.Equals(SecurityPermissionAccessLevel.Deny))
                throw new InvalidOperationException();
            return new CustomerModificationRequestDraft(this, null, securityPermission.AccessLevel == SecurityPermissionAccessLevel.AllowWithApproval);
        }

        /// <summary>
        /// Rebuilds the collection only when none is cached or the flag differs from the previous
        /// call. For example, calls with true, true, false, true build three collections: the
        /// second call reuses the first, and the third and fourth each switch the flag and rebuild.
        /// </summary>
        public CustomerContactCollection GetAllContacts(bool onlyDefaultSt = true)
        {
            if (_contacts == null || _onlyDefaultStForContact != onlyDefaultSt)
            {
                _onlyDefaultStForContact = onlyDefaultSt;
                _contacts = new CustomerContactCollection(this, _onlyDefaultStForContact);
            }

            return _contacts;
        }

        /// <summary>
        /// Does nothing on the server platform. Otherwise it loads the device if needed, overwrites
        /// all four fields even if some are unchanged, and saves the device.
        /// </summary>
        public void SetDeviceInformationFrontendVersion(string frontendVersion, string deviceType, string deviceHardware, string deviceOperationSystem)
        {
            if (BusinessLayerStateInternal.Instance.PlatformType == PlatformType.Server)
                return;
            _device.Value.FrontEndVersion = frontendVersion;
            _device.Value.Type = deviceType;
            _device.Value.Model = deviceHardware;
            _device.Value.OperationSystem = deviceOperationSystem;
            _device.Value.Save();
        }

        public FormDefinition GetServiceRequestDefinition(Ixritec.BusinessLayer.Activities.CustomerActivity activity)
        {
            // Uses DefaultSalesTeam, so the first call also loads the default sales team.
            return _systemFormRepository.Value.GetSystemForm(this, activity, DefaultSalesTeam, FormAvailableAt.ProductServiceRequest);
        }

        /// <summary>
        /// StartDate is sent as an expression string that wraps the date's round-trip "O" text in a
        /// ToDateTime call, which keeps fractional seconds and the DateTimeKind marker. DaysCount
        /// and the user id are passed as plain values. The resulting files are wrapped in a
        /// PrintFile together with the template and export type.
        /// </summary>
        public PrintFile PrintActivities(DateTime startDate, int daysCount, ActivitiesListPrintTemplate printTemplate, PrintEngineExportType printEngineExportType)
        {
            var files = BusinessLayerStateInternal.Instance.PrintEngine.Print(
                printTemplate,
                printEngineExportType,
                new PrintEngineParameter("StartDate", null, "ToDateTime(\"" + startDate.ToString("O") + "\")"),
                new PrintEngineParameter("DaysCount", daysCount),
                new PrintEngineParameter("UserInternalID", UserInternalId));

            return new PrintFile(files, printTemplate, printEngineExportType, null);
        }

        public StoreRatingScore StoreRatingScore
        {
            get
            {
                return _storeRatingScore.Value;
            }
        }

        public RecommendationLogCollection RecommendationLogs
        {
            get
            {
                return _recommendationLogs.Value;
            }
        }

        /// <summary>
        /// The property is set first because the repository call receives the whole user rather
        /// than the name, so the new value must already be on the object.
        /// </summary>
        public void SetProfilePhoto(string profilePhotoName)
        {
            ProfilePictureFileName = profilePhotoName;
            _userRepository.Value.UpdateProfilePhotoName(this);
        }

        /// <summary>
        /// Returns true when at least one SyncTable row has st_changed = 1 for a table outside the
        /// exclusion list. The query has no user condition, so the answer covers every change in
        /// SyncTable, not only this user's.
        /// </summary>
        public bool ExistAnyUploadData()
        {
            var foundResult = false;

            // The statement is built only once, and the cached text is reused on every later call.
            if (string.IsNullOrEmpty(_existAnyUploadDataStatement))
                _existAnyUploadDataStatement = GetExistAnyUploadDataStatement();

            // Only the presence of a row matters; its contents are not read.
            using (var row = DatabaseContext.Current.Database.ExecuteQueryTopOne(_existAnyUploadDataStatement))
                foundResult = row != null;

            return foundResult;
        }

        /// <summary>
        /// Static, so callers can test an id without loading a full User and without triggering
        /// RecordNotFoundException.
        /// </summary>
        internal static bool CheckIfExists(int userId)
        {
            bool exists;
            using (var row = DatabaseContext.Current.Database.ExecuteQueryTopOne(CheckUserStatement, true, new DbIntParameter("usr_id", userId)))
                exists = row != null;

            return exists;
        }

        /// <summary>
        /// Reads columns by the aliases defined in UserStatement, so renaming an alias there
        /// requires the same change here.
        /// </summary>
        private void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow)
        {
            // A null id column becomes 0 through GetValueOrDefault.
            UserInternalId = dataReaderRow.GetIntValue("UserInternalId").GetValueOrDefault();
            LastName = dataReaderRow.GetStringValue("LastName", true);
            FirstName = dataReaderRow.GetStringValue("FirstName", true);
            LoginName = dataReaderRow.GetStringValue("LoginName", true);
            Email = dataReaderRow.GetStringValue("Email", true);
            Phone = dataReaderRow.GetStringValue("Phone", true);
            Mobile = dataReaderRow.GetStringValue("Mobile", true);
            Fax = dataReaderRow.GetStringValue("Fax", true);
            ProfilePictureFileName = dataReaderRow.GetStringValue("ProfilePicture", true);
            Id = dataReaderRow.GetStringValue("Id", true);
            // Read by the constant's value, which matches the DirLicense column alias.
            var dirLicense = dataReaderRow.GetStringValue(DirLicenseConifgurationName, true);
            ExistsDirLicense = dirLicense != null;
            IsDirExceedraRir = dirLicense != null && dirLicense.Contains(DirExceedraRirConfiguration);
            RouteRelated = dataReaderRow.GetBoolValue("BranchRelated") ?? false;
            RouteInternalId = dataReaderRow.GetIntValue("SelectedRoute");
            IsSynchronizedUser = dataReaderRow.GetBoolValue("IsSynchronizedUser").Value;

            // The ids are captured in locals so the Lazy factories use this row's values. The
            // SecurityRole and codelist item are created only when first read, and a null id gives
            // null instead.
            var securityRole = dataReaderRow.GetIntValue("RoleManagement");
            _roleManagement = new Lazy<SecurityRole>(() => securityRole != null ? new SecurityRole(securityRole.Value) : null);
			var occupationId = dataReaderRow.GetIntValue("Occupation");
			_occupation = new Lazy<CodelistItem>(() => (occupationId == null) ? null : CodelistItemCollection.GetCodelistItem(CodelistItemId.UserOccupation, occupationId.Value));
        }

        /// <summary>
        /// Quotes each excluded name and joins them with commas. For example, the first two entries
        /// become 'OperationLog', 'TABID', and the full list produces a NOT IN clause with eleven
        /// literals.
        /// </summary>
        private string GetExistAnyUploadDataStatement()
        {
            var transformed = _existAnyUploadDataExceptTableList.Select(x => $"'{x}'");
            var joined = string.Join(", ", transformed);

            return $@"select * from SyncTable where st_changed = 1 and st_table not in ({joined})";
        }
    }
}
