/*
 * Holds one editable answer to a monitoring definition for a customer, together with everything
 * the answer is edited through. One of three constructors loads the answer's header fields: from a
 * temporary answer row keyed by a GUID, from a definition plus an optional saved answer for an
 * activity, or as a preview for a customer and user with no activity. Almost every collaborator is
 * built lazily and receives this instance, so it reads back the header values stored here. Edit
 * opens the answer and initialises the storage proxy; later calls that save, validate or print
 * need it. Per-question bulk-answer availability is cached in a dictionary, and changes are
 * reported through an event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Configurations;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Customers.Assortment;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.AdditionalObjects.Tables;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Infrastructure.Database.IdGenerator;
using Ixritec.BusinessLayer.Infrastructure.Printing;
using Ixritec.BusinessLayer.Monitorings.MonitoringQuestionExpressionParser;
using Ixritec.BusinessLayer.Monitorings.Repository;
using Ixritec.BusinessLayer.PrintTemplates;
using Ixritec.BusinessLayer.Products;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.Monitorings
{
   /// <summary>
   /// Implements both answer interfaces; the internal interface's auto-properties are the real
   /// storage for the header fields, and the internal wrapper properties below reach them through
   /// AsMonitoringAnswer.
   /// </summary>
   public class EditableMonitoringAnswer : IMonitoringAnswerInternal, IMonitoringAnswer
   {
       #region Const

       private const string MonitoringStatement = @"
         select MonitoringDef.MTD_ID as MonitoringId,
                MonitoringDef.MTD_Flags as MTDFlags,
                MonitoringDef.GRP_IDPrd as ProductGroupId,
                MonitoringDef.ST_ID as MonitoringSalesTeam,
                MonitoringDef.MA_ID as CampaignId,
                MonitoringAns.MTA_DateTime as AnsweredDate,
                MonitoringAns.MTA_ID as MonitoringAnswerInternalId, 
                Appointment.USR_ID as UserId,
                MonitoringAns.AD_ID as ActiveDeploymentInternalId
         from MonitoringDef
              left outer join MonitoringAns 
                on MonitoringAns.MTD_ID = MonitoringDef.MTD_ID
               and MonitoringAns.MTA_ID is @mtaid
              left outer join Appointment
                on Appointment.APP_ID = @activity
         where MonitoringDef.MTD_ID = @mtdId";

       /// <summary>
       /// Loads the same header fields, starting from the temporary answer row with the given GUID,
       /// and also the activity, customer and activity start. The answer join again uses IS, so a
       /// temporary row with no MonitoringAnswerID matches only answer rows whose MTA_ID is null.
       /// </summary>
       private const string MonitoringTemporaryStatement = @"
         select MonitoringDef.MTD_ID as MonitoringId,
                MonitoringDef.MTD_Flags as MTDFlags,
                MonitoringDef.GRP_IDPrd as ProductGroupId,
                MonitoringDef.ST_ID as MonitoringSalesTeam,
                MonitoringDef.MA_ID as CampaignId,
                MonitoringAns.MTA_DateTime as AnsweredDate,
                TemporaryMonitoringAnswer.MonitoringAnswerID as MonitoringAnswerInternalId,
                TemporaryMonitoringAnswer.ActivityID as ActivityID,
                TemporaryMonitoringAnswer.CustomerID as CustomerID,                  
                Appointment.USR_ID as UserId,
                Appointment.APP_ID as ActivityInternalId,
                Appointment.APP_Start as ActivityStart,
                (select MTA_ID
                   from MonitoringAns as LastMonitoringAns
                  where LastMonitoringAns.MTD_ID = MonitoringDef.MTD_ID                                                 
                    and LastMonitoringAns.USR_ID = Appointment.USR_ID
                    and LastMonitoringAns.CUS_ID = Appointment.CUS_ID
                    and (   (MonitoringAns.MTA_DateTime is null)
                         or (datetime(LastMonitoringAns.MTA_DateTime,'localtime') < datetime(MonitoringAns.MTA_DateTime,'localtime')))
                  order by datetime(LastMonitoringAns.MTA_DateTime,'localtime') desc) as LastMonAnswerId
         from TemporaryMonitoringAnswer
              join MonitoringDef
                 on MonitoringDef.MTD_ID = TemporaryMonitoringAnswer.MonitoringID
               left outer join MonitoringAns 
                 on MonitoringAns.MTD_ID = TemporaryMonitoringAnswer.MonitoringID
                and MonitoringAns.MTA_ID is TemporaryMonitoringAnswer.MonitoringAnswerID
               left outer join Appointment
                 on Appointment.APP_ID = TemporaryMonitoringAnswer.ActivityID
         where TemporaryMonitoringAnswer.GuID = @answerTemporaryId";

       /// <summary>
       /// Existence probe: any row at all for the GUID counts as found.
       /// </summary>
       private const string CheckMonitoringAnswerStatement = @"
         select 1
           from TemporaryMonitoringAnswer
          where TemporaryMonitoringAnswer.GuID = @answerTemporaryId";
       #endregion

       #region Readonly fileds
        /// <summary>
        /// Built on first use from MonitoringId, which must already be filled from the database
        /// row, so its factory runs only after FillFieldsFromDataReader.
        /// </summary>
        private readonly Lazy<MonitoringDefinition> _monitoringDefinition;
        private readonly Lazy<MonitoringPrintingRepository> _monitoringPrintingRepository;
        /// <summary>
        /// These lazy collections all receive this instance and are created only when their
        /// property is first read.
        /// </summary>
        private readonly Lazy<MonitoringSceneCollection> _monitoringScenes;
        private readonly Lazy<EditableMonitoringProductCategoryCollection> _monitoringProductCategories;
        private readonly Lazy<EditableMonitoringProductBrandCollection> _monitoringProductBrands;
        /// <summary>
        /// Its factory may yield null: when the user's default hierarchy type is not one of
        /// Codelist1 to Codelist12, MonitoringProductCodelists returns null.
        /// </summary>
        private readonly Lazy<EditableMonitoringProductCodelistCollection> _monitoringProductCodelists;
        private readonly Lazy<EditableMonitoringProductCollection> _monitoringProducts;
        /// <summary>
        /// Creating this proxy on first use also sets _isInitTemporary, so that flag tells whether
        /// the storage proxy exists yet.
        /// </summary>
        private readonly Lazy<EditableMonitoringAnswerStorageProxy> _editableMonitoringAnswerStorageProxy;
        private readonly Lazy<MonitoringAnswerRepository> _monitoringAnswerRepository;
        /// <summary>
        /// In the temporary constructor this is the loaded GUID; the other constructors use a fresh
        /// GUID.
        /// </summary>
        private readonly Guid _temporaryAnswerInternalId;
        private readonly Lazy<CustomerActivity> _activity;
        private readonly Lazy<MonitoringConfigurationRepository> _monitoringConfigurationRepository;
        private readonly Lazy<MonitoringProductRepository> _monitoringProductRepository;
        /// <summary>
        /// True only for the GUID constructor. Edit then skips cost-center tracking and the insert
        /// of a new answer, because the answer row already exists.
        /// </summary>
        private readonly bool _isCreatedFromTemporary;
        /// <summary>
        /// Status read once at construction. SaveUserData compares it with the current status to
        /// detect a change to Completed during this edit.
        /// </summary>
        private readonly DigitalProcessStatus _originalDigitalProcessStatus;
        private readonly Lazy<User> _user;
        #endregion

        #region private fileds

        /// <summary>
        /// Set by the first Edit call. Print refuses to run until it is set, and it is exposed
        /// through IMonitoringAnswerInternal.IsOpenEdit.
        /// </summary>
        private bool _openEdit;
        /// <summary>
        /// Passed to every GetTargetExceptionCount call. It stays false until the storage proxy is
        /// created and is never reset.
        /// </summary>
        private bool _isInitTemporary;
        /// <summary>
        /// Not readonly, because the interface Customer setter swaps in a new Lazy that wraps the
        /// assigned value.
        /// </summary>
        private Lazy<Customer> _customer;
        /// <summary>
        /// Cache keyed by question internal id, holding the proxy's answer on whether the question
        /// can be bulk-answered for the current selection.
        /// </summary>
        private Dictionary<int, bool> _bulkAnswerQuestionsAvailability;
        private ExpressionParserRepository _expressionParserRepository;
        /// <summary>
        /// Guards SetListedProductsForMonitorings so that the listed-products insert runs once,
        /// until a call asks for the cache to be cleared.
        /// </summary>
        private bool _isListedProductsRecalculated;

        #endregion Private fields

        #region .ctor

        /// <summary> Vychozi konstruktor z editovatelneho docasneho zaznamu ulozeneho v databazi </summary>
        /// <param name="temporaryAnswerInternalId">interni ID docasneho zaznamu zaznamu</param>
        /// <param name="parentConstCenter">Nadřízené nákladové středisko. Pokud je null, bere se aktuální NS.</param>
        public EditableMonitoringAnswer(Guid temporaryAnswerInternalId, CodelistItem parentConstCenter = null)
        {
            // Must be set before anything else, because Edit and IsCreatedFromTemporary read it.
            _isCreatedFromTemporary = true;
            Database database = DatabaseContext.Current.Database;
            _temporaryAnswerInternalId = temporaryAnswerInternalId;

            // A null row means no temporary answer exists for the GUID, and the constructor throws
            // RecordNotFoundException.
            using (DbDataReaderRow dataReaderRow = database.ExecuteQueryTopOne(MonitoringTemporaryStatement, true, new DbGuidParameter("answerTemporaryId", temporaryAnswerInternalId)))
            {
                if (dataReaderRow == null)
                    throw new RecordNotFoundException();

                FillFieldsFromDataReader(dataReaderRow);

                // A null ActivityID or CustomerID becomes 0 here. The lazy activity and customer
                // would then be built for id 0.
                int activityId = dataReaderRow.GetIntValue("ActivityID").GetValueOrDefault();
                int customerId = dataReaderRow.GetIntValue("CustomerID").GetValueOrDefault();

                // The activity and customer are only loaded when something first needs them. The
                // user comes from the activity, so the user also costs an activity load.
                _activity = new Lazy<CustomerActivity>(() => new CustomerActivity(activityId));
                _customer = new Lazy<Customer>(() => new Customer(customerId));
                _user = new Lazy<User>(() => _activity.Value.User);

                // Keeps the nullable value from the row, whereas the local activityId above
                // defaults to 0.
                AsMonitoringAnswer.ActivityId = dataReaderRow.GetIntValue("ActivityID");
                AsMonitoringAnswer.ActivityStartDate = dataReaderRow.GetDateTimeValue("ActivityStart");
            }

            // The factory reads AsMonitoringAnswer.MonitoringId when it runs, so it uses the id
            // filled in from the reader above.
            _monitoringDefinition = new Lazy<MonitoringDefinition>(() => new MonitoringDefinition(AsMonitoringAnswer.MonitoringId, _activity.Value, parentConstCenter));
            _monitoringPrintingRepository = new Lazy<MonitoringPrintingRepository>(() => new MonitoringPrintingRepository());
            _monitoringScenes = new Lazy<MonitoringSceneCollection>(() => new MonitoringSceneCollection(this));
            _importLogs = new Lazy<MonitoringAnswerImportLogCollection>(() => new MonitoringAnswerImportLogCollection(this));
            _monitoringProductCategories = new Lazy<EditableMonitoringProductCategoryCollection>(() => new EditableMonitoringProductCategoryCollection(this, true));
            _monitoringProductBrands = new Lazy<EditableMonitoringProductBrandCollection>(() => new EditableMonitoringProductBrandCollection(this, true));
            // Maps the user's default hierarchy type to a codelist item type. If there is no
            // mapping, the property yields null instead of an empty collection.
            _monitoringProductCodelists = new Lazy<EditableMonitoringProductCodelistCollection>(
                () =>
                    {
                        var hierarchyType = _user.Value.Configuration.DefaultMonitoringHierarchyType;
                        var codelistItemType = this.ConvertDefaultHierarchyTypeToCodelistItemType(hierarchyType);

                        if (!codelistItemType.HasValue)
                            return null;

                        return new EditableMonitoringProductCodelistCollection(this, codelistItemType.Value);
                    });
            _monitoringProducts = new Lazy<EditableMonitoringProductCollection>(() => new EditableMonitoringProductCollection(this));
            // The proxy is built with the user's default hierarchy type. Building it flips
            // _isInitTemporary, which changes what the repository's target-exception counts are
            // given.
            _editableMonitoringAnswerStorageProxy = new Lazy<EditableMonitoringAnswerStorageProxy>(
                () =>
                {
                    var defaultHierarchyType = _user.Value.Configuration.DefaultMonitoringHierarchyType;
                    var monitoringAnswerStorageProxy = new EditableMonitoringAnswerStorageProxy(this, defaultHierarchyType);

                    _isInitTemporary = true;

                    return monitoringAnswerStorageProxy;
                });
            _monitoringAnswerRepository = new Lazy<MonitoringAnswerRepository>(() => new MonitoringAnswerRepository(this));
            _monitoringConfigurationRepository = new Lazy<MonitoringConfigurationRepository>(() => new MonitoringConfigurationRepository(this));
            _monitoringProductRepository = new Lazy<MonitoringProductRepository>(() => new MonitoringProductRepository(this));
            // Reading the status here forces the answer repository to be created now, after the
            // header fields it depends on are filled.
            _originalDigitalProcessStatus = _monitoringAnswerRepository.Value.GetDigitalProcessStatus();
            _bulkAnswerQuestionsAvailability = new Dictionary<int, bool>();
            _expressionParserRepository = new ExpressionParserRepository();

            // The temporary query has no deployment column, so the value always comes from the
            // definition. This forces the definition to load during construction.
            this.ActiveDeploymentInternalId = _monitoringDefinition.Value.ActiveDeploymentInternalId;

            // Runs last, because it needs both the customer and the definition's sales team.
            this.SetAssortmentBanner();

            // Listed products are recalculated on the first SetListedProductsForMonitorings call.
            _isListedProductsRecalculated = false;
        }

        /// <summary> Konstruktor pro zálohované i nové zaznamy </summary>
        /// <param name="monitoringId">ID diagnostiky</param>
        /// <param name="answerId">ID zodpovězeného dotazníku diagnostiky</param>
        /// <param name="activity">aktivita</param>
        /// <param name="parentConstCenter">Nadřízené nákladové středisko. Pokud je null, bere se aktuální NS.</param>
        internal EditableMonitoringAnswer(int monitoringId, int? answerId, CustomerActivity activity, CodelistItem parentConstCenter = null)
        {
            // The activity is supplied by the caller and wrapped in a Lazy only so that all paths
            // read it the same way.
            _isCreatedFromTemporary = false;
            _activity = new Lazy<CustomerActivity>(() => activity);
            _user = new Lazy<User>(() => _activity.Value.User);
            Database database = DatabaseContext.Current.Database;
            // A new GUID identifies this answer's temporary data even though no temporary row was
            // loaded.
            _temporaryAnswerInternalId = Guid.NewGuid();

            // Customer, activity id and start are set from the activity before the query, because
            // ActivityId is one of its parameters.
            AsMonitoringAnswer.Customer = activity.Customer;
            AsMonitoringAnswer.ActivityId = activity.GetActivityInternalId();
            AsMonitoringAnswer.ActivityStartDate = activity.Start;

            // With answerId null this loads a new answer; with a value it loads that saved answer,
            // provided it belongs to monitoringId.
            using (DbDataReaderRow dataReaderRow = database.ExecuteQueryTopOne(MonitoringStatement, true, new DbIntParameter("mtdId", monitoringId), new DbIntParameter("activity", AsMonitoringAnswer.ActivityId), new DbIntParameter("mtaid", answerId)))
            {
                if (dataReaderRow == null)
                    throw new RecordNotFoundException();

                FillFieldsFromDataReader(dataReaderRow);

                // Taken from the saved answer row. For a new answer it is replaced below by the
                // definition's value.
                this.ActiveDeploymentInternalId = dataReaderRow.GetIntValue("ActiveDeploymentInternalId");
            }

            // This definition uses the caller's activity directly, not a lazy lookup.
            _monitoringDefinition = new Lazy<MonitoringDefinition>(() => new MonitoringDefinition(AsMonitoringAnswer.MonitoringId, activity, parentConstCenter));
            _monitoringPrintingRepository = new Lazy<MonitoringPrintingRepository>(() => new MonitoringPrintingRepository());
            _monitoringScenes = new Lazy<MonitoringSceneCollection>(() => new MonitoringSceneCollection(this));
            _importLogs = new Lazy<MonitoringAnswerImportLogCollection>(() => new MonitoringAnswerImportLogCollection(this));
            _monitoringProductCategories = new Lazy<EditableMonitoringProductCategoryCollection>(() => new EditableMonitoringProductCategoryCollection(this, true));
            _monitoringProductBrands = new Lazy<EditableMonitoringProductBrandCollection>(() => new EditableMonitoringProductBrandCollection(this, true));
            _monitoringProductCodelists = new Lazy<EditableMonitoringProductCodelistCollection>(
                () =>
                    {
                        var hierarchyType = _user.Value.Configuration.DefaultMonitoringHierarchyType;
                        var codelistItemType = this.ConvertDefaultHierarchyTypeToCodelistItemType(hierarchyType);

                        if (!codelistItemType.HasValue)
                            return null;

                        return new EditableMonitoringProductCodelistCollection(this, codelistItemType.Value);
                    });
            _monitoringProducts = new Lazy<EditableMonitoringProductCollection>(() => new EditableMonitoringProductCollection(this));
            _editableMonitoringAnswerStorageProxy = new Lazy<EditableMonitoringAnswerStorageProxy>(
                () =>
                {
                    var defaultHierarchyType = _user.Value.Configuration.DefaultMonitoringHierarchyType;
                    var monitoringAnswerStorageProxy = new EditableMonitoringAnswerStorageProxy(this, defaultHierarchyType);

                    _isInitTemporary = true;

                    return monitoringAnswerStorageProxy;
                });
            _monitoringAnswerRepository = new Lazy<MonitoringAnswerRepository>(() => new MonitoringAnswerRepository(this));
            _monitoringConfigurationRepository = new Lazy<MonitoringConfigurationRepository>(() => new MonitoringConfigurationRepository(this));
            _monitoringProductRepository = new Lazy<MonitoringProductRepository>(() => new MonitoringProductRepository(this));
            // As in the GUID constructor, the initial status is captured once here so that
            // SaveUserData can detect a change to Completed.
            _originalDigitalProcessStatus = _monitoringAnswerRepository.Value.GetDigitalProcessStatus();
            _bulkAnswerQuestionsAvailability = new Dictionary<int, bool>();
            _expressionParserRepository = new ExpressionParserRepository();

            // Only a new answer takes the deployment from the definition. A saved answer keeps the
            // deployment it was stored with, even if it is null.
            if (!answerId.HasValue)
            {
                this.ActiveDeploymentInternalId = _monitoringDefinition.Value.ActiveDeploymentInternalId;
            }

            this.SetAssortmentBanner();

            _isListedProductsRecalculated = false;
        }

        /// <summary> Konstruktor pro preview z monitoringu zakaznika</summary>
        /// <param name="monitoringId">ID diagnostiky</param>
        /// <param name="customer">zákazník</param>
        /// <param name="user">zakaznicky user</param>
        internal EditableMonitoringAnswer(int monitoringId, Customer customer, User user)
        {
            _isCreatedFromTemporary = false;
            // Preview has no activity, so Activity returns null. Code that reaches
            // _activity.Value, such as Edit's cost-center call, must stay behind the PreviewMode
            // checks.
            _activity = new Lazy<CustomerActivity>(() => null);
            _user = new Lazy<User>(() => user);
            Database database = DatabaseContext.Current.Database;
            _temporaryAnswerInternalId = Guid.NewGuid();

            AsMonitoringAnswer.Customer = customer;
            // Uses -1 as the activity id, so the Appointment join supplies no user. UserId is
            // therefore set from the given user further down.
            AsMonitoringAnswer.ActivityId = -1;
            AsMonitoringAnswer.ActivityStartDate = null;

            // Always a new answer: mtaid is null, so no saved answer columns are expected.
            using (DbDataReaderRow dataReaderRow = database.ExecuteQueryTopOne(MonitoringStatement, true, new DbIntParameter("mtdId", monitoringId), new DbIntParameter("activity", AsMonitoringAnswer.ActivityId), new DbIntParameter("mtaid", null)))
            {
                if (dataReaderRow == null)
                    throw new RecordNotFoundException();

                FillFieldsFromDataReader(dataReaderRow);

                this.ActiveDeploymentInternalId = dataReaderRow.GetIntValue("ActiveDeploymentInternalId");
            }

            // PreviewMode is set on the definition. Edit, SaveUserData and SaveDigitalData read it
            // and skip tracking or refuse to save.
            _monitoringDefinition = new Lazy<MonitoringDefinition>(() => new MonitoringDefinition(AsMonitoringAnswer.MonitoringId, customer, user) { PreviewMode = true });
            _monitoringPrintingRepository = new Lazy<MonitoringPrintingRepository>(() => new MonitoringPrintingRepository());
            _monitoringScenes = new Lazy<MonitoringSceneCollection>(() => new MonitoringSceneCollection(this));
            _importLogs = new Lazy<MonitoringAnswerImportLogCollection>(() => new MonitoringAnswerImportLogCollection(this));
            _monitoringProductCategories = new Lazy<EditableMonitoringProductCategoryCollection>(() => new EditableMonitoringProductCategoryCollection(this, true));
            _monitoringProductBrands = new Lazy<EditableMonitoringProductBrandCollection>(() => new EditableMonitoringProductBrandCollection(this, true));
            _monitoringProductCodelists = new Lazy<EditableMonitoringProductCodelistCollection>(
                () =>
                    {
                        var hierarchyType = _user.Value.Configuration.DefaultMonitoringHierarchyType;
                        var codelistItemType = this.ConvertDefaultHierarchyTypeToCodelistItemType(hierarchyType);

                        if (!codelistItemType.HasValue)
                            return null;

                        return new EditableMonitoringProductCodelistCollection(this, codelistItemType.Value);
                    });
            _monitoringProducts = new Lazy<EditableMonitoringProductCollection>(() => new EditableMonitoringProductCollection(this));
            _editableMonitoringAnswerStorageProxy = new Lazy<EditableMonitoringAnswerStorageProxy>(
                () =>
                {
                    var defaultHierarchyType = _user.Value.Configuration.DefaultMonitoringHierarchyType;
                    var monitoringAnswerStorageProxy = new EditableMonitoringAnswerStorageProxy(this, defaultHierarchyType);

                    _isInitTemporary = true;

                    return monitoringAnswerStorageProxy;
                });
            _monitoringAnswerRepository = new Lazy<MonitoringAnswerRepository>(() => new MonitoringAnswerRepository(this));
            _monitoringConfigurationRepository = new Lazy<MonitoringConfigurationRepository>(() => new MonitoringConfigurationRepository(this));
            _monitoringProductRepository = new Lazy<MonitoringProductRepository>(() => new MonitoringProductRepository(this));
            _originalDigitalProcessStatus = _monitoringAnswerRepository.Value.GetDigitalProcessStatus();
            _bulkAnswerQuestionsAvailability = new Dictionary<int, bool>();
            _expressionParserRepository = new ExpressionParserRepository();

            // Overrides the UserId that FillFieldsFromDataReader read from the query row.
            this.UserId = user.UserInternalId;

            this.SetAssortmentBanner();

            _isListedProductsRecalculated = false;
        }

        #endregion

        #region Public events

        /// <summary>
        /// Raised only when a cached bulk-availability value actually changes, through
        /// ReloadCachedBulkAnswerQuestionsAvailability or
        /// UpdateCachedBulkAnswerQuestionsAvailability.
        /// </summary>
        public event EventHandler<MonitoringQuestionAvailabilityChangedEventArgs> QuestionAvailabilityForBulkAnswerChanged;

        #endregion

        #region Internal events

        /// <summary>
        /// Raised after SaveUserData, and after MarkForDigitalMerchandising when the answer had no
        /// internal id before that call.
        /// </summary>
        internal event EventHandler AfterSaved;

        #endregion Internal events

        #region Public properties
        /// <summary>
        /// Goes through the interface, which returns _temporaryAnswerInternalId: the loaded GUID or
        /// the one generated in the constructor.
        /// </summary>
        public Guid TemporaryAnswerInternalId
        {
            get { return this.AsMonitoringAnswer.TemporaryAnswerInternalId; }
        }

        /// <summary>
        /// True when bit DefaultFilterUnansweredProducts (0x0400 &lt;&lt; 8 = 0x40000) is set in
        /// the definition flags.
        /// </summary>
        public bool IsSetUnansweredProductsFilter
        {
            get { return Flags.IsSet(DefaultFilterUnansweredProducts); }
        }

        /// <summary>
        /// Reads and writes the explicit interface auto-property declared below, which is the
        /// actual storage.
        /// </summary>
        public int? MonitoringAnswerInternalId
        {
            get { return this.AsMonitoringAnswer.MonitoringAnswerInternalId; }
            internal set { this.AsMonitoringAnswer.MonitoringAnswerInternalId = value; }
        }

        /// <summary>
        /// Backing store for MonitoringAnswerInternalId, filled by FillFieldsFromDataReader from
        /// the query row. It stays null when no answer row matched.
        /// </summary>
        int? IMonitoringAnswerInternal.MonitoringAnswerInternalId { get; set; }

        public DateTime? AnsweredDate
        {
            get { return this.AsMonitoringAnswer.AnsweredDate; }
            internal set { this.AsMonitoringAnswer.AnsweredDate = value; }
        }

        DateTime? IMonitoringAnswerInternal.AnsweredDate { get; set; }

        public MonitoringDefinition MonitoringDefinition
        {
            get { return _monitoringDefinition.Value; }
        }

        public EditableMonitoringProductCollection MonitoringProducts
        {
            get { return _monitoringProducts.Value; }
        }

        public MonitoringSceneCollection MonitoringScenes
        {
            get { return _monitoringScenes.Value; }
        }

        public EditableMonitoringProductCategoryCollection MonitoringProductCategories
        {
            get { return _monitoringProductCategories.Value; }
        }

        public EditableMonitoringProductBrandCollection MonitoringProductBrands
        {
            get { return _monitoringProductBrands.Value; }
        }

        public EditableMonitoringProductCodelistCollection MonitoringProductCodelists
        {
            get { return _monitoringProductCodelists.Value; }
        }

        /// <summary>
        /// Not cached: each read asks the answer repository again, unlike the status captured at
        /// construction.
        /// </summary>
        public DigitalProcessStatus DigitalProcessStatus
        {
            get { return _monitoringAnswerRepository.Value.GetDigitalProcessStatus(); }
        }

        /// <summary>
        /// Always false for this type, even in preview mode.
        /// </summary>
        public bool IsReadOnly
        {
            get { return false; }
        }

        
        /// <summary>
        /// Both configuration strings come from the lazily built configuration repository tied to
        /// this answer.
        /// </summary>
        public string ActualConfigurationXml
        {
            get { return _monitoringConfigurationRepository.Value.ConfigurationXml; }
        }

        public string DefaultConfigurationXml
        {
            get { return _monitoringConfigurationRepository.Value.DefaultConfigurationXml; }
        }

        /// <summary> Vrací výsledek prvních dvou úrovní validace konfigurace diagnostiky pro mobil </summary>
        public MonitoringConfigurationAndCustomizationError ValidateConfigurationAndCustomization()
        {
            return _monitoringConfigurationRepository.Value.CheckConfigurationAndCustomizationValidation();
        }

        /// <summary>
        /// Created lazily like the other collections, in each of the three constructors.
        /// </summary>
        private readonly Lazy<MonitoringAnswerImportLogCollection> _importLogs;

        public MonitoringAnswerImportLogCollection ImportLogs
        {
            get { return _importLogs.Value; }
        }

       /// <summary>
       /// Set from bit ProdutsCanBeExtended (0x08) of the definition flags in
       /// FillFieldsFromDataReader.
       /// </summary>
       public bool AreAvailableAdditionalProducts { get; private set; }
       /// <summary>
       /// Stays null unless the configured assortment mode is one of the three hierarchy modes that
       /// SetAssortmentBanner checks.
       /// </summary>
       public AssortmentBanner AssortmentBanner { get; private set; }

        #endregion Public properties

        #region IMonitoringAnswerInternal

        /// <summary>
        /// Auto-properties like this one hold the header values. The internal properties further
        /// down reach them by casting this to the interface.
        /// </summary>
        int IMonitoringAnswerInternal.MonitoringId { get; set; }

        /// <summary> Print agents jako první NestedMonitoringAnswer + používá se v definici cohorty </summary>
        public int? ActiveDeploymentInternalId { get; private set; }

        int IMonitoringAnswerInternal.MonitoringSalesTeamId { get; set; }

        /// <summary>
        /// Reads whichever Lazy is current. The setter replaces it, so the next read returns the
        /// assigned value without a database load.
        /// </summary>
        Customer IMonitoringAnswerInternal.Customer
        {
            get { return _customer.Value; }
            set { _customer = new Lazy<Customer>(() => value); }
        }

        /// <summary>
        /// Bit set built from MTDFlags. The static masks below are tested against it.
        /// </summary>
        Infrastructure.Flags IMonitoringAnswerInternal.Flags { get; set; }
        int? IMonitoringAnswerInternal.ProductGroupId { get; set; }
        int? IMonitoringAnswerInternal.CampaignId { get; set; }
        int? IMonitoringAnswerInternal.ActivityId { get; set; }
        DateTime? IMonitoringAnswerInternal.ActivityStartDate { get; set; }
        int IMonitoringAnswerInternal.UserId { get; set; }

        /// <summary>
        /// Lets collaborators check whether Edit has run on this answer.
        /// </summary>
        bool IMonitoringAnswerInternal.IsOpenEdit
        {
            get { return _openEdit; }
        }

        ExpressionParserRepository IMonitoringAnswerInternal.ExpressionParserRepository
        {
            get { return _expressionParserRepository; }
        }

        /// <summary>
        /// Exposes the same GUID as the public property, but reads the field directly.
        /// </summary>
        Guid IMonitoringAnswerInternal.TemporaryAnswerInternalId
        {
            get { return _temporaryAnswerInternalId; }
        }

        public Customer Customer
        {
            get { return this.AsMonitoringAnswer.Customer; }
            internal set { this.AsMonitoringAnswer.Customer = value; }
        }

        internal bool IsCreatedFromTemporary
        {
            get { return _isCreatedFromTemporary; }
        }

        /// <summary>
        /// Internal shorthand over the interface's Flags storage.
        /// </summary>
        internal Infrastructure.Flags Flags
        {
            get { return this.AsMonitoringAnswer.Flags; }
            set { this.AsMonitoringAnswer.Flags = value; }
        }

        /// <summary> Mandatory rows</summary>
        internal static int MandatoryRows
        {
            // Bit masks for the definition flags. The low masks are 0x01, 0x02 and 0x08. The
            // shifted ones sit 8 bits higher, for example 0x04 << 8 = 0x400 and 0x0200 << 8 =
            // 0x20000.
            get { return 0x01; }
        }

        internal static int InitiateListedProducts
        {
            get { return 0x02; }
        }

        internal static int ProdutsCanBeExtended
        {
            get { return 0x08; }
        }

        internal static int ExtendedNonVirtualProducts
        {
            // ExtendedNonVirtualProducts is 0x400, distinct from ProdutsCanBeExtended at 0x08.
            get { return 0x04 << 8; }
        }

        internal static int ExtendedVirtualProducts
        {
            get { return 0x08 << 8; }
        }

        internal static int ExtendedOwnProducts
        {
            get { return 0x10 << 8; }
        }

        internal static int ExtendedCompetitiveProducts
        {
            get { return 0x20 << 8; }
        }

        internal static int ExtendedInactivePOSMaterial
        {
            get { return 0x40 << 8; }
        }

        internal static int ExtendedActivePOSMaterial
        {
            get { return 0x80 << 8; }
        }

        internal static int ExtendedInactiveService
        {
            get { return 0x0100 << 8; }
        }

        internal static int ExtendedActiveService
        {
            get { return 0x0200 << 8; }
        }

        internal static int DefaultFilterUnansweredProducts
        {
            // 0x0400 << 8 = 0x40000, the highest mask here. IsSetUnansweredProductsFilter reads
            // it.
            get { return 0x0400 << 8; }
        }

        internal int? ProductGroupId
        {
            get { return this.AsMonitoringAnswer.ProductGroupId; }
            set { this.AsMonitoringAnswer.ProductGroupId = value; }
        }

        internal int? CampaignId
        {
            get { return this.AsMonitoringAnswer.CampaignId; }
            set { this.AsMonitoringAnswer.CampaignId = value; }
        }

        internal int MonitoringId
        {
            get { return this.AsMonitoringAnswer.MonitoringId; }
            set { this.AsMonitoringAnswer.MonitoringId = value; }
        }

        internal int MonitoringSalesTeamId
        {
            get { return this.AsMonitoringAnswer.MonitoringSalesTeamId; }
            set { this.AsMonitoringAnswer.MonitoringSalesTeamId = value; }
        }

        internal int? ActivityId
        {
            get { return this.AsMonitoringAnswer.ActivityId; }
            set { this.AsMonitoringAnswer.ActivityId = value; }
        }

        internal DateTime? ActivityStartDate
        {
            get { return this.AsMonitoringAnswer.ActivityStartDate; }
            set { this.AsMonitoringAnswer.ActivityStartDate = value; }
        }

        internal int UserId
        {
            get { return this.AsMonitoringAnswer.UserId; }
            set { this.AsMonitoringAnswer.UserId = value; }
        }

        internal CustomerActivity Activity
        {
            get { return _activity.Value; }
        }

        /// <summary>
        /// Returns this instance typed as the interface, so wrapper properties reach the explicit
        /// auto-properties instead of calling themselves.
        /// </summary>
        internal IMonitoringAnswerInternal AsMonitoringAnswer
        {
            get { return this; }
        }
        #endregion IntenralProperties

        #region Public methods

        /// <summary> Zjišťuje, zda existuje docasna odpoved z diagnostiky pro zakaznika. </summary>
        /// <param name="temporaryAnswerInternalId">ID docasneho zaznamu</param>
        public static bool CheckIfExists(Guid temporaryAnswerInternalId)
        {
            // Returns true when any temporary row carries the GUID. The constructor's own query
            // additionally needs a matching MonitoringDef row.
            using (DbDataReaderRow dataReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(CheckMonitoringAnswerStatement, true, new DbGuidParameter("answerTemporaryId", temporaryAnswerInternalId)))
            {
                return dataReaderRow != null;
            }
        }

        /// <summary>
        /// All four overloads pass _isInitTemporary, so the result may differ depending on whether
        /// the storage proxy has been created yet.
        /// </summary>
        public int GetTargetExceptionCount(FacingsMonitoringQuestion question)
        {
            return _monitoringAnswerRepository.Value.GetTargetExceptionCount(question, _isInitTemporary);
        }

        public int GetTargetExceptionCount(ShareOfShelfMonitoringCategoryQuestion monitoringCategoryQuestion)
        {
            return _monitoringAnswerRepository.Value.GetTargetExceptionCount(monitoringCategoryQuestion, _isInitTemporary);
        }

        public int GetTargetExceptionCount(OutOfStockMonitoringQuestion question)
        {
            return _monitoringAnswerRepository.Value.GetTargetExceptionCount(question, _isInitTemporary);
        }

        public int GetTargetExceptionCount(DistributionMonitoringQuestion question)
        {
            return _monitoringAnswerRepository.Value.GetTargetExceptionCount(question, _isInitTemporary);
        }

        /// <summary> Vrati pocet produktu diagnostiky (dle nastaveni diagnostiky). </summary>
        public int GetMonitoringProductsCount()
        {
            // The repository receives this answer, so the count follows this answer's definition
            // and settings.
            return _monitoringProductRepository.Value.GetMonitoringProductsCount(this);
        }

        /// <summary> Vrati pocet produktu diagnostiky (dle nastaveni diagnostiky). </summary>
        public int GetMonitoredProductsCount()
        {
            return _monitoringProductRepository.Value.GetMonitoredProductsCount(this);
        }

        /// <summary>
        /// Opens the answer for editing; only the first call has any effect. For a non-temporary
        /// answer it tracks the cost center, unless in preview, and inserts a new answer row. It
        /// then always initialises the storage proxy and, when present, reinitialises the
        /// assortment banner.
        /// </summary>
        public void Edit()
        {
            if (!_openEdit)
            {
                _openEdit = true;

                if (!_isCreatedFromTemporary)
                {
                    // When the definition has no cost center of its own, the parent cost center is
                    // tracked against the activity.
                    if (!_monitoringDefinition.Value.PreviewMode)
                        CostCentersContext.Current.CostCenterTracking.ChangeTracking(this.MonitoringDefinition.CostCenter ?? this.MonitoringDefinition.ParentCostCenter, _activity.Value);

                    // Inserts only for answers not loaded from a temporary row, because those
                    // already have their stored data.
                    _monitoringAnswerRepository.Value.InsertNewAnswer(this);
                }

                // Creating the proxy here, if not done before, also sets _isInitTemporary.
                this.GetMonitoringEditableAnswerStorageProxy().Init();

                if (this.AssortmentBanner != null)
                    this.AssortmentBanner.ReInitialize(this);
            }
        }

        /// <summary>
        /// These validation calls go through the storage proxy and create it if needed, even when
        /// Edit has not run.
        /// </summary>
        public MonitoringAnswerValidation ValidateProducts()
        {
            return this.GetMonitoringEditableAnswerStorageProxy().GetAnswerProductsValidationResult();
        }

        public int GetProductValidationCount()
        {
            return this.GetMonitoringEditableAnswerStorageProxy().GetProductValidationCount();
        }

        /// <summary>
        /// Passing a null product validates the whole hierarchy.
        /// ValidateHierarchyOnAncestorsOfProduct passes a product instead.
        /// </summary>
        public MonitoringAnswerValidation ValidateHierarchy(MonitoringDefaultHierarchyType hierarchyType)
        {
            return this.GetMonitoringEditableAnswerStorageProxy().GetAnswerHierarchyValidationResult(hierarchyType,
                                                                                                     null);
        }

        public int GetHierarchyValidationCount(MonitoringDefaultHierarchyType hierarchyType)
        {
            return this.GetMonitoringEditableAnswerStorageProxy().GetHierarchyValidationCount(hierarchyType);
        }

        public MonitoringAnswerValidation ValidateHierarchyOnAncestorsOfProduct(MonitoringDefaultHierarchyType hierarchyType, Product product)
        {
            return this.GetMonitoringEditableAnswerStorageProxy().GetAnswerHierarchyValidationResult(hierarchyType,
                                                                                                     product);
        }

        /// <summary>
        /// Saves only when product and default-hierarchy validation both pass and the definition is
        /// not in preview mode; otherwise it throws InvalidOperationException. After saving it
        /// updates the temporary answer id and raises AfterSaved.
        /// </summary>
        public void SaveUserData()
        {
            MonitoringAnswerValidation productValidationResult = this.ValidateProducts();
            MonitoringAnswerValidation hierarchyValidationResult = this.ValidateHierarchy(_user.Value.Configuration.DefaultMonitoringHierarchyType);

            if (productValidationResult.Result && hierarchyValidationResult.Result && !this.MonitoringDefinition.PreviewMode)
            {
                // True only when the status moves to Completed during this edit. Example: captured
                // status not Completed and current status Completed gives true; Completed at
                // construction gives false.
                var valueChangedToCompleted = !_originalDigitalProcessStatus.Equals(DigitalProcessStatus.Completed) && this.DigitalProcessStatus.Equals(DigitalProcessStatus.Completed);
                this.GetMonitoringEditableAnswerStorageProxy().Save(_user.Value.Device, valueChangedToCompleted);
                // Runs after the proxy save, so the repository sees the saved state of this
                // answer.
                this._monitoringAnswerRepository.Value.UpdateTemporaryAnswerId(this);

                this.OnAfterSaved();
            }
            else
                throw new InvalidOperationException();
        }

        /// <summary>
        /// Refused once the answer is Completed, and always in preview mode.
        /// </summary>
        public void SaveDigitalData()
        {
            if (this.DigitalProcessStatus.Equals(DigitalProcessStatus.Completed) || this.MonitoringDefinition.PreviewMode)
                throw new InvalidOperationException();

            this.GetMonitoringEditableAnswerStorageProxy().SaveDigitalData(this.MonitoringScenes, _activity.Value);
        }

        public void ReloadDigitalData()
        {
            this.GetMonitoringEditableAnswerStorageProxy().ReloadAutomaticAnswers();
        }

        public void MarkForDigitalMerchandising()
        {
            // Captured before marking, so AfterSaved is raised only when the answer had no
            // internal id before this call.
            var notSavedBefore = !MonitoringAnswerInternalId.HasValue;

            this.GetMonitoringEditableAnswerStorageProxy().MarkForDigitalMerchandising(_user.Value.Device);
            this._monitoringAnswerRepository.Value.UpdateTemporaryAnswerId(this);
            
            if (notSavedBefore)
                this.OnAfterSaved();
        }

        public void MarkDigitalMerchandisingDataCollected()
        {
            this.GetMonitoringEditableAnswerStorageProxy().MarkDigitalMerchandisingDataCollected();
        }

        /// <summary>
        /// Zpřístupní k výtisku formulář diagnostiky
        /// </summary>
        public PrintFile Print(MonitoringPrintTemplate printTemplate, PrintEngineExportType printEngineExportType)
        {
            // Edit must have been called first, otherwise this throws InvalidOperationException.
            if (!_openEdit)
                throw new InvalidOperationException();

            // The printing repository is saved before printing, so the print engine reads the
            // current answer data.
            _monitoringPrintingRepository.Value.Save(this);
            // Prints for the saved answer id. An answer with no id yet gets the next generated id
            // for the MonitoringAnswer table on the user's device.
            var printFileContent = BusinessLayerStateInternal.Instance.PrintEngine.Print(printTemplate, printEngineExportType,
                                                                                         new PrintEngineParameter("MonitoringInternalID",
                                                                                                                  MonitoringAnswerInternalId ??  new DatabaseIdGenerator(_user.Value.Device).GetNextTabId(DatabaseTable.MonitoringAnswer)));

            return new PrintFile(printFileContent, printTemplate, printEngineExportType, Customer);
        }

        /// <summary>
        /// Přepíná využívanou konfiguraci na defaultní konfiguraci diagnostiky
        /// </summary>
        public void SwitchActualConfigurationToDefaultConfiguration()
        {
            _monitoringConfigurationRepository.Value.SwitchUsedConfigurationToDefaultConfiguration();
        }

        /// <summary>Vrati pro produkty vyberu, zda muze byt otazka u daneho produktu zodpovezena.
        /// U tabulkovych otazek vrati pocet otazek, ktere muzou byt u produktu vyplneny</summary>
        /// <param name="question">otazka</param>
        /// <param name="products">produkty vyberu, ktere se testuji (Pokud je null, jde o volání otázky bez vazby na produkt).</param>
        /// <returns>Vraci seznam, zda je zjisteni dostupne pro kazdy produktu ve vyberu (tam kde vraci false, neni otazka pro dany produkt dostupna...nevraci se ty zaznamy, kterym je dostupná)</returns>
        public List<int> GetQuestionIsAvailableForMonitoringProducts(MonitoringQuestion question, IEnumerable<Product> products = null)
        {
            // Stays null when the question has no SuperId, so callers receive null rather than an
            // empty list.
            List<int> availabilityForProducts = null;

            if (question.SuperId != null)
            {
                // The product sequence becomes a lazy query of product internal ids. A null
                // products argument is passed on as null.
                availabilityForProducts = GetMonitoringEditableAnswerStorageProxy().GetQuestionIsAvailableForMonitoringProducts(question.MonitoringQuestionInternalId, question.Condition, products != null
                                                                                                                                                                                    ? from x in products
                                                                                                                                                                                      select x.ProductInternalId
                                                                                                                                                                                    : null);
            }

            return availabilityForProducts;
        }

        /// <summary>Vrati aktualni podporu pro konkretni konecneho predstavitele</summary>
        public CustomMonitoringExtensions GetCustomMonitoringExtensions()
        {
            return new CustomMonitoringExtensions(this);
        }

        /// <summary>Vrati pro produkt vyberu, zda muze byt otazka u daneho produktu zodpovezena</summary>
        /// <returns>Vraci seznam, zda je zjisteni dostupne pro kazdy produktu ve vyberu (tam kde vraci false, neni otazka pro dany produkt dostupna...nevraci se ty zaznamy, kterym je dostupná)</returns>
        public bool GetQuestionIsAvailableForMonitoringProduct(MonitoringQuestion question, Product product)
        {
            // A question without SuperId counts as available for every product.
            bool availabilityForProduct = true;

            if (question.SuperId != null)
            {
                availabilityForProduct = GetMonitoringEditableAnswerStorageProxy().GetQuestionIsAvailableForMonitoringProduct(question.MonitoringQuestionInternalId, question.Condition, product.ProductInternalId);
            }

            return availabilityForProduct;
        }

        /// <summary> Na aktuálním selektovaném výběru zjistí, jestli je aktuální otázka dostupná pro hromadný update </summary>
        /// <returns>Pokud otázka vrací false, tak nekteré z filtrovaných produktů nemají dostupnou otázku a tedy není možný hromadný update</returns>
        public bool GetQuestionIsAvailableForBulkAnswer(MonitoringQuestion question)
        {
            // The proxy is asked once per question. Later calls reuse the cached value until a
            // reload or update changes it.
            if (!_bulkAnswerQuestionsAvailability.ContainsKey(question.MonitoringQuestionInternalId))
                _bulkAnswerQuestionsAvailability.Add(question.MonitoringQuestionInternalId, 
                                                     this.GetMonitoringEditableAnswerStorageProxy()
                                                         .GetQuestionIsAvailableForBulkAnswer(question.MonitoringQuestionInternalId, question.Condition));

            var decimalQuestion = question as DecimalMonitoringQuestion;
            // A read-only decimal question is never offered for bulk answer. This check is applied
            // on top of the cache and is not stored in it.
            return _bulkAnswerQuestionsAvailability[question.MonitoringQuestionInternalId] && !(decimalQuestion != null && decimalQuestion.IsReadOnly);
        }

        /// <summary>
        /// Refreshes one question's cached availability, but only if it is already cached and has a
        /// condition. It raises the change event only when the value differs.
        /// </summary>
        public void ReloadCachedBulkAnswerQuestionsAvailability(MonitoringQuestion question)
        {
            if (_bulkAnswerQuestionsAvailability.ContainsKey(question.MonitoringQuestionInternalId))
            {
                if (question.Condition != null)
                {
                    var isAvailable = this.GetMonitoringEditableAnswerStorageProxy().GetQuestionIsAvailableForBulkAnswer(question.MonitoringQuestionInternalId, question.Condition);

                    if (isAvailable != _bulkAnswerQuestionsAvailability[question.MonitoringQuestionInternalId])
                    {
                        _bulkAnswerQuestionsAvailability[question.MonitoringQuestionInternalId] = isAvailable;
                        this.RaiseQuestionIsAvailableForBulkAnswerChanged(question, isAvailable);
                    }
                }
            }
        }

        #endregion Public methods

        #region Internal methods

        /// <summary>
        /// Forces the listed products to be recalculated before the proxy rebuilds its temporary
        /// table, so the table is built from fresh listings.
        /// </summary>
        internal void ReInitTemporaryTable()
        {
            this.AsMonitoringAnswer.SetListedProductsForMonitorings(true);
            GetMonitoringEditableAnswerStorageProxy().InitTemporaryTable(true);
        }

        /// <summary>
        /// Inserts listed products for the customer and the definition's sales team at most once,
        /// unless clearCache is true. The answer GUID is passed only when an assortment banner
        /// exists and its typologies have changed; otherwise null is passed.
        /// </summary>
        void IMonitoringAnswerInternal.SetListedProductsForMonitorings(bool clearCache)
        {
            if (clearCache)
                _isListedProductsRecalculated = false;

            if (!_isListedProductsRecalculated)
            {
                var customerInternalId = Customer.CustomerInternalId;
                var salesTeamInternalId = MonitoringDefinition.SalesTeamInternalId;
                var answerId = (AssortmentBanner == null  || !AssortmentBanner.IsTypologiesChanged()) ? null : (Guid?)TemporaryAnswerInternalId;
                ListedProducts.InsertListedProductsForMonitorings(customerInternalId, salesTeamInternalId, answerId);

                // Set only after the insert call returns, so a failing insert is retried on the
                // next call.
                _isListedProductsRecalculated = true;
            }
        }

        MonitoringConfigurationRepository IMonitoringAnswerInternal.GetMonitoringConfigurationRepository()
        {
            return this.GetMonitoringConfigurationRepository();
        }

        /// <summary>
        /// Lets other code push a new availability value. Questions not yet cached are ignored, and
        /// the event fires only on an actual change.
        /// </summary>
        internal void UpdateCachedBulkAnswerQuestionsAvailability(MonitoringQuestion question, bool isAvailable)
        {
            if (_bulkAnswerQuestionsAvailability.ContainsKey(question.MonitoringQuestionInternalId) && _bulkAnswerQuestionsAvailability[question.MonitoringQuestionInternalId] != isAvailable)
            {
                _bulkAnswerQuestionsAvailability[question.MonitoringQuestionInternalId] = isAvailable;
                this.RaiseQuestionIsAvailableForBulkAnswerChanged(question, isAvailable);
            }
        }

        /// <summary>
        /// Reading the lazy value builds the proxy on first access, and that also sets
        /// _isInitTemporary.
        /// </summary>
        internal EditableMonitoringAnswerStorageProxy GetMonitoringEditableAnswerStorageProxy()
        {
            return _editableMonitoringAnswerStorageProxy.Value;
        }

        internal MonitoringAnswerRepository GetMonitoringAnswerRepository()
        {
            return _monitoringAnswerRepository.Value;
        }

        internal MonitoringConfigurationRepository GetMonitoringConfigurationRepository()
        {
            return _monitoringConfigurationRepository.Value;
        }

        #endregion Internal methods

        #region Private methods

        /// <summary>
        /// Copies the header columns shared by both query shapes. Missing MonitoringId, sales team
        /// and user become 0, while the other ids and dates stay nullable.
        /// </summary>
        private void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow)
        {
            this.MonitoringId = dataReaderRow.GetIntValue("MonitoringId").GetValueOrDefault();
            this.MonitoringSalesTeamId = dataReaderRow.GetIntValue("MonitoringSalesTeam").GetValueOrDefault();
            this.ProductGroupId = dataReaderRow.GetIntValue("ProductGroupId");
            this.CampaignId = dataReaderRow.GetIntValue("CampaignId");
            this.AnsweredDate = dataReaderRow.GetDateTimeValue("AnsweredDate");
            // Null when no answer row matched, which marks the answer as not saved yet.
            // MarkForDigitalMerchandising and Print rely on this.
            this.MonitoringAnswerInternalId = dataReaderRow.GetIntValue("MonitoringAnswerInternalId");
            this.UserId = dataReaderRow.GetIntValue("UserId").GetValueOrDefault();
            // A null MTDFlags becomes an empty flag set, so every mask test returns false.
            this.AsMonitoringAnswer.Flags = new Flags(dataReaderRow.GetIntValue("MTDFlags").GetValueOrDefault());
            // Must follow the Flags assignment above, because it tests the new flags.
            this.AreAvailableAdditionalProducts = this.AsMonitoringAnswer.Flags.IsSet(ProdutsCanBeExtended);
        }

        /// <summary>
        /// The null check means questions change silently when no one has subscribed.
        /// </summary>
        private void RaiseQuestionIsAvailableForBulkAnswerChanged(MonitoringQuestion childQuestion, bool isAvailable)
        {
            if (QuestionAvailabilityForBulkAnswerChanged != null)
                QuestionAvailabilityForBulkAnswerChanged(this, new MonitoringQuestionAvailabilityChangedEventArgs(childQuestion, isAvailable));
        }

        /// <summary>
        /// Uses the customer's data for the definition's sales team, so both lazies are forced
        /// here. In any other assortment mode AssortmentBanner is left unchanged.
        /// </summary>
        private void SetAssortmentBanner()
        {
            if (Configuration.AssortmentMode == AssortmentMode.BrandHierarchy || Configuration.AssortmentMode == AssortmentMode.AssortmentProductHierarchy || Configuration.AssortmentMode == AssortmentMode.ProductHierarchy)
            {
                //pokud existuje definice banneru, vratime definici. Jinak vracime vzdy novou instanci.
                AssortmentBanner = _customer.Value.GetSTData(MonitoringDefinition.SalesTeam).AssortmentBanner;
            }
        }

        /// <summary>
        /// Maps Codelist1 to Codelist12 one-to-one to the ProductCodelist item ids. Any other
        /// hierarchy type falls through the switch and returns null.
        /// </summary>
        private int? ConvertDefaultHierarchyTypeToCodelistItemType(MonitoringDefaultHierarchyType defaultHierarchyType)
        {
            int? codelistItemType = null;

            switch (defaultHierarchyType)
            {
                case MonitoringDefaultHierarchyType.Codelist1:
                    codelistItemType = (int)CodelistItemId.ProductCodelist1;
                    break;
                case MonitoringDefaultHierarchyType.Codelist2:
                    codelistItemType = (int)CodelistItemId.ProductCodelist2;
                    break;
                case MonitoringDefaultHierarchyType.Codelist3:
                    codelistItemType = (int)CodelistItemId.ProductCodelist3;
                    break;
                case MonitoringDefaultHierarchyType.Codelist4:
                    codelistItemType = (int)CodelistItemId.ProductCodelist4;
                    break;
                case MonitoringDefaultHierarchyType.Codelist5:
                    codelistItemType = (int)CodelistItemId.ProductCodelist5;
                    break;
                case MonitoringDefaultHierarchyType.Codelist6:
                    codelistItemType = (int)CodelistItemId.ProductCodelist6;
                    break;
                case MonitoringDefaultHierarchyType.Codelist7:
                    codelistItemType = (int)CodelistItemId.ProductCodelist7;
                    break;
                case MonitoringDefaultHierarchyType.Codelist8:
                    codelistItemType = (int)CodelistItemId.ProductCodelist8;
                    break;
                case MonitoringDefaultHierarchyType.Codelist9:
                    codelistItemType = (int)CodelistItemId.ProductCodelist9;
                    break;
                case MonitoringDefaultHierarchyType.Codelist10:
                    codelistItemType = (int)CodelistItemId.ProductCodelist10;
                    break;
                case MonitoringDefaultHierarchyType.Codelist11:
                    codelistItemType = (int)CodelistItemId.ProductCodelist11;
                    break;
                case MonitoringDefaultHierarchyType.Codelist12:
                    codelistItemType = (int)CodelistItemId.ProductCodelist12;
                    break;
            }

            // Null here makes the codelist collection factory return null instead of a collection.
            return codelistItemType;
        }

        /// <summary>
        /// AfterSaved is raised only when a subscriber is attached.
        /// </summary>
        private void OnAfterSaved()
        {
            if (AfterSaved != null)
                AfterSaved(this, EventArgs.Empty);
        }

        #endregion Private methods
   }
}
