/*
 * Loads one stored monitoring answer by its id with a single query that joins the answer row to
 * its definition and appointment. The row is copied into the explicitly implemented
 * IMonitoringAnswerInternal properties, which hold the data; the public and internal properties
 * read and write them through AsMonitoringAnswer. Every dependent object (definition, storage
 * proxy, product, scene, category, brand and codelist collections, activity, repositories) is a
 * Lazy built on first access, and most of them receive this instance. The first access to the
 * storage proxy sets _isInitTemporary. That flag is passed to the target-exception counts and
 * decides whether Edit reinitializes the temporary tables. Edit must run before SaveDigitalData,
 * because only Edit sets _openEdit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Configurations;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Infrastructure.Printing;
using Ixritec.BusinessLayer.Monitorings.MonitoringQuestionExpressionParser;
using Ixritec.BusinessLayer.Monitorings.Repository;
using Ixritec.BusinessLayer.PrintTemplates;
using Ixritec.BusinessLayer.Products;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.Monitorings
{
    public class HistoricalMonitoringAnswer : IMonitoringAnswerInternal, IMonitoringAnswer
    {
        /// <summary>
        /// Both joins are left outer joins, so the answer row comes back even when its definition
        /// or appointment row is missing. In that case the MonitoringDef columns are null, and
        /// FillFieldsFromDataReader turns the non-nullable ones into 0. ActivityStartDate falls
        /// back to the answer's own MTA_DateTime when no appointment matches, for example when
        /// APP_ID is null.
        /// </summary>
        private const string MonitoringStatement = @"
         select MonitoringDef.MTD_ID as MonitoringId,
                MonitoringDef.MTD_Flags as MTDFlags,
                MonitoringDef.GRP_IDPrd as ProductGroupId,
                MonitoringDef.ST_ID as MonitoringSalesTeam,
                MonitoringDef.MA_ID as CampaignId,
                MonitoringAns.MTA_DateTime as AnsweredDate,
                MonitoringAns.MTA_AnsweredByUser as AnsweredByUser, 
                MonitoringAns.MTA_DigitallyProcessed as DigitallyProcessed,
                MonitoringAns.MTA_ID as MonitoringAnswerInternalId,
                MonitoringAns.APP_ID as ActivityId,
                coalesce(Appointment.APP_Start, MonitoringAns.MTA_DateTime) as ActivityStartDate,
                MonitoringAns.USR_ID as UserId,
                MonitoringAns.CUS_ID as CustomerId,
                MonitoringAns.AD_ID as ActiveDeploymentInternalId
         from MonitoringAns
              left outer join MonitoringDef 
                on MonitoringDef.MTD_ID = MonitoringAns.MTD_ID
              left outer join Appointment
                on Appointment.APP_ID = MonitoringAns.APP_ID
         where MonitoringAns.MTA_ID = @mtaid";

        private readonly Lazy<MonitoringDefinition> _monitoringDefinition;
        private readonly Lazy<HistoricalMonitoringAnswerStorageProxy> _historicalMonitoringAnswerStorageProxy;
        private readonly Lazy<HistoricalMonitoringProductCollection> _monitoringProducts;
        private readonly Lazy<MonitoringPrintingRepository> _monitoringPrintingRepository;
        private readonly Lazy<MonitoringSceneCollection> _monitoringScenes;
        private readonly Lazy<HistoricalMonitoringProductCategoryCollection> _monitoringProductCategories;
        private readonly Lazy<HistoricalMonitoringProductBrandCollection> _monitoringProductBrands;
        private readonly Lazy<HistoricalMonitoringProductCodelistCollection> _monitoringProductCodelist;
        /// <summary>
        /// A new Guid for each instance, exposed only through
        /// IMonitoringAnswerInternal.TemporaryAnswerInternalId.
        /// </summary>
        private readonly Guid _temporaryAnswerInternalId;
        private readonly Lazy<CustomerActivity> _activity;
        private readonly Lazy<MonitoringAnswerRepository> _monitoringAnswerRepository;
        private readonly Lazy<MonitoringConfigurationRepository> _monitoringConfigurationRepository;
        private readonly Lazy<MonitoringProductRepository> _monitoringProductRepository;
        /// <summary>
        /// Not readonly because FillFieldsFromDataReader assigns it. It stays null when the
        /// answering user did not exist at load time, and then User returns null.
        /// </summary>
        private Lazy<User> _user;
        /// <summary>
        /// Becomes true only inside the storage proxy's Lazy factory, after the proxy has been
        /// built.
        /// </summary>
        private bool _isInitTemporary;
        /// <summary>
        /// Set only by Edit. SaveDigitalData requires it, and IMonitoringAnswerInternal.IsOpenEdit
        /// exposes it.
        /// </summary>
        private bool _openEdit;
        private readonly ExpressionParserRepository _expressionParserRepository;

        /// <summary>
        /// customer may be null. In that case the Customer is built from the row's CustomerId, or
        /// left null when that column is null.
        /// </summary>
        internal HistoricalMonitoringAnswer(Customer customer, int answerId)
        {
            var database = DatabaseContext.Current.Database;
            _temporaryAnswerInternalId = Guid.NewGuid();

            using (
                DbDataReaderRow dataReaderRow = database.ExecuteQueryTopOne(MonitoringStatement, true,
                    new DbIntParameter("mtaid", answerId)))
            {
                // No answer row with that MTA_ID exists.
                if (dataReaderRow == null)
                    throw new RecordNotFoundException();

                // The fields must be filled before any Lazy below runs, because their factories
                // read MonitoringId, Customer, User and ActivityId. The factories are only
                // captured here, not run.
                FillFieldsFromDataReader(dataReaderRow, customer);
            }

            // Built from the loaded MonitoringId, which is 0 when the definition row was missing.
            _monitoringDefinition = new Lazy<MonitoringDefinition>(
                () => new MonitoringDefinition(AsMonitoringAnswer.MonitoringId, AsMonitoringAnswer.Customer, User));
            _historicalMonitoringAnswerStorageProxy = new Lazy<HistoricalMonitoringAnswerStorageProxy>(() =>
            {
                // The default hierarchy comes from the configuration of the answering User, which
                // may be null.
                var configuration = new Configurations.Configuration(User);

                MonitoringDefaultHierarchyType defaultMonitoringHierarchy = configuration.DefaultMonitoringHierarchyType;

                var result = new HistoricalMonitoringAnswerStorageProxy(this, defaultMonitoringHierarchy);

                // The flag is set after the proxy exists, so Edit and GetTargetExceptionCount only
                // see true once something has asked for the proxy.
                _isInitTemporary = true;

                return result;
            });

            _monitoringProducts = new Lazy<HistoricalMonitoringProductCollection>(() => new HistoricalMonitoringProductCollection(this));

            _monitoringPrintingRepository = new Lazy<MonitoringPrintingRepository>(() => new MonitoringPrintingRepository());
            _monitoringScenes = new Lazy<MonitoringSceneCollection>(() => new MonitoringSceneCollection(this));
            _monitoringProductCategories = new Lazy<HistoricalMonitoringProductCategoryCollection>(() => new HistoricalMonitoringProductCategoryCollection(this, true));
            _monitoringProductBrands = new Lazy<HistoricalMonitoringProductBrandCollection>(() => new HistoricalMonitoringProductBrandCollection(this, true));
            // The codelist collection receives a codelist item type derived from the configured
            // default hierarchy. The type is null when that hierarchy is not one of Codelist1 to
            // Codelist12.
            _monitoringProductCodelist = new Lazy<HistoricalMonitoringProductCodelistCollection>(() =>
            {
                var configuration = new Configurations.Configuration(User);

                MonitoringDefaultHierarchyType defaultMonitoringHierarchy = configuration.DefaultMonitoringHierarchyType;
                int? defaultMonitoringHierarchyCodelistItemType = ConvertDefaultHierarchyTypeToCodeistItemType(defaultMonitoringHierarchy);

                return new HistoricalMonitoringProductCodelistCollection(this, defaultMonitoringHierarchyCodelistItemType);
            }
            );

            _activity = new Lazy<CustomerActivity>(() =>
            {
                // An answer without an appointment has no activity, so Activity returns null.
                if (ActivityId == null)
                    return null;
                else
                    return new CustomerActivity(ActivityId.Value);
            });

            _monitoringAnswerRepository = new Lazy<MonitoringAnswerRepository>(() => new MonitoringAnswerRepository(this));
            _monitoringConfigurationRepository = new Lazy<MonitoringConfigurationRepository>(() => new MonitoringConfigurationRepository(this));

            _monitoringProductRepository = new Lazy<MonitoringProductRepository>(() => new MonitoringProductRepository(this));
            // This is the only dependency created eagerly rather than on first use.
            _expressionParserRepository = new ExpressionParserRepository();
        }

        public HistoricalMonitoringProductCollection MonitoringProducts
        {
            get { return _monitoringProducts.Value; }
        }

        public MonitoringDefinition MonitoringDefinition
        {
            get { return _monitoringDefinition.Value; }
        }

        public int? MonitoringAnswerInternalId { get { return AsMonitoringAnswer.MonitoringAnswerInternalId; } internal set { AsMonitoringAnswer.MonitoringAnswerInternalId = value; } }
        public DateTime? AnsweredDate { get { return AsMonitoringAnswer.AnsweredDate; } internal set { AsMonitoringAnswer.AnsweredDate = value; } }

        /// <summary>
        /// Returns null when the user did not exist at load time, because _user is then null rather
        /// than an empty Lazy.
        /// </summary>
        public User User
        {
            get
            {
                User result = null;

                if (_user != null)
                    result = _user.Value;

                return result;
            }
        }

        /// <summary>
        /// This answer type always reports itself as read-only.
        /// </summary>
        public bool IsReadOnly { get { return true; } }

        public Customer Customer { get { return AsMonitoringAnswer.Customer; } internal set { AsMonitoringAnswer.Customer = value; } }
        public MonitoringSceneCollection MonitoringScenes { get { return _monitoringScenes.Value; } }
        public HistoricalMonitoringProductCategoryCollection MonitoringProductCategories { get { return _monitoringProductCategories.Value; } }
        public HistoricalMonitoringProductBrandCollection MonitoringProductBrands { get { return _monitoringProductBrands.Value; } }
        public HistoricalMonitoringProductCodelistCollection MonitoringProductCodelist { get { return _monitoringProductCodelist.Value; } }

        public DigitalProcessStatus DigitalProcessStatus
        {
            // Not cached here; each read asks the answer repository again.
            get { return _monitoringAnswerRepository.Value.GetDigitalProcessStatus(); }
        }

        ExpressionParserRepository IMonitoringAnswerInternal.ExpressionParserRepository { get { return _expressionParserRepository; } }

        public CustomerActivity Activity { get { return _activity.Value; } }

        /// <summary>
        /// These explicit interface auto-properties are the actual storage for the loaded values.
        /// The same-named properties below only forward to them through AsMonitoringAnswer.
        /// </summary>
        int? IMonitoringAnswerInternal.MonitoringAnswerInternalId { get; set; }

        DateTime? IMonitoringAnswerInternal.AnsweredDate { get; set; }
        int IMonitoringAnswerInternal.MonitoringId { get; set; }
        /// <summary>
        /// Set once from the row's AD_ID column, and may be null.
        /// </summary>
        public int? ActiveDeploymentInternalId { get; private set; }
        int IMonitoringAnswerInternal.MonitoringSalesTeamId { get; set; }
        Customer IMonitoringAnswerInternal.Customer { get; set; }
        Flags IMonitoringAnswerInternal.Flags { get; set; }
        int? IMonitoringAnswerInternal.ProductGroupId { get; set; }
        int? IMonitoringAnswerInternal.CampaignId { get; set; }
        int? IMonitoringAnswerInternal.ActivityId { get; set; }
        DateTime? IMonitoringAnswerInternal.ActivityStartDate { get; set; }
        int IMonitoringAnswerInternal.UserId { get; set; }
        Guid IMonitoringAnswerInternal.TemporaryAnswerInternalId { get { return _temporaryAnswerInternalId; } }
        bool IMonitoringAnswerInternal.IsOpenEdit { get { return _openEdit; } }
        /// <summary>
        /// Returns the same Guid as _temporaryAnswerInternalId, read through the interface.
        /// </summary>
        internal Guid TemporaryAnswerInternalId { get { return AsMonitoringAnswer.TemporaryAnswerInternalId; } }

        internal Infrastructure.Flags Flags { get { return AsMonitoringAnswer.Flags; } set { AsMonitoringAnswer.Flags = value; } }

        internal int? ProductGroupId { get { return AsMonitoringAnswer.ProductGroupId; } set { AsMonitoringAnswer.ProductGroupId = value; } }

        internal int? CampaignId { get { return AsMonitoringAnswer.CampaignId; } set { AsMonitoringAnswer.CampaignId = value; } }

        internal int MonitoringId { get { return AsMonitoringAnswer.MonitoringId; } set { AsMonitoringAnswer.MonitoringId = value; } }

        internal int MonitoringSalesTeamId { get { return AsMonitoringAnswer.MonitoringSalesTeamId; } set { AsMonitoringAnswer.MonitoringSalesTeamId = value; } }

        internal int? ActivityId { get { return AsMonitoringAnswer.ActivityId; } set { AsMonitoringAnswer.ActivityId = value; } }

        internal DateTime? ActivityStartDate { get { return AsMonitoringAnswer.ActivityStartDate; } set { AsMonitoringAnswer.ActivityStartDate = value; } }

        internal int UserId { get { return AsMonitoringAnswer.UserId; } set { AsMonitoringAnswer.UserId = value; } }

        /// <summary>
        /// Returns this typed as the interface, which makes the explicitly implemented members
        /// reachable from inside the class.
        /// </summary>
        internal IMonitoringAnswerInternal AsMonitoringAnswer { get { return this; } }

        public int GetTargetExceptionCount(FacingsMonitoringQuestion question)
        {
            // Passes whether the storage proxy has been created, so the repository knows the state
            // of the temporary data. The three overloads below do the same for the other question
            // kinds.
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

        public int GetMonitoredProductsCount()
        {
            // The product repository is created on first use and receives this answer.
            return _monitoringProductRepository.Value.GetMonitoredProductsCount(this);
        }

        public void SaveDigitalData()
        {
            // Edit must have opened the answer first; otherwise the call fails.
            if (!_openEdit)
                throw new InvalidOperationException();

            // Reading DigitalProcessStatus queries the repository. An answer whose digital
            // processing is Completed can no longer be saved.
            if (DigitalProcessStatus.Equals(DigitalProcessStatus.Completed))
                throw new InvalidOperationException();

            if (_activity != null)
            {
                // Reading MonitoringScenes and the proxy may create both. The activity value is
                // null when the answer has no ActivityId.
                GetMonitoringReadOnlyAnswerStorageProxy().SaveDigitalData(MonitoringScenes, _activity.Value);
            }
        }

        public void ReloadDigitalData()
        {
            // This may be the first access to the proxy, which also sets _isInitTemporary.
            GetMonitoringReadOnlyAnswerStorageProxy().ReloadAutomaticAnswers();
        }

        public PrintFile Print(MonitoringPrintTemplate printTemplate, PrintEngineExportType printEngineExportType)
        {
            // The answer is saved through the printing repository before the print engine runs,
            // and the engine is given only the answer id as the MonitoringInternalID parameter.
            // .Value assumes the id loaded from MTA_ID is present.
            _monitoringPrintingRepository.Value.Save(this);

            return new PrintFile(
                BusinessLayerStateInternal.Instance.PrintEngine.Print(printTemplate, printEngineExportType,
                    new PrintEngineParameter("MonitoringInternalID", MonitoringAnswerInternalId.Value)), printTemplate,
                printEngineExportType, Customer);
        }

        public void Edit()
        {
            // Opening happens at most once per instance, and never when the definition is in
            // preview mode.
            if (!_openEdit && !MonitoringDefinition.PreviewMode)
            {
                // The flag is set before the temporary tables are reset and the answer is
                // inserted. If either step throws, later Edit calls do nothing.
                _openEdit = true;

                // Si no empieza temporal no hace falta reiniciar las tablas temporales
                if (_isInitTemporary)
                    GetMonitoringReadOnlyAnswerStorageProxy().InitTemporaryTable(false);

                // Runs on every successful open, whether or not the temporary tables were reset.
                _monitoringAnswerRepository.Value.InsertNewAnswer(this);
            }
        }

        public void SwitchActualConfigurationToDefaultConfiguration()
        {
            // Forwards to the configuration repository, which is created on first use.
            _monitoringConfigurationRepository.Value.SwitchUsedConfigurationToDefaultConfiguration();
        }

        public bool GetQuestionIsAvailableForMonitoringProduct(MonitoringQuestion question, Product product)
        {
            // A question with no SuperId is always available. Only dependent questions have their
            // Condition evaluated by the storage proxy for this product.
            bool result = true;

            if (question.SuperId != null)
            {
                result = GetMonitoringReadOnlyAnswerStorageProxy().GetQuestionIsAvailableForMonitoringProduct(question.MonitoringQuestionInternalId, question.Condition, product.ProductInternalId);
            }

            return result;
        }

        public List<int> GetQuestionIsAvailableForMonitoringProducts(MonitoringQuestion question, IEnumerable<Product> products = null)
        {
            // Stays null when the question has no SuperId, so callers get null rather than an
            // empty list. A null products argument is passed on to the proxy as null.
            List<int> result = null;

            if (question.SuperId != null)
            {
                result = GetMonitoringReadOnlyAnswerStorageProxy().GetQuestionIsAvailableForMonitoringProducts(question.MonitoringQuestionInternalId, question.Condition, products?.Select(x => x.ProductInternalId));
            }

            return result;
        }

        public CustomMonitoringExtensions GetCustomMonitoringExtensions()
        {
            // A new instance is built on each call and receives this answer.
            return new CustomMonitoringExtensions(this);
        }

        /// <summary>
        /// GetMonitoringReadOnlyAnswerStorageProxy
        /// </summary>
        internal HistoricalMonitoringAnswerStorageProxy GetMonitoringReadOnlyAnswerStorageProxy()
        {
            // The first call creates the proxy and sets _isInitTemporary as a side effect.
            return _historicalMonitoringAnswerStorageProxy.Value;
        }

        /// <summary>
        /// GetMonitoringAnswerRepository
        /// </summary>
        internal MonitoringAnswerRepository GetMonitoringAnswerRepository()
        {
            return _monitoringAnswerRepository.Value;
        }

        /// <summary>
        /// GetMonitoringConfigurationRepository
        /// </summary>
        internal MonitoringConfigurationRepository GetMonitoringConfigurationRepository()
        {
            return _monitoringConfigurationRepository.Value;
        }

        /// <summary>
        /// Maps each CodelistN hierarchy to the matching product codelist item id; for example,
        /// Codelist3 gives (int)CodelistItemId.ProductCodelist3. Any other hierarchy type falls
        /// through the switch and gives null.
        /// </summary>
        private int? ConvertDefaultHierarchyTypeToCodeistItemType(MonitoringDefaultHierarchyType defaultHierarchyType)
        {
            int? result = null;
            switch (defaultHierarchyType)
            {
                case MonitoringDefaultHierarchyType.Codelist1:
                    result = (int)CodelistItemId.ProductCodelist1;
                    break;
                case MonitoringDefaultHierarchyType.Codelist2:
                    result = (int)CodelistItemId.ProductCodelist2;
                    break;
                case MonitoringDefaultHierarchyType.Codelist3:
                    result = (int)CodelistItemId.ProductCodelist3;
                    break;
                case MonitoringDefaultHierarchyType.Codelist4:
                    result = (int)CodelistItemId.ProductCodelist4;
                    break;
                case MonitoringDefaultHierarchyType.Codelist5:
                    result = (int)CodelistItemId.ProductCodelist5;
                    break;
                case MonitoringDefaultHierarchyType.Codelist6:
                    result = (int)CodelistItemId.ProductCodelist6;
                    break;
                case MonitoringDefaultHierarchyType.Codelist7:
                    result = (int)CodelistItemId.ProductCodelist7;
                    break;
                case MonitoringDefaultHierarchyType.Codelist8:
                    result = (int)CodelistItemId.ProductCodelist8;
                    break;
                case MonitoringDefaultHierarchyType.Codelist9:
                    result = (int)CodelistItemId.ProductCodelist9;
                    break;
                case MonitoringDefaultHierarchyType.Codelist10:
                    result = (int)CodelistItemId.ProductCodelist10;
                    break;
                case MonitoringDefaultHierarchyType.Codelist11:
                    result = (int)CodelistItemId.ProductCodelist11;
                    break;
                case MonitoringDefaultHierarchyType.Codelist12:
                    result = (int)CodelistItemId.ProductCodelist12;
                    break;
            }
            return result;
        }

        void IMonitoringAnswerInternal.SetListedProductsForMonitorings(bool clearCache)
        {
            // Inserts listed products for this answer's customer and the definition's sales team,
            // with null as the third argument. Customer must not be null here.
            BusinessLayer.Infrastructure.Database.AdditionalObjects.Tables.ListedProducts.
                InsertListedProductsForMonitorings
                (Customer.CustomerInternalId, MonitoringDefinition.SalesTeamInternalId, null);
        }

        MonitoringConfigurationRepository IMonitoringAnswerInternal.GetMonitoringConfigurationRepository()
        {
            return GetMonitoringConfigurationRepository();
        }

        /// <summary>
        /// ActualConfigurationXml
        /// </summary>
        public string ActualConfigurationXml
        {
            // Reading this may create the configuration repository.
            get { return _monitoringConfigurationRepository.Value.ConfigurationXml; }
        }

        /// <summary>
        /// DefaultConfigurationXml
        /// </summary>
        public string DefaultConfigurationXml
        {
            get { return _monitoringConfigurationRepository.Value.DefaultConfigurationXml; }
        }

        /// <summary>
        /// ValidateConfigurationAndCustomization
        /// </summary>
        public MonitoringConfigurationAndCustomizationError ValidateConfigurationAndCustomization()
        {
            // The result comes directly from the configuration repository's check.
            return _monitoringConfigurationRepository.Value.CheckConfigurationAndCustomizationValidation();
        }

        private void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow, Customer customer)
        {
            // Non-nullable ids read as 0 when the column is null, for example when the definition
            // row was missing. The nullable ids keep null.
            MonitoringId = dataReaderRow.GetIntValue("MonitoringId").GetValueOrDefault();
            MonitoringSalesTeamId = dataReaderRow.GetIntValue("MonitoringSalesTeam").GetValueOrDefault();
            ProductGroupId = dataReaderRow.GetIntValue("ProductGroupId");
            CampaignId = dataReaderRow.GetIntValue("CampaignId");
            AnsweredDate = dataReaderRow.GetDateTimeValue("AnsweredDate");
            MonitoringAnswerInternalId = dataReaderRow.GetIntValue("MonitoringAnswerInternalId");
            UserId = dataReaderRow.GetIntValue("UserId").GetValueOrDefault();
            ActivityId = dataReaderRow.GetIntValue("ActivityId");
            ActivityStartDate = dataReaderRow.GetDateTimeValue("ActivityStartDate");

            // The flags come from the definition's MTD_Flags and are 0 when no definition row
            // matched.
            AsMonitoringAnswer.Flags = new Flags(dataReaderRow.GetIntValue("MTDFlags").GetValueOrDefault());

            // Whether the user exists is checked now, but the User object is built only on first
            // access to the User property.
            _user = User.CheckIfExists(AsMonitoringAnswer.UserId)
                ? new Lazy<User>(() => new User(AsMonitoringAnswer.UserId))
                : null;

            var customerId = dataReaderRow.GetIntValue("CustomerId");

            // A customer passed to the constructor takes precedence over the row's CustomerId
            // column.
            AsMonitoringAnswer.Customer = customer ?? (customerId != null
                ? new Customer(customerId.Value)
                : null);

            ActiveDeploymentInternalId = dataReaderRow.GetIntValue("ActiveDeploymentInternalId");
        }

        /// <summary>
        /// Get all campaigns number of targeted
        /// </summary>
        public MonitoringStatistics MonitoringStatistics
        {
            // A new statistics object is built on every read and receives this answer.
            get { return new MonitoringStatistics(this); }
        }
    }
}
