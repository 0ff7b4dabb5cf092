/*
 * Holds the business layer's process-wide state. A single instance is created lazily, and static
 * references to the dispatcher, print engine, external pricing and logger are filled in by Start.
 * Start also builds the database context from a connection and key, then creates and empties the
 * working tables the layer uses, clearing extra caches on UWP; StartLiveTiles does only the
 * context setup. ClearCache empties the same caches, scratch tables and views again later,
 * DropStructures removes three table groups, and Stop disposes the database. The printing
 * connection string and a fixed list of SQL statements handed to every Database built here are
 * derived in this class too.
 */
using System.ComponentModel;

namespace Ixritec.BusinessLayer
{
    using System;
    using System.IO;
    using System.Reflection;
    using Infrastructure;
    using Infrastructure.Database.DbWrappers;
    using Infrastructure.Database.AdditionalObjects.Tables;
    using DalleZo.Core.Implementations.Logging;
    using Codelists;
    using Configurations;
    using StoreRatings.Repository;
    using Documents.Orders.Repository;
    using Customers.Repository;
    using Monitorings.Repository;
    using Recommendations.Repository;
    using Infrastructure.Pricing;
    using Infrastructure.Printing;
    using System.Linq;
    using Customers;
    using Documents.Orders;

    /// <summary>
    /// Reached only through Instance. The instance fields are fixed lists of tables this state
    /// clears. The services sit in static fields, so every caller shares one set.
    /// </summary>
    internal class BusinessLayerStateInternal
    {
        /// <summary>
        /// These service references are static, so they persist across Start calls and stay null
        /// until Start assigns them. Their getters return them unchanged.
        /// </summary>
        private static IDispatcher _dispatcher;
        private static IPrintEngine _printEngine;
        private static IExternalPricing _externalPricing;
        /// <summary>
        /// Start sets the logger and DropStructures(Database, Logger) replaces it. While it is
        /// null, Log and LogWarning write nothing; that is the case in a process that has only run
        /// StartLiveTiles.
        /// </summary>
        private static Logger _logger;
        /// <summary>
        /// Set on the first read of Instance and kept for the life of the process.
        /// </summary>
        private static BusinessLayerStateInternal _instance;

        /// <summary>
        /// The thirty-two views emptied by ClearPrintingViews, which runs on every Start and every
        /// ClearCache. Adding a view to this array is enough to have it cleared on both paths.
        /// </summary>
        private readonly DbTable[] _printingViews;
        /// <summary>
        /// The ten modules whose ClearTemporaryTables runs in ClearCache. Start does not clear
        /// them.
        /// </summary>
        private readonly ModuleWithTemporary[] _temporaryModules;
        /// <summary>
        /// Ten tables emptied through ClearEditableTable, either completely or for one activity.
        /// The second constructor argument is true for the first three entries and false for the
        /// other seven.
        /// </summary>
        private readonly EditableTable[] _editableTables;

        /// <summary>
        /// The constructor is private, so Instance is the only way to obtain the state. The three
        /// arrays are built once here and never change afterwards. Editing these lists changes what
        /// Start, ClearCache and ClearEditableTable touch.
        /// </summary>
        private BusinessLayerStateInternal()
        {
            // Clear runs over the views in the order they appear in this array.
            _printingViews = new DbTable[]
            {
                new DbTable("PrintingOrdersView"),
                new DbTable("PrintingOrdersItemsView"),
                new DbTable("PrintingOrdersVatRatesView"),
                new DbTable("PrintingOrderPartnerInfoView"),
                new DbTable("PrintingOrderTabPaymentTermView"),
                new DbTable("PrintingOrderItemComboMembersView"),
                new DbTable("PrintingOrderItemDeliveryDatesView"),
                new DbTable("PrintingAppliedDiscountsView"),
                new DbTable("PrintingCompensationsView"),
                new DbTable("PrintingCompensationsItemsView"),
                new DbTable("PrintingMonitoringsView"),
                new DbTable("PrintingMonitoringAnswersView"),
                new DbTable("PrintingBookingSheetOrderHeaderView"),
                new DbTable("PrintingBookingSheetGroupsView"), 
                new DbTable("PrintingBookingSheetProductsView"),
                new DbTable("PrintingBookingSheetProductDeliveryDatesView"),
                new DbTable("PrintingPaymentHeaderView"),
                new DbTable("PrintingPaymentTypesView"),
                new DbTable("PrintingPaymentItemsView"),
                new DbTable("PrintingPaymentTaxesView"),
                new DbTable("PrintingReceivablePaymentsView"),
                new DbTable("PrintingReceivablePaymentItemsView"),
                new DbTable("PrintingReceivablesView"),
                new DbTable("PrintingCashRegistersView"),
                new DbTable("PrintingCashRegisterItemsView"),
                new DbTable("PrintingCashRegisterItemBankNoteView"),
                new DbTable("PrintingDepositsView"),
                new DbTable("PrintingStockMovesView"),
                new DbTable("PrintingStockMoveItemsView"),
                new DbTable("PrintingPosAuditsView"),
                new DbTable("PrintingPosAuditItemsView"),
                new DbTable("PrintingDocumentBatchesView"),
            };

            // Every entry derives from ModuleWithTemporary. ClearTemporaryTables calls each one's
            // ClearTemporaryTables in this order.
            _temporaryModules = new ModuleWithTemporary[]
            {
                new TemporaryOrder(), 
                new TemporaryCompensation(), 
                new TemporaryGenInfo(),
                new TemporaryCostCenter(), 
                new TemporaryForm(), 
                new TemporaryMonitoring(), 
                new TemporaryReceivablePayment(), 
                new TemporaryMessage(),
                new TemporaryBookingSheetOrder(),
                new TemporaryActivity()
            };

            // DeleteForActivity and Delete both run over all ten entries, so a table listed here
            // is part of every editable-cache clear.
            _editableTables = new EditableTable[]
            {
                new EditableTable("EditableFormAnswers", true),
                new EditableTable("EditableLocationAnswers", true),
                new EditableTable("EditablePlanograms", true),
                new EditableTable("EditableOrderMailNotificationRecipients", false),
                new EditableTable("EditableBookingSheetOrderRecipients", false),
                new EditableTable("EditablePaymentEmailRecipients", false),
                new EditableTable("EditablePayments", false),
                new EditableTable("EditableDriversLogs", false),
                new EditableTable("EditableTaskDefinitions", false),
                new EditableTable("EditableDocuments", false)
            };
        }

        /// <summary>
        /// Start and StartLiveTiles set this only as their last step, and Stop resets it. No method
        /// in this class checks it, so calling Start a second time simply rebuilds the context and
        /// tables.
        /// </summary>
        public bool IsStarted { get; internal set; }

        /// <summary>
        /// Creates the instance on first access and returns that same object on every later call.
        /// </summary>
        internal static BusinessLayerStateInternal Instance
        {
            get
            {
                if (BusinessLayerStateInternal._instance == null)
                {
                    BusinessLayerStateInternal._instance = new BusinessLayerStateInternal();
                }

                return BusinessLayerStateInternal._instance;
            }
        }

        /// <summary>
        /// Write-only. Each assignment replaces the static GeographicCoordinatesContext.Current
        /// with a new context that wraps the provider, so the provider is read back through that
        /// context.
        /// </summary>
        internal IGeographicCoordinatesProvider GeographicCoordinatesProvider
        {
            set { GeographicCoordinatesContext.Current = new GeographicCoordinatesContext(value); }
        }

        internal IDispatcher Dispatcher
        {
            get { return _dispatcher; }
        }

        internal IPrintEngine PrintEngine
        {
            get { return _printEngine; }
        }

        internal IExternalPricing ExternalPricing
        {
            get { return _externalPricing; }
        }

        internal Logger Logger
        {
            get { return _logger; }
        }

        /// <summary>
        /// Assigned only in Start. It selects the UWP branch there and the "aes256:" key prefix in
        /// PrintingConnectionString. If only StartLiveTiles has run, it keeps the enum's default
        /// value.
        /// </summary>
        internal PlatformType PlatformType { get; private set; }

        /// <summary>
        /// The order matters: services, then the database context, then the table work, then
        /// IsStarted. Both connection and key go into the new Database, together with the
        /// single-thread check and the statement list from GetStatementExceptions. pathToDatabase
        /// is kept only on the context, where PrintingConnectionString reads it.
        /// </summary>
        public void Start(string pathToDatabase, DalleZo.Core.Interfaces.Database.IDbConnection connection, string key, IGeographicCoordinatesProvider geographicCoordinatesProvider,
            IDispatcher dispatcher, IPrintEngine printEngine, IExternalPricing externalPricing, Logger logger, Func<bool> checkSingleThreadAccessToDbFunc, PlatformType platformType)
        {
            // A null provider leaves whatever coordinates context was set before. The four
            // services below are overwritten even when the argument passed is null.
            if (geographicCoordinatesProvider != null)
            {
                this.GeographicCoordinatesProvider = geographicCoordinatesProvider;
            }

            _dispatcher = dispatcher;
            _printEngine = printEngine;
            _externalPricing = externalPricing;
            _logger = logger;
            // Set before the branch below, which reads it.
            this.PlatformType = platformType;

            // A fresh DatabaseContext replaces any previous one, and the new Database is attached
            // to it. Disposing an earlier Database is left to Stop. The table helpers that follow
            // take no database argument and all run after this assignment.
            DatabaseContext.Current = new DatabaseContext();
            DatabaseContext.Current.Database = new Database(connection, key, checkSingleThreadAccessToDbFunc, GetStatementExceptions());
            DatabaseContext.Current.PathToDatabase = pathToDatabase;

            if (this.PlatformType == PlatformType.UWP)
            {
                // this will just open file without trying to sync it with OneDrive
                using (DatabaseContext.Current.Database.ExecuteQuery("PRAGMA busy_timeout = 10000", false))
                {
                }

                // On UWP the label, configuration and repository caches are emptied at startup. On
                // other platforms Start leaves them alone, and only ClearCache empties them.
                CustomLabelLoader.ClearLabels();
                CustomFieldLabelLoader.ClearLabels();
                Configurations.Configuration.ClearConfigurations();
                CustomerConfigurationRepository.ClearInitCache();
                StoreRatingConfigurationRepository.ClearCache();
                RecommendationConfigurationRepository.ClearCache();
                OrderConfigurationRepository.ClearCache();
                MonitoringConfigurationRepository.ClearCache();
                // Both branches create the listed-products tables first. UWP then calls
                // ClearInsertListedProducts, while the other branch calls
                // ClearListedProducts(true).
                ListedProducts.CreateListedProductsTables();
                ListedProducts.ClearInsertListedProducts();
            }
            else
            {
                ListedProducts.CreateListedProductsTables();
                ListedProducts.ClearListedProducts(true);
            }

            // Each Start gets a new cost-centers context, and so does StartLiveTiles.
            CostCentersContext.Current = new CostCentersContext();

            // Restricted products, minimum-must-list products and the temporary assortment all
            // follow the same create-then-clear pattern. Start passes true to the clear methods
            // that take a flag, and ClearCache passes false.
            RestrictedProducts.CreateRestrictedProductsTables();
            RestrictedProducts.ClearRestrictedProducts(true);

            MinimumMustListProducts.CreateMinimumMustListProductsTables();
            MinimumMustListProducts.ClearMinimumMustListProducts(true);

            TemporaryAssortment.CreateTemporaryMonitoringTables();
            TemporaryAssortment.ClearTemporaryMonitoringTables();

            // The printing views are emptied here, but the temporary modules and editable tables
            // are not; ClearCache is the method that covers those.
            this.ClearPrintingViews();

            // If any step above throws, IsStarted stays false and the start notice is not logged.
            this.IsStarted = true;
            this.Log("Business layer started");
        }

        /// <summary>
        /// A reduced startup that sets up only the cost-centers and database contexts. It assigns
        /// no services and no PlatformType, and creates or clears no tables. The Log call below
        /// writes only if a logger is still held from an earlier Start.
        /// </summary>
        public void StartLiveTiles(string pathToDatabase, DalleZo.Core.Interfaces.Database.IDbConnection connection, string key, Func<bool> checkSingleThreadAccesToDbFunc)
        {
            CostCentersContext.Current = new CostCentersContext();

            DatabaseContext.Current = new DatabaseContext();
            // The database is built the same way as in Start, with the same statement list, so
            // queries behave identically on both startup paths.
            DatabaseContext.Current.Database = new Database(connection, key, checkSingleThreadAccesToDbFunc, GetStatementExceptions());
            DatabaseContext.Current.PathToDatabase = pathToDatabase;

            this.IsStarted = true;
            this.Log("Business layer started - LiveTiles");
        }

        /// <summary>
        /// Empties runtime state without rebuilding the database context. The clear methods that
        /// take a flag get false here, where Start passes true. Editable tables are cleared with no
        /// activity id, so all their rows go. The temporary modules, printing views and
        /// configuration repository caches are emptied as well.
        /// </summary>
        public void ClearCache()
        {
            ListedProducts.ClearListedProducts(false);
            RestrictedProducts.ClearRestrictedProducts(false);
            MinimumMustListProducts.ClearMinimumMustListProducts(false);
            TemporaryAssortment.ClearTemporaryMonitoringTables();
            this.ClearEditableTable();
            CustomLabelLoader.ClearLabels();
            CustomFieldLabelLoader.ClearLabels();
            Configurations.Configuration.ClearConfigurations();
            this.ClearTemporaryTables();
            this.ClearPrintingViews();
            CustomerConfigurationRepository.ClearInitCache();
            StoreRatingConfigurationRepository.ClearCache();
            RecommendationConfigurationRepository.ClearCache();
            OrderConfigurationRepository.ClearCache();
            MonitoringConfigurationRepository.ClearCache();
        }

        /// <summary>
        /// Drops the listed-products, restricted-products and minimum-must-list table groups, using
        /// whatever DatabaseContext.Current is at the moment.
        /// </summary>
        public void DropStructures()
        {
            ListedProducts.DropListedProductsTables();
            RestrictedProducts.DropRestrictedProductsTables();
            MinimumMustListProducts.DropMinimumMustListProductsTables();
        }

        /// <summary>
        /// Lets structures be dropped without calling Start. The given logger becomes the shared
        /// static logger, and a new context wraps the given database. PathToDatabase is left unset,
        /// so PrintingConnectionString reads a null path afterwards until Start runs again.
        /// </summary>
        public void DropStructures(Database database, Logger logger)
        {
            _logger = logger;
            DatabaseContext.Current = new DatabaseContext();
            DatabaseContext.Current.Database = database;

            this.DropStructures();
        }

        /// <summary>
        /// Disposes the current Database if a context and database exist, so calling Stop before
        /// Start does nothing but log. DatabaseContext.Current itself stays in place, still
        /// pointing to the disposed database, until the next Start or StartLiveTiles replaces it.
        /// </summary>
        public void Stop()
        {
            if (DatabaseContext.Current != null && DatabaseContext.Current.Database != null)
            {
                DatabaseContext.Current.Database.Dispose();
            }

            this.IsStarted = false;
            this.Log("Business layer stopped");
        }

        /// <summary>
        /// Runs the embedded creation script against the database passed in, not against
        /// DatabaseContext.Current. It can therefore run before Start.
        /// </summary>
        public void CreateDatabase(Database database)
        {
            // The whole script is read as one string and executed in a single ExecuteAsScript
            // call.
            var createScript = this.GetCreateScript();
            database.ExecuteAsScript(createScript, false);
        }

        /// <summary>
        /// Writes a notice only when a logger has been set.
        /// </summary>
        internal void Log(string message)
        {
            if (_logger != null)
            {
                // The async call's result is not awaited, so Log returns without waiting for the
                // write to finish.
                _logger.LogNoticeAsync(message);
            }
        }

        /// <summary>
        /// Works the same way as Log, at warning level, and likewise does not wait for the write.
        /// </summary>
        internal void LogWarning(string message)
        {
            if (_logger != null)
            {
                _logger.LogWarningAsync(message);
            }
        }

        /// <summary>
        /// The app must call startup even to synchonize or to close the sync session,
        /// that way doing the inserts and updates deferred and tables still editable.
        /// When close sync session DB code must clear the edit cache.
        /// </summary>
        internal void ClearEditableTable(int? activityInternalId = null)
        {
            // With an activity id, every editable table deletes only that activity's rows. With
            // null, every table is emptied completely; ClearCache uses this form.
            if (activityInternalId != null)
            {
                foreach (var table in this._editableTables)
                {
                    // The cast cannot fail here because the null case was excluded above.
                    table.DeleteForActivity((int)activityInternalId);
                }
            }
            else
            {
                foreach (var table in this._editableTables)
                {
                    table.Delete();
                }
            }
        }

        /// <summary>
        /// Builds the connection string from the current context's key and path, so it throws if no
        /// context or database exists yet. Example: on UWP, with key "k" and path "app.db", the
        /// result is "Data Source=app.db;Version=3;TextPassword=aes256:k;".
        /// </summary>
        internal string PrintingConnectionString
        {
            get
            {
                // Stays as no password part when the key is null or whitespace. In that case the
                // result ends at "Version=3;".
                string connection = "";
                var key = DatabaseContext.Current.Database.Key;
                var pathToDatabase = DatabaseContext.Current.PathToDatabase;

                if (!string.IsNullOrWhiteSpace(key))
                {
                    // Only the UWP platform prefixes the key with "aes256:". Other platforms pass
                    // the key as it is.
                    var isAes256 = this.PlatformType == PlatformType.UWP ? "aes256:" : "";
                    connection = $"TextPassword={isAes256}{key};";
                }

                return "Data Source=" + pathToDatabase + ";Version=3;" + connection;
            }
        }

        /// <summary>
        /// Loads the SQL text embedded in this assembly under the fixed resource name. If that
        /// resource is absent, GetManifestResourceStream returns null and the StreamReader
        /// constructor throws ArgumentNullException.
        /// </summary>
        private string GetCreateScript()
        {
            string sql;
            using (var stream = typeof(BusinessLayerStateInternal).GetTypeInfo().Assembly.GetManifestResourceStream(
                "Ixritec.BusinessLayer.Infrastructure.Database.clientdb_create.sql"))
            {
                // Disposing the reader also closes the underlying stream, and the outer using
                // block then disposes the stream again.
                using (var reader = new StreamReader(stream))
                {
                    sql = reader.ReadToEnd();
                }
            }
            return sql;
        }

        /// <summary>
        /// Calls Clear on each of the thirty-two printing views in array order.
        /// </summary>
        private void ClearPrintingViews()
        {
            foreach (var view in this._printingViews)
            {
                view.Clear();
            }
        }

        /// <summary>
        /// Asks each of the ten temporary modules to clear its own tables.
        /// </summary>
        private void ClearTemporaryTables()
        {
            foreach (var module in this._temporaryModules)
            {
                module.ClearTemporaryTables();
            }
        }

        /// <summary>
        /// Returns twelve full query texts, whitespace included, passed as the fourth argument to
        /// every Database built by Start and StartLiveTiles. A new array is built on each call.
        /// Each string starts with a comment naming the method that uses it. The queries cover
        /// discount selection and loading, order items and combo members, manual discounts, and
        /// listed-product data with packagings and product groups.
        /// </summary>
        private string[] GetStatementExceptions()
        {
            // In the first query a null discount codelist matches any customer value. For example,
            // Coalesce(null, 5, 0) = Coalesce(5, 0) gives 5 = 5 and passes, while a discount value
            // of 3 fails against a customer value of 5 or null. Date windows are skipped when
            // @itemDeliveryDateAllowed is 1. In the manual-values query, the second branch keeps
            // removed discounts with no matching live row; "is" compares item ids so that two
            // nulls count as equal.
            return new[]
            {
               // From Discounts.ProdDiscount.GetApplicableDiscounts
               @"
         select distinct ProdDiscountBase.PRDD_ID as DiscountInternalId, 
   	          ProdDiscountBase.PRDD_FLAGS & 8 as ManualDiscount 
           from ProdDiscount as ProdDiscountBase
              left outer join Customer as CustomerBase 
       		     on CustomerBase.CUS_ID = @CusID 
              left outer join CustomerST as CustomerBaseST 
       		     on CustomerBaseST.CUS_ID = CustomerBase.CUS_ID
                and (   @StID is null 
                     or CustomerBaseST.ST_ID = @StID)
              join ProdDiscountST as ProdDiscountBaseST 
                 on (    ProdDiscountBaseST.PRDD_ID = ProdDiscountBase.PRDD_ID 
                     and ProdDiscountBaseST.ST_ID = CustomerBaseST.ST_ID 
                    )
              left outer join Territory as TerritoryBaseST
                 on TerritoryBaseST.TER_ID = ProdDiscountBaseST.TER_ID
                and TerritoryBaseST.ST_ID = CustomerBaseST.ST_ID
              left outer join CustomerST as HqCustomerST 
                on (    HqCustomerST.CUS_ID = ProdDiscountBase.CUS_ID
                    and (   @StID is null 
                         or HqCustomerST.ST_ID = @StID)
                    and ProdDiscountBase.PRDD_FLAGS & 416 = 32 
                    and CustomerBaseST.CST_IDPath like (HqCustomerST.CST_IDPath || '%') 
                   )
         where ( 
                    ProdDiscountBase.PRDD_INTTYPE = @SellPriceDiscount 
                 or (    ProdDiscountBase.PRDD_INTTYPE = @HeaderDiscount 
                     and (   @itemDeliveryDateAllowed = 0 
                          or ManualDiscount = 0))
                 or ProdDiscountBase.PRDD_INTTYPE = @GroupDiscount 
                 or ProdDiscountBase.PRDD_INTTYPE = @RoundingDifference 
                 or ProdDiscountBase.PRDD_INTTYPE = @Subtotals 
                )  
            and (@itemDeliveryDateAllowed = 1 or (Coalesce(date(ProdDiscountBase.PRDD_FROM), date(@DeliveryDateFrom)) <= date(@DeliveryDateFrom)))
            and (@itemDeliveryDateAllowed = 1 or (Coalesce(date(ProdDiscountBase.PRDD_TILL), date(@DeliveryDateTill)) >= date(@DeliveryDateTill)))
            and (   (ProdDiscountBase.PRDD_ProductAssignment <> @ProductGroupProductAssignment) 
                 or (cast(ProdDiscountBase.GRP_IDPRD as integer) in 
                        ( 
                         select ProdGroupDef.GRP_ID 
                           from GroupDefinition as ProdGroupDef 
                                join GroupDefinitionST as GroupDefinitionST 
                                  on    GroupDefinitionST.GRP_ID = ProdGroupDef.GRP_ID 
                                    and (   @StID is null 
                                         or GroupDefinitionST.ST_ID = @StID)
                          where ProdGroupDef.GRP_INTTYPE = 2 
                            and (@itemDeliveryDateAllowed = 1 or (Coalesce(date(ProdGroupDef.GRP_FROM), date(@DeliveryDateFrom)) < date(@DeliveryDateFrom, '+1 day')))
                            and (@itemDeliveryDateAllowed = 1 or (Coalesce(date(ProdGroupDef.GRP_TILL), date(@DeliveryDateTill)) >= date(@DeliveryDateTill)))
                        ) 
                     ) 
                 )
            and (    ProdDiscountBase.CUS_ID is null 
                 or ( ProdDiscountBase.CUS_ID = @CusID and ProdDiscountBase.PRDD_FLAGS & 384 = 0 ) 
                 or ( ProdDiscountBase.CUS_ID = @PayerID and ProdDiscountBase.PRDD_FLAGS & 384 = 128 ) 
                 or ( ProdDiscountBase.CUS_ID = @ShipToID and ProdDiscountBase.PRDD_FLAGS & 384 = 256 ) 
                 or HqCustomerST.CST_IDPath is not null 
                ) 
            and (   (ProdDiscountBase.GRP_IDCUS is null) 
                 or (cast(ProdDiscountBase.GRP_IDCUS as integer) in 
                        ( 
                         select CusGroupDef.GRP_ID as DynGrpID 
                           from GroupDefinition as CusGroupDef 
                                left outer join GroupDefinitionST 
                                  on    GroupDefinitionST.GRP_ID = CusGroupDef.GRP_ID 
                                    and GroupDefinitionST.ST_ID = CustomerBaseST.ST_ID
                                join CusGroup 
                                  on     CusGroup.GRP_ID = GroupDefinitionST.GRP_ID 
                                    and CusGroup.CUS_ID = @CusID 
                           where CusGroupDef.GRP_INTTYPE = 1 
                             and (@itemDeliveryDateAllowed = 1 or (Coalesce(date(CusGroupDef.GRP_FROM), date(@DeliveryDateFrom)) < date(@DeliveryDateFrom, '+1 day')))
                             and (@itemDeliveryDateAllowed = 1 or (Coalesce(date(CusGroupDef.GRP_TILL), date(@DeliveryDateTill)) >= date(@DeliveryDateTill)))
                        ) 
                     ) 
                ) 
            and (    ProdDiscountBaseST.TER_ID is null
                 or (exists(select 1
                              from Territory as ProdDiscountTerritory 
                             where (   (     ProdDiscountBaseST.PRDDST_ApplyToTerSubhierarchy = 1
                                         and ProdDiscountTerritory.TER_IDPath like TerritoryBaseST.TER_IDPath || '%')
                                    or (ProdDiscountTerritory.TER_ID = TerritoryBaseST.TER_ID)
                                   )
                               and exists(select 1
                                            from CusTerr as CustomerTerr
                                           where CustomerTerr.CUS_ID = CustomerBaseST.CUS_ID
                                             and CustomerTerr.TER_ID = ProdDiscountTerritory.TER_ID)
                           )
                    )
                )
            and Coalesce(ProdDiscountBase.CUS_CL1, CustomerBase.CUS_CL1, 0) = Coalesce(CustomerBase.CUS_CL1, 0) 
            and Coalesce(ProdDiscountBase.CUS_CL2, CustomerBase.CUS_CL2, 0) = Coalesce(CustomerBase.CUS_CL2, 0)  
            and Coalesce(ProdDiscountBase.CUS_CL3, CustomerBase.CUS_CL3, 0) = Coalesce(CustomerBase.CUS_CL3, 0) 
            and Coalesce(ProdDiscountBase.CUS_CL4, CustomerBase.CUS_CL4, 0) = Coalesce(CustomerBase.CUS_CL4, 0) 
            and Coalesce(ProdDiscountBase.CUS_CL5, CustomerBase.CUS_CL5, 0) = Coalesce(CustomerBase.CUS_CL5, 0) 
            and Coalesce(ProdDiscountBase.CUS_CL6, CustomerBase.CUS_CL6, 0) = Coalesce(CustomerBase.CUS_CL6, 0)
            and Coalesce(ProdDiscountBase.CUS_CL7, CustomerBase.CUS_CL7, 0) = Coalesce(CustomerBase.CUS_CL7, 0) 
            and Coalesce(ProdDiscountBase.CUS_CL8, CustomerBase.CUS_CL8, 0) = Coalesce(CustomerBase.CUS_CL8, 0)  
            and Coalesce(ProdDiscountBase.CUS_CL9, CustomerBase.CUS_CL9, 0) = Coalesce(CustomerBase.CUS_CL9, 0) 
            and Coalesce(ProdDiscountBase.CUS_CL10, CustomerBase.CUS_CL10, 0) = Coalesce(CustomerBase.CUS_CL10, 0) 
            and Coalesce(ProdDiscountBase.CUS_CL11, CustomerBase.CUS_CL11, 0) = Coalesce(CustomerBase.CUS_CL11, 0) 
            and Coalesce(ProdDiscountBase.CUS_CL12, CustomerBase.CUS_CL12, 0) = Coalesce(CustomerBase.CUS_CL12, 0)  
            and Coalesce(ProdDiscountBaseST.CST_CL1, CustomerBaseST.CST_CL1, 0) = Coalesce(CustomerBaseST.CST_CL1, 0) 
            and Coalesce(ProdDiscountBaseST.CST_CL2, CustomerBaseST.CST_CL2, 0) = Coalesce(CustomerBaseST.CST_CL2, 0)  
            and Coalesce(ProdDiscountBaseST.CST_CL3, CustomerBaseST.CST_CL3, 0) = Coalesce(CustomerBaseST.CST_CL3, 0) 
            and Coalesce(ProdDiscountBaseST.CST_CL4, CustomerBaseST.CST_CL4, 0) = Coalesce(CustomerBaseST.CST_CL4, 0) 
            and Coalesce(ProdDiscountBaseST.CST_CL5, CustomerBaseST.CST_CL5, 0) = Coalesce(CustomerBaseST.CST_CL5, 0) 
            and Coalesce(ProdDiscountBaseST.CST_CL6, CustomerBaseST.CST_CL6, 0) = Coalesce(CustomerBaseST.CST_CL6, 0)
            and Coalesce(ProdDiscountBaseST.CST_CL7, CustomerBaseST.CST_CL7, 0) = Coalesce(CustomerBaseST.CST_CL7, 0) 
            and Coalesce(ProdDiscountBaseST.CST_CL8, CustomerBaseST.CST_CL8, 0) = Coalesce(CustomerBaseST.CST_CL8, 0)  
            and Coalesce(ProdDiscountBaseST.CST_CL9, CustomerBaseST.CST_CL9, 0) = Coalesce(CustomerBaseST.CST_CL9, 0) 
            and Coalesce(ProdDiscountBaseST.CST_CL10, CustomerBaseST.CST_CL10, 0) = Coalesce(CustomerBaseST.CST_CL10, 0) 
            and Coalesce(ProdDiscountBaseST.CST_CL11, CustomerBaseST.CST_CL11, 0) = Coalesce(CustomerBaseST.CST_CL11, 0) 
            and Coalesce(ProdDiscountBaseST.CST_CL12, CustomerBaseST.CST_CL12, 0) = Coalesce(CustomerBaseST.CST_CL12, 0)
            and (   (not exists (select 1
                                   from ProdDiscountDocumentST
                                        join ProdDiscountDocumentType
                                          on ProdDiscountDocumentType.PDDST_ID = ProdDiscountDocumentST.PDDST_ID
                                         and ProdDiscountDocumentType.PDDT_DocumentIntType = @orderIntType 
                                  where ProdDiscountDocumentST.PRDD_ID = ProdDiscountBase.PRDD_ID)
                    )
                 or (exists (select 1
                               from ProdDiscountDocumentST
                                    join ProdDiscountDocumentType
                                      on ProdDiscountDocumentType.PDDST_ID = ProdDiscountDocumentST.PDDST_ID
                                     and ProdDiscountDocumentType.PDDT_DocumentIntType = @orderIntType 
                                     and Coalesce(ProdDiscountDocumentType.PDDT_DocumentType, cast(@OrdType as integer), 0) = Coalesce(cast(@OrdType as smallint), 0)
                              where ProdDiscountDocumentST.PRDD_ID = ProdDiscountBase.PRDD_ID
                                and ProdDiscountDocumentST.ST_ID = @StID)                                                             
                    )
                )
            and Coalesce(ProdDiscountBase.PT_ID, cast(@PaymentTerm as integer), 0) = Coalesce(cast(@PaymentTerm as smallint), 0)
         order by ProdDiscountBase.PRDD_PRIORITY asc, ManualDiscount asc",
                        // From Discounts.ProdDiscount.LoadValues
               @"
         select ProdDiscount.PRDD_ID as DiscountInternalId,
                ProdDiscount.PRDD_INTTYPE as IntType,
                ProdDiscount.PRDD_Desc as Description,
                ProdDiscount.PRDD_ProductAssignment as ProductAssignment,
                ProdDiscount.PRD_ID as ProductId,
                ProdDiscount.PRC_ID as ProductCategoryId,
                ProdDiscount.GRP_IDPrd as ProductGroupId,
                ProdDiscount.GRP_IDCUS as CustomerGroupId, 
                ProdDiscount.PRDD_FROM as ValidFrom,
                ProdDiscount.PRDD_TILL as ValidTill,
                ProdDiscount.ComboPRD_ID as ComboProductId,
                ProdDiscount.PRDD_Disc as Disc,
                ProdDiscount.PRDD_Price as Price,
                ProdDiscount.PRDD_OtherLimitation as OtherLimitation,
                ProdDiscount.PRDD_PriceQty as PriceQty,
                ProdDiscount.PRDD_PriceQtyUnit as PriceQtyUnit,
                ProdDiscount.PRDD_Priority as Priority,
                ProdDiscount.PRDD_FromPriority as FromPriority,
                ProdDiscount.PRDD_ToPriority as ToPriority,
                ProdDiscount.PRDD_GoToPriority as GoToPriority,
                ProdDiscount.PRDD_MinPrice as MinPrice,
                ProdDiscount.PRDD_MaxPrice as MaxPrice,
                ProdDiscount.PRDD_MinQty as MinQty,
                ProdDiscount.PRDD_MaxQty as MaxQty,
                ProdDiscount.PRDD_QtyUnit as QtyUnit,
                ProdDiscount.PRDD_Subtotal as Subtotal,
                ProdDiscount.PRDD_Initialized as Initialized,
                ProdDiscount.PRDD_SetSkipLabel as SetSkipLabel,
                ProdDiscount.PRDD_ApplySkipLabel as ApplySkipLabel,
                ProdDiscount.MA_ID as CampaignInternalId,
                ProdDiscount.PRD_CL1 as ProductCodelist1,
                ProdDiscount.PRD_CL2 as ProductCodelist2,
                ProdDiscount.PRD_CL3 as ProductCodelist3,
                ProdDiscount.PRD_CL4 as ProductCodelist4,
                ProdDiscount.PRD_CL5 as ProductCodelist5,
                ProdDiscount.PRD_CL6 as ProductCodelist6,
                ProdDiscount.PRD_CL7 as ProductCodelist7,
                ProdDiscount.PRD_CL8 as ProductCodelist8,
                ProdDiscount.PRD_CL9 as ProductCodelist9,
                ProdDiscount.PRD_CL10 as ProductCodelist10,
                ProdDiscount.PRD_CL11 as ProductCodelist11,
                ProdDiscount.PRD_CL12 as ProductCodelist12,
                ProdDiscountST.PST_CL1 as ProductSTCodelist1,
                ProdDiscountST.PST_CL2 as ProductSTCodelist2,
                ProdDiscountST.PST_CL3 as ProductSTCodelist3,
                ProdDiscountST.PST_CL4 as ProductSTCodelist4,
                ProdDiscountST.PST_CL5 as ProductSTCodelist5,
                ProdDiscountST.PST_CL6 as ProductSTCodelist6,
                ProdDiscountST.PST_CL7 as ProductSTCodelist7,
                ProdDiscountST.PST_CL8 as ProductSTCodelist8,
                ProdDiscountST.PST_CL9 as ProductSTCodelist9,
                ProdDiscountST.PST_CL10 as ProductSTCodelist10,
                ProdDiscountST.PST_CL11 as ProductSTCodelist11,
                ProdDiscountST.PST_CL12 as ProductSTCodelist12,
                case when ((ProdDiscount.PRDD_FLAGS & 1) = 1) then 1 else 0 end as PromotionalDiscount,
                case when ((ProdDiscount.PRDD_FLAGS & 8) = 8) then 1 else 0 end as ManualDiscount,
                case when ((ProdDiscount.PRDD_FLAGS & 4) = 4) then 1 else 0 end as RelativeDiscount,
                case when ((ProdDiscount.PRDD_FLAGS & 64) = 64) then 1 else 0 end as ProductCategoryHierarchy,
                case when ((ProdDiscount.PRDD_FLAGS & 512) = 512) then 1 else 0 end as CustomerAdvantage,
                ProdCat.PRC_IDPath as CategoryIdPath
           from ProdDiscount
                left outer join ProdDiscountST
                  on    ProdDiscountST.PRDD_ID = ProdDiscount.PRDD_ID 
                    and ProdDiscountST.ST_ID = @salesTeamId
                left outer join ProdCat
                  on ProdCat.PRC_ID = ProdDiscount.PRC_ID
          where ProdDiscount.PRDD_ID = @discountId",
                // From Discounts.ProdDiscount.LoadDocumentRowTypes
               @"
         select ProdDiscountDocumentType.PDDT_DocumentRowType as DocumentRowType
           from ProdDiscountDocumentST
                join ProdDiscountDocumentType
                  on ProdDiscountDocumentType.PDDST_ID = ProdDiscountDocumentST.PDDST_ID
                 and ProdDiscountDocumentType.PDDT_DocumentRowType is not null
                 and ProdDiscountDocumentType.PDDT_DocumentIntType = @orderIntType 
                 and Coalesce(ProdDiscountDocumentType.PDDT_DocumentType, cast(@OrdType as integer), 0) = Coalesce(cast(@OrdType as smallint), 0)
          where ProdDiscountDocumentST.PRDD_ID = @discountId
            and ProdDiscountDocumentST.ST_ID = @StID",
                // From Discounts.ProdDiscount.LoadDiscountProductAssignments
               @" 
         select ProdDiscountProductAssignment.PRD_ID as ProductInternalId
           from ProdDiscountProductAssignment 
          where ProdDiscountProductAssignment.PRDD_ID = @prodDiscountId",
                // From Discounts.ProdDiscount.LoadFulfilledCustomerGroups
               @" 
         select CusGroupDef.GRP_ID as GroupInternalId,
                CusGroupDef.GRP_FROM as ValidForm,
                CusGroupDef.GRP_TILL as ValidTill
           from GroupDefinition as CusGroupDef 
                join GroupDefinitionST as GroupDefinitionST 
                  on GroupDefinitionST.GRP_ID = CusGroupDef.GRP_ID 
                 and GroupDefinitionST.ST_ID = @salesTeamId
                join CusGroup as CusGroup 
                  on    CusGroup.GRP_ID = CusGroupDef.GRP_ID 
                    and CusGroup.CUS_ID = @customerInternalId 
          order by CusGroupDef.GRP_ID asc ",
                // From Documents.Orders.OrderItem.Load
               @"
         select TemporaryOrderItem.OrderItemInternalId as OrderItemInternalId
           from TemporaryOrderItem
          where TemporaryOrderItem.OrderInternalId = @orderInternalId",
                // From Documents.Orders.OrderItem.LoadValues
               @"
         select TemporaryOrderItem.ProductInternalId as ProductInternalId,
                TemporaryOrderItem.OrderItemType as DocumentItemType,
                TemporaryOrderItem.CampaignInternalId as CampaignInternalId,
                TemporaryOrderItem.CampaignItemType as CampaignItemType,
                (select TemporaryOrderItemDeliverySchedule.DeliveryDate
                   from TemporaryOrderItemDeliverySchedule
                  where TemporaryOrderItemDeliverySchedule.OrderInternalId = TemporaryOrderItem.OrderInternalId
                    and TemporaryOrderItemDeliverySchedule.OrderItemInternalId = TemporaryOrderItem.OrderItemInternalId
                 order by TemporaryOrderItemDeliverySchedule.DeliveryDate
                 limit 1) as DeliveryDate,
                TemporaryOrderItem.Quantity as Quantity,
                TemporaryOrderItem.EachesPerUoM as EachesPerUoM, 
                TemporaryOrderItem.PriceOfEach as PriceOfEach,
                TemporaryOrderItem.VATRate as VATRate, 
                TemporaryOrderItem.VAT2Rate as VAT2Rate, 
                TemporaryOrderItem.VAT3Rate as VAT3Rate,
                Product.PRD_ComboProduct as ComboProduct
           from TemporaryOrderItem
            join Product
              on Product.PRD_ID = TemporaryOrderItem.ProductInternalId
          where TemporaryOrderItem.OrderInternalId = @orderInternalId
            and TemporaryOrderItem.OrderItemInternalId = @orderItemInternalId",
                // From Documents.Orders.OrderItemComboMember.LoadValues
               @"
         select TemporaryOrderItemComboMember.ProductInternalId as ProductInternalId,
                TemporaryOrderItemComboMember.OrderItemComboMemberInternalId as ComboMemberId,
                TemporaryOrderItem.OrderItemType as DocumentItemType,
                TemporaryOrderItem.CampaignInternalId as CampaignInternalId,
                TemporaryOrderItem.CampaignItemType as CampaignItemType,
                (select TemporaryOrderItemDeliverySchedule.DeliveryDate
                   from TemporaryOrderItemDeliverySchedule
                  where TemporaryOrderItemDeliverySchedule.OrderInternalId = TemporaryOrderItem.OrderInternalId
                    and TemporaryOrderItemDeliverySchedule.OrderItemInternalId = TemporaryOrderItem.OrderItemInternalId
                 order by TemporaryOrderItemDeliverySchedule.DeliveryDate
                 limit 1) as DeliveryDate,
                TemporaryOrderItemComboMember.Quantity as Quantity,
                TemporaryOrderItemComboMember.UnitsInCombo as UnitsInCombo,
                TemporaryOrderItemComboMember.EachesPerUoM as EachesPerUoM, 
                TemporaryOrderItemComboMember.PriceOfEach as PriceOfEach,
                TemporaryOrderItemComboMember.VATRate as VATRate, 
                TemporaryOrderItemComboMember.VAT2Rate as VAT2Rate, 
                TemporaryOrderItemComboMember.VAT3Rate as VAT3Rate
           from TemporaryOrderItemComboMember
                join TemporaryOrderItem 
                  on TemporaryOrderItem.OrderInternalId = TemporaryOrderItemComboMember.OrderInternalId
                 and TemporaryOrderItem.OrderItemInternalId = TemporaryOrderItemComboMember.OrderItemInternalId
          where TemporaryOrderItemComboMember.OrderInternalId = @orderInternalId
            and TemporaryOrderItemComboMember.OrderItemInternalId = @orderItemInternalId",
                // From Discounts.ProdDiscount.LoadManualValues
               @"
         select TemporaryOrderManualDiscount.DiscountInternalId as DiscountInternalId,
                TemporaryOrderManualDiscount.Value as Value
           from TemporaryOrderManualDiscount
          where TemporaryOrderManualDiscount.OrderInternalId = @orderInternalId
            and (   (TemporaryOrderManualDiscount.OrderItemInternalId is null)
                 or (TemporaryOrderManualDiscount.OrderItemInternalId = @orderItemInternalId))
            and TemporaryOrderManualDiscount.Value is not null
          union
         select TemporaryOrderRemovedManualDiscount.DiscountInternalId as DiscountInternalId,
                TemporaryOrderRemovedManualDiscount.Value as Value
           from TemporaryOrderRemovedManualDiscount
                left outer join TemporaryOrderManualDiscount
                     on TemporaryOrderManualDiscount.OrderInternalId = TemporaryOrderRemovedManualDiscount.OrderInternalId
                    and TemporaryOrderManualDiscount.OrderItemInternalId is TemporaryOrderRemovedManualDiscount.OrderItemInternalId
                    and TemporaryOrderManualDiscount.DiscountInternalId = TemporaryOrderRemovedManualDiscount.DiscountInternalId
          where TemporaryOrderRemovedManualDiscount.OrderInternalId = @orderInternalId
            and (   (TemporaryOrderRemovedManualDiscount.OrderItemInternalId is null)
                 or (TemporaryOrderRemovedManualDiscount.OrderItemInternalId = @orderItemInternalId))
            and TemporaryOrderRemovedManualDiscount.Value is not null
            and TemporaryOrderManualDiscount.DiscountInternalId is null",
                // From DBWrappers.ListedProduct.Load
               @"
         select Product.PRD_ID as ProductInternalId,
                Product.PRD_CL1 as ProductCodelist1,
                Product.PRD_CL2 as ProductCodelist2,
                Product.PRD_CL3 as ProductCodelist3,
                Product.PRD_CL4 as ProductCodelist4,
                Product.PRD_CL5 as ProductCodelist5, 
                Product.PRD_CL6 as ProductCodelist6,
                Product.PRD_CL7 as ProductCodelist7,
                Product.PRD_CL8 as ProductCodelist8,
                Product.PRD_CL9 as ProductCodelist9,
                Product.PRD_CL10 as ProductCodelist10,
                Product.PRD_CL11 as ProductCodelist11, 
                Product.PRD_CL12 as ProductCodelist12,
                ProdPackUMinimalUnit.PPU_Qty as MinimalUnitQty,
                (select min(ProdPackU.PPU_Qty)
                   from ProdPackU
                  where ProdPackU.PRD_ID = Product.PRD_ID) as SmallestUnitQty,
                Product.PRC_ID as CategoryId,
                ProdCat.PRC_IDPath as CategoryIdPath,
                ProductST.PST_CL1 as STCodelist1, 
                ProductST.PST_CL2 as STCodelist2, 
                ProductST.PST_CL3 as STCodelist3, 
                ProductST.PST_CL4 as STCodelist4, 
                ProductST.PST_CL5 as STCodelist5, 
                ProductST.PST_CL6 as STCodelist6,
                ProductST.PST_CL7 as STCodelist7, 
                ProductST.PST_CL8 as STCodelist8, 
                ProductST.PST_CL9 as STCodelist9, 
                ProductST.PST_CL10 as STCodelist10, 
                ProductST.PST_CL11 as STCodelist11, 
                ProductST.PST_CL12 as STCodelist12,
                ProductST.PST_ReferenceProduct as ReferenceProductId
           from Product
                join ProductST
                  on ProductST.PRD_ID = Product.PRD_ID
                  and ProductST.ST_ID = @salesTeamId
                left outer join ProdCat
                  on ProdCat.PRC_ID = Product.PRC_ID                     
                left outer join ProdPackU as ProdPackUMinimalUnit
                  on ProdPackUMinimalUnit.PRD_ID = Product.PRD_ID
                 and ProdPackUMinimalUnit.PPU_Name = Product.PRD_MinimalPackagingUnit
          where Product.PRD_ID = @productInternalId ",
                // From DBWrappers.ListedProduct.LoadPackagings
               @" 
         select ProdPackU.PPU_Name as PackagingName,
                ProdPackU.PPU_Qty as PackagingQty
           from ProdPackU
          where ProdPackU.PRD_ID = @productInternalId 
          order by ProdPackU.PPU_Name COLLATE NOCASE asc ",
                // From DBWrappers.ListedProduct.LoadFulfilledProuctGroups
               @" 
         select ProdGroupDef.GRP_ID as GroupInternalId,
                ProdGroupDef.GRP_FROM as ValidForm,
                ProdGroupDef.GRP_TILL as ValidTill
           from GroupDefinition as ProdGroupDef 
                join GroupDefinitionST as GroupDefinitionST 
                  on GroupDefinitionST.GRP_ID = ProdGroupDef.GRP_ID 
                 and GroupDefinitionST.ST_ID = @salesTeamId
                join ProdGroup as ProdGroup 
                  on     ProdGroup.GRP_ID = ProdGroupDef.GRP_ID 
                    and ProdGroup.PRD_ID = @productInternalId 
          order by ProdGroupDef.GRP_ID asc ",
            };
        }
    }
}
