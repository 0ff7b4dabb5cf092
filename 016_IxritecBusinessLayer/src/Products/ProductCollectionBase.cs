/*
 * Provides a generic base for collections of products read from the Product table. Each
 * constructor narrows the base query by product group, sales team, order draft, booking sheet or
 * compensation draft, passing SQL join and condition fragments plus their parameters to the base
 * collection. The LoadItems overloads first fill the order's available-product table when an order
 * draft is held, then set up the filter builder (temporary tables and customer context) and
 * optional sorting before delegating to the base class. Barcode and customer-code lookups ignore
 * the current filters. Every constructor calls InitRepository, so the three list-configuration
 * repositories and the module configuration are created lazily, once per instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.BookingSheets.Definition;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Documents.Compensations;
using Ixritec.BusinessLayer.Documents.Orders;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Products.Filters;
using Ixritec.BusinessLayer.Products.Repository;
using Ixritec.BusinessLayer.SalesTeams;

namespace Ixritec.BusinessLayer.Products
{
    /// <summary>
    /// Concrete subclasses decide how a product is built from its id through CreateInstance, which
    /// Load calls for each primary key.
    /// </summary>
    public abstract class ProductCollectionBase<T> : BusinessObjectCollection<int, T> where T : Product
    {
        /// <summary>
        /// Aliases the key column as ProductId, the name the customer-code and barcode filters are
        /// given to match against.
        /// </summary>
        internal const string ProductIdInSelect = "Product.PRD_ID as ProductId";
        internal const string ProductTableInSelect = "Product";

        /// <summary>
        /// LIKE means wildcard characters in the barcode act as patterns; ordering by PRD_SeqNo
        /// then PRD_ID with limit 1 picks the lowest sequence number when several products share a
        /// barcode.
        /// </summary>
        internal const string ProdBarCodeStatement = @"
         select ProdBarCode.PRD_ID as ProductId,
                ProdBarCode.PRDBC_Unit as Unit 
           from ProdBarCode
                join Product 
                  on Product.PRD_ID = ProdBarCode.PRD_ID
	       where ProdBarCode.PRDBC_ID like @prodBarCode
            order by Product.PRD_SeqNo, Product.PRD_ID limit 1 ";

        /// <summary>
        /// A null GRP_From or GRP_Till is replaced by the current date, so the comparison holds and
        /// that side of the validity window counts as open.
        /// </summary>
        private const string OnlyGroupProductsStatement = @" AND
         PRD_ID in (select ProdGroup.PRD_ID
                      from ProdGroup 
                      join GroupDefinition
                        on GroupDefinition.GRP_ID = ProdGroup.GRP_ID
                     where ProdGroup.GRP_ID = @grpId
                       and Coalesce(date(GroupDefinition.GRP_From), date(@currentDateTimeBs)) <= date(@currentDateTimeBs) 
                       and Coalesce(date(GroupDefinition.GRP_Till), date(@currentDateTimeBs)) >= date(@currentDateTimeBs))";

        /// <summary>
        /// An inner join, so products not assigned to the sales team are dropped rather than
        /// returned with nulls.
        /// </summary>
        private const string OnlySalesTeamProductsStatement = @"
         join ProductST 
           on ProductST.PRD_ID = Product.PRD_ID 
          and ProductST.ST_ID = @stId ";

        /// <summary>
        /// Reads a temporary table keyed by the order, which InitOrderAvailableProducts must fill
        /// before any load runs this join.
        /// </summary>
        private const string OnlyAvailableOrderProductsStatement = @"
         join TemporaryOrderAvailableProducts
           on TemporaryOrderAvailableProducts.OrderInternalId = @orderInternalId 
          and TemporaryOrderAvailableProducts.ProductInternalId = Product.PRD_ID ";

        /// <summary>
        /// Bitwise test: products whose flags include the competitive bit are excluded.
        /// </summary>
        private const string OnlyAvailableCompensationProductsStatement = @"     
          and Product.PRD_Flags & @competitiveFlag = 0 ";

        /// <summary>
        /// Refers to ProductST, so it only works where OnlySalesTeamProductsStatement is also
        /// joined, as in the compensation constructor.
        /// </summary>
        private const string OnlyAvailableCompensationProductsWhereStatement = @"
          and ProductST.PST_FLAGS & @compensationFlag = @compensationFlag ";

        /// <summary>
        /// Keeps only products with at least one packaging unit row.
        /// </summary>
        private const string OnlyProductsWithPackagingStatement = @"
          and exists(select 1
					      from ProdPackU
					      where ProdPackU.PRD_ID = Product.PRD_ID
					      limit 1)";

        /// <summary>
        /// Restricts to products with positive stock in the given store.
        /// </summary>
        private const string OnlyWarehouseProductsStatement = @"
         join ProdAvail 
           on ProdAvail.PRD_ID = Product.PRD_ID
          and ProdAvail.STO_ID = @stoId
          and ProdAvail.PRA_Quantity > 0";

        private const string OnlyIncentiveProductsStatement = @"
         join BookingSheetIncentiveProduct 
           on BookingSheetIncentiveProduct.PRD_ID = Product.PRD_ID
          and BookingSheetIncentiveProduct.BS_ID = @bs_id";

        /// <summary>
        /// Set only by the order-draft constructor; when not null it triggers the available-product
        /// setup and supplies the customer for filtering.
        /// </summary>
        private readonly OrderDraft _orderDraft;
        /// <summary>
        /// Set only by the compensation constructor, and used for customer context only when no
        /// order draft is held.
        /// </summary>
        private CompensationDraft _compensationDraft;

        /// <summary>
        /// Lazy so a configuration repository is only built when one of its properties or methods
        /// is first used.
        /// </summary>
        private Lazy<ProductListConfigurationRepository> _listedProductListConfigurationRepository;
        private Lazy<ProductListConfigurationRepository> _powerProductListConfigurationRepository;
        private Lazy<ProductListConfigurationRepository> _productListConfigurationRepository;
        private Lazy<ProductsModuleConfiguration> _productLayoutConfiguration;

        protected ProductCollectionBase() : base(ProductIdInSelect, ProductTableInSelect)
        {
            InitRepository();
        }

        /// <summary>
        /// The current date is read once here, so a long-lived collection keeps filtering group
        /// validity against its construction date.
        /// </summary>
        protected ProductCollectionBase(int productGroup)
            : base(ProductIdInSelect, ProductTableInSelect, OnlyGroupProductsStatement,
                new DbIntParameter("grpId", productGroup), new DbDateParameter("currentDateTimeBs", CurrentDateTime.Instance.Get()))
        {
            InitRepository();
        }

        /// <summary>
        /// The sales team is dereferenced in the base initializer, so a null argument throws before
        /// InitRepository runs.
        /// </summary>
        protected ProductCollectionBase(SalesTeam salesTeam)
            : base(ProductIdInSelect, ProductTableInSelect + OnlySalesTeamProductsStatement,
            null, new DbIntParameter("stId", salesTeam.SalesTeamInternalId))
        {
            InitRepository();
        }

        /// <summary>
        /// The join matches rows in the temporary table whose OrderInternalId equals the draft's
        /// TemporaryOrderInternalId.
        /// </summary>
        protected ProductCollectionBase(OrderDraft orderDraft)
            : base(ProductIdInSelect, ProductTableInSelect + OnlyAvailableOrderProductsStatement,
            null,
            new DbIntParameter("stId", orderDraft.SalesTeam.SalesTeamInternalId),
            new DbStringParameter("orderInternalId", orderDraft.TemporaryOrderInternalId)
            )
        {
            _orderDraft = orderDraft;

            InitRepository();
        }

        /// <summary>
        /// Combines the sales-team and incentive joins, excludes combo products and requires a
        /// packaging unit.
        /// </summary>
        protected ProductCollectionBase(BookingSheetDefinition bookingSheet)
            : base(ProductIdInSelect, ProductTableInSelect + OnlySalesTeamProductsStatement + OnlyIncentiveProductsStatement,
            @"
         and Product.PRD_ComboProduct = 0", new DbIntParameter("stId", bookingSheet.SalesTeam.SalesTeamInternalId), new DbIntParameter("bs_id", bookingSheet.BookingSheetDefinitionInternalId))
        {
            // Added after the base call, so it joins the combo-product condition passed to the
            // base constructor.
            AddDefaultCondition(OnlyProductsWithPackagingStatement);
            InitRepository();
        }

        /// <summary>
        /// Any non-null flag adds the usable-for-compensation condition; the flag's value itself is
        /// not read here.
        /// </summary>
        protected ProductCollectionBase(CompensationDraft compensationDraft, int? flag)
            : base(ProductIdInSelect, ProductTableInSelect + OnlySalesTeamProductsStatement,@"
         and Product.PRD_ComboProduct = 0", 
            new DbIntParameter("stId", compensationDraft.SalesTeam.SalesTeamInternalId))
        {
            _compensationDraft = compensationDraft;
            AddDefaultCondition(OnlyAvailableCompensationProductsStatement, new DbIntParameter("competitiveFlag", Product.FlagCompetetive));
            AddDefaultCondition(OnlyProductsWithPackagingStatement);
            if (flag != null)
            {
                AddDefaultCondition(OnlyAvailableCompensationProductsWhereStatement, new DbIntParameter("compensationFlag", ProductSTData.FlagUsableForCompensation));

                // Without a user or warehouse, the compensation list is not limited to products in
                // stock.
                if(compensationDraft.User != null && compensationDraft.User.Warehouse != null)
                {
                    SetJoinConditionStatement(OnlyWarehouseProductsStatement, new DbIntParameter("stoId", compensationDraft.User.Warehouse.WarehouseInternalId));
                }
            }

            InitRepository();
        }

        public string ActualListedProductListConfigurationXml
        {
            get { return _listedProductListConfigurationRepository.Value.ConfigurationXml; }
        }

        public string ActualPowerProductListConfigurationXml
        {
            get { return _powerProductListConfigurationRepository.Value.ConfigurationXml; }
        }

        public string ActualProductListConfigurationXml
        {
            get { return _productListConfigurationRepository.Value.ConfigurationXml; }
        }

        public string DefaultListedProductListConfigurationXml
        {
            get { return _listedProductListConfigurationRepository.Value.DefaultConfigurationXml; }
        }

        public string DefaultPowerProductListConfigurationXml
        {
            get { return _powerProductListConfigurationRepository.Value.DefaultConfigurationXml; }
        }

        public string DefaultProductListConfigurationXml
        {
            get { return _productListConfigurationRepository.Value.DefaultConfigurationXml; }
        }

        public ProductsModuleConfiguration ProductsModuleConfiguration
        {
            get { return _productLayoutConfiguration.Value; }
        }

        /// <summary>
        /// Looks up by position in the loaded list, not by product id.
        /// </summary>
        public T GetProduct(int index)
        {
            return GetObjectAtIndex(index);
        }

        /// <summary>
        /// Finds products carrying the given customer product code for the requested customer or
        /// any customer above it in the same sales team's hierarchy, since a requested CST_IDPATH
        /// that starts with the parent's path satisfies the LIKE prefix test.
        /// </summary>
        public IEnumerable<T> GetProductsWithCustomerCode(string customerCode, Customer customer, SalesTeam salesTeam)
        {
            Filter[] filters = { new CustomerCodeFilter("ProductId")};

            SetWithStatement(@"
                        WITH customerProductCodeRow(Prd_Id) AS 
                        (
                              SELECT DISTINCT CustomerProductCode.PRD_ID as ProductInternalId
                              FROM CustomerProductCode
                              JOIN Product AS Main ON Main.PRD_ID = CustomerProductCode.PRD_ID
                              JOIN ProductST ON ProductST.PRD_ID = Main.PRD_ID
                                  AND ProductST.ST_ID = @salesTeamId 
                              WHERE CustomerProductCode.CPC_Value = @customerProductCode
                                  AND EXISTS (
                                      SELECT 1
                                      FROM CustomerST AS RequestedCustomerST
                                      JOIN CustomerST AS ParentCustomerST ON CustomerProductCode.CUS_ID = ParentCustomerST.CUS_ID
                                      WHERE RequestedCustomerST.ST_ID = @salesTeamId 
                                          AND RequestedCustomerST.CUS_ID = @customerId
                                          AND RequestedCustomerST.CST_IDPATH LIKE ParentCustomerST.CST_IDPATH || '%'
                                          AND ParentCustomerSt.ST_ID = RequestedCustomerST.ST_ID
                                      )
                              ORDER BY PRD_NAME
                        )",
                new DbStringParameter("customerProductCode", customerCode),
                new DbIntParameter("customerId", customer.CustomerInternalId),
                new DbIntParameter("salesTeamId", salesTeam.SalesTeamInternalId));

            // Current filters are bypassed so user-set list filters cannot hide a product matched
            // by code.
            return GetItemsIgnoringCurrentFilters(filters);
        }

        public IEnumerable<T> GetProductsWithBarcode(string barcode)
        {
            Filter[] filters = { new BarcodeFilter(barcode, "ProductId") };

            // As with customer codes, the result is not narrowed by the list's active filters.
            return GetItemsIgnoringCurrentFilters(filters);
        }

        public T GetProductByInternalId(int productInternalId)
        {
            return GetObjectByInternalId(productInternalId);
        }

        /// <summary>
        /// Returns null when no barcode row matches or the product cannot be loaded; the package
        /// part is null when the barcode row has no unit.
        /// </summary>
        public Tuple<T, ProductPackage> GetProductWithPackageForBarcode(string barcode)
        {
            Tuple<T, ProductPackage> row = null;

            using (var reader = DatabaseContext.Current.Database.ExecuteQueryTopOne(ProdBarCodeStatement, true, 
                new DbStringParameter("prodBarCode", barcode)))
            {
                if (reader != null)
                {
                    // A null ProductId becomes 0 through GetValueOrDefault before the lookup.
                    var product = GetProductByInternalId(reader.GetIntValue("ProductId").GetValueOrDefault());
                    if (product != null)
                    {
                        var packageCode = reader.GetStringValue("Unit");
                        row = Tuple.Create(product, packageCode == null ? null : product.GetPackage(packageCode));                       
                    }
                }
            }

            return row;
        }

        /// <summary>
        /// The order matters: the available-product table must be filled before the base load runs
        /// the order join, and the filter builder needs its temporary tables and customer set
        /// first.
        /// </summary>
        public IEnumerable<int> LoadItems(ProductCollectionFilterBuilder filterBuilder)
        {
            InitOrderAvailableProducts();
            filterBuilder.SetTemporaryTables();
            SetCustomerForFilter(filterBuilder);

            return base.LoadItems(filterBuilder);
        }

        public IEnumerable<int> LoadItems(ProductCollectionFilterBuilder filterBuilder, ProductSortingBuilder sortingBuilder)
        {
            InitOrderAvailableProducts();
            filterBuilder.SetTemporaryTables();
            SetCustomerForFilter(filterBuilder);

            // Previous sorting parameters are cleared so parameters from an earlier sort do not
            // pile up alongside the new ones.
            ClearSortingParameter();
            foreach (var parameter in sortingBuilder.GetDbParameters())
                AddSortingParameter(parameter);

            // Ordering is set before the base load so the returned ids follow the requested sort.
            SetItemsOrder(sortingBuilder.GetSortings());

            return base.LoadItems(filterBuilder);
        }

        /// <summary>
        /// No filter builder is involved here, so only the order's available products are prepared.
        /// </summary>
        public override IEnumerable<int> LoadItems()
        {
            InitOrderAvailableProducts();
            return base.LoadItems();
        }

        public ProductListConfigurationError ValidateListedProductListConfiguration()
        {
            return _listedProductListConfigurationRepository.Value.CheckConfigurationValidation();
        }

        public ProductListConfigurationError ValidatePowerProductListConfiguration()
        {
            return _powerProductListConfigurationRepository.Value.CheckConfigurationValidation();
        }

        public ProductListConfigurationError ValidateProductListConfiguration()
        {
            return _productListConfigurationRepository.Value.CheckConfigurationValidation();
        }

        public void SwitchActualListedProductListConfigurationToDefaultConfiguration()
        {
            _listedProductListConfigurationRepository.Value.SwitchUsedConfigurationToDefaultConfiguration();
        }

        public void SwitchActualPowerProductListConfigurationToDefaultConfiguration()
        {
            _powerProductListConfigurationRepository.Value.SwitchUsedConfigurationToDefaultConfiguration();
        }

        public void SwitchActualProductListConfigurationToDefaultConfiguration()
        {
            _productListConfigurationRepository.Value.SwitchUsedConfigurationToDefaultConfiguration();
        }

        /// <summary>
        /// Each item is produced by the subclass's CreateInstance for that key.
        /// </summary>
        protected override T Load(int primaryKey)
        {
            return CreateInstance(primaryKey);
        }

        protected abstract T CreateInstance(int productId);

        private void InitOrderAvailableProducts()
        {
            // Only collections built from an order draft need this step; the others have no
            // temporary-table join.
            if (_orderDraft != null)
            {
                _orderDraft.InitAvailableProducts();
            }
        }

        private void InitRepository()
        {
            // Each repository is bound to a fixed list name.
            _listedProductListConfigurationRepository = new Lazy<ProductListConfigurationRepository>(() =>
                    new ProductListConfigurationRepository("ListedProductList"));
            _powerProductListConfigurationRepository = new Lazy<ProductListConfigurationRepository>(() =>
                    new ProductListConfigurationRepository("PowerProductList"));
            _productListConfigurationRepository = new Lazy<ProductListConfigurationRepository>(() =>
                    new ProductListConfigurationRepository("ProductList"));
            _productLayoutConfiguration = new Lazy<ProductsModuleConfiguration>(() =>
                    new ProductsModuleConfiguration());
        }

        private void SetCustomerForFilter(ProductCollectionFilterBuilder filterBuilder)
        {
            Customer customer = null;
            SalesTeam salesTeam = null;

            // The order draft takes precedence; when neither draft is held, null customer and
            // sales team are passed to the filter builder.
            if (_orderDraft != null)
            {
                customer = _orderDraft.Customer;
                salesTeam = _orderDraft.SalesTeam;
            }
            else if (_compensationDraft != null)
            {
                customer = _compensationDraft.Customer;
                salesTeam = _compensationDraft.SalesTeam;
            }

            filterBuilder.SetCustomerForFilter(customer, salesTeam);
        }
    }
}
