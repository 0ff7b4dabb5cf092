using System;
using System.Collections.Generic;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Users;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.SalesTeams;
using System.Linq;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Campaigns;
using Ixritec.BusinessLayer.Products.Filters;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.AdditionalObjects.Tables;

namespace Ixritec.BusinessLayer.Products
{
    /// <summary>
    /// Represents a product (e.g. artikel-box)
    /// </summary>
    public class Product
    {
        #region Public API

        /// <summary>
        /// Initializes a new instance of the <see cref="Product"/> class
        /// </summary>
        /// <param name="productId">The internal id of the product</param>
        public Product(int productId)
        {
            // The statement selects a single product by id, so at most one row is expected. A null
            // reader means the id does not exist.
            using (var reader = DatabaseContext.Current.Database.ExecuteQueryTopOne(SqlStatement, true, new DbIntParameter("prd_id", productId)))
            {
                if (reader == null)
                {
                    throw new RecordNotFoundException();
                }

                FillFieldsFromDataReader(reader);
            }

            // Packages, barcodes, members and returnables are loaded on first use only. The
            // package collection calls GetMinimalPackage and GetDefaultPackage, which depend on
            // the lazies set in FillFieldsFromDataReader, so this must run after the fill.
            _productPackageCollection = new Lazy<ProductPackageCollection>(() => new ProductPackageCollection(this, GetMinimalPackage(), GetDefaultPackage()));
            _productBarcodeCollection = new Lazy<ProductBarcodeCollection>(() => new ProductBarcodeCollection(productId));
            _productMemberCollection = new Lazy<ComboProductMemberCollection>(() => new ComboProductMemberCollection(this));
            _productReturnableCollection = new Lazy<ProductReturnableCollection>(() => new ProductReturnableCollection(this));
        }

        /// <summary>
        /// Gets the internal ID of a product
        /// </summary>
        public int ProductInternalId { get; internal set; }
        /// <summary>
        /// Gets the ID (ArticleNo) that is written in the data exchange file
        /// </summary>
        public string Id { get; internal set; }
        /// <summary>
        /// Gets the long name of a product (max. 128 chars)
        /// </summary>
        public string LongName { get; internal set; }
        /// <summary>
        /// Gets the name of the product (max. 32 chars)
        /// </summary>
        public string Name { get; internal set; }
        /// <summary>
        /// Gets the note of the product
        /// </summary>
        public string Note { get; internal set; }
        /// <summary>
        /// Gets a value indicating whether this product is default barcode
        /// </summary>
        public bool IsDefaultBarcodeProduct { get; internal set; }
        /// <summary>
        /// Gets the plu number of a specific product
        /// </summary>
        public string PLU { get; internal set; }
        /// <summary>
        /// Gets the price of a product
        /// </summary>
        public decimal Price { get; internal set; }
        /// <summary>
        /// Gets the secondary price of a product
        /// </summary>
        public decimal Price2 { get; internal set; }
        /// <summary>
        /// Gets the sequence number (for sorting purposes)
        /// </summary>
        public int? SequenceNumber { get; internal set; }
        /// <summary>
        /// Gets the ec class of the product
        /// </summary>
        public string EuClass { get; internal set; }
        /// <summary>
        /// Gets the Vat of the product
        /// </summary>
        public ProductVat Vat { get => _productVat.Value; }
        /// <summary>
        /// Gets the path (inside the store) to the picture file of the product
        /// </summary>
        public string ImageName { get; internal set; }
        /// <summary>
        /// Gets a value indicating whether the product is a new product
        /// </summary>
        public bool IsNewProduct { get => _flags.IsSet(FlagNewProduct); }
        /// <summary>
        /// Gets a value indicating whether the product has a serialnumber
        /// </summary>
        public bool IsProductWithSerialNumber { get => _flags.IsSet(FlagProductWithSerialNumber); }
        /// <summary>
        /// Gets a value indicating whether the product is of type PosMaterial
        /// </summary>
        public bool IsPosMaterial { get => _flags.IsSet(FlagPosMaterial); }
        /// <summary>
        /// Gets a value indicating whether the product is synchronized in the wholesaler, cash and carry and customer application
        /// </summary>
        public bool IsSynchronizedEverywhere { get => _flags.IsSet(FlagSynchronizedEverywhere); }
        /// <summary>
        /// Gets a value indicating whether the product a product with can be ordered using fractional quantities
        /// </summary>
        public bool IsWithFractionalQuantity { get => _flags.IsSet(FlagWithFractionalQuantity) && !IsComboProduct; }
        /// <summary>
        /// Gets a value indicating whether the product is out of stock
        /// </summary>
        public bool IsOutOfStock { get => _flags.IsSet(FlagOutOfStock); }
        /// <summary>
        /// Gets a value indicating whether the product is competitive
        /// </summary>
        public bool IsCompetetive { get => _flags.IsSet(FlagCompetetive); }
        /// <summary>
        /// Gets a value indicating whether the product is of type DES
        /// </summary>
        public bool IsService { get => _flags.IsSet(FlagService); }
        /// <summary>
        /// Gets a value indicating whether the product is discontinued
        /// </summary>
        public bool IsDiscontinued { get => _flags.IsSet(FlagDiscontinued); }
        /// <summary>
        /// Gets a value indicating whether the product is virtual
        /// </summary>
        public bool IsVirtual { get => _flags.IsSet(FlagVirtual); }
        /// <summary>
        /// Gets a value indicating whether the product is restricted if not listed
        /// </summary>
        public bool IsRestrictedIfNotListed { get => _flags.IsSet(FlagRestrictedIfNotLister); }
        /// <summary>
        /// Gets a value indicating whether the product is returnable
        /// </summary>
        public bool IsReturnable { get; private set; }
        /// <summary>
        /// Gets a value indicating whether the product is combo type
        /// </summary>
        public bool IsComboProduct { get; private set; }
        /// <summary>
        /// Gets the Validfrom of a product
        /// </summary>
        public DateTime? ValidFrom { get; private set; }
        /// <summary>
        /// Gets the ValidTill of a product
        /// </summary>
        public DateTime? ValidTill { get; private set; }
        /// <summary>
        /// Gets the value of custom field of product: Decimal field 1
        /// </summary>
        public decimal? DecimalField1 { get; internal set; }
        /// <summary>
        /// Gets the value of custom field of product: Decimal field 2
        /// </summary>
        public decimal? DecimalField2 { get; internal set; }
        /// <summary>
        /// Gets the value of custom field of product: Integer field 1
        /// </summary>
        public int? IntegerField1 { get; internal set; }
        /// <summary>
        /// Gets the value of custom field of product: Integer field 2
        /// </summary>
        public int? IntegerField2 { get; internal set; }
        /// <summary>
        /// Gets the value of custom field of product: Text field 1
        /// </summary>
        public string TextField1 { get; internal set; }
        /// <summary>
        /// Gets the value of custom field of product: Text field 2
        /// </summary>
        public string TextField2 { get; internal set; }
        /// <summary>
        /// Gets the value of product codelist 1
        /// </summary>
        public CodelistItem Codelist1Value { get => _codelistItem1.Value; }
        /// <summary>
        /// Gets the value of product codelist 2
        /// </summary>
        public CodelistItem Codelist2Value { get => _codelistItem2.Value; }
        /// <summary>
        /// Gets the value of product codelist 3
        /// </summary>
        public CodelistItem Codelist3Value { get => _codelistItem3.Value; }
        /// <summary>
        /// Gets the value of product codelist 4
        /// </summary>
        public CodelistItem Codelist4Value { get => _codelistItem4.Value; }
        /// <summary>
        /// Gets the value of product codelist 5
        /// </summary>
        public CodelistItem Codelist5Value { get => _codelistItem5.Value; }
        /// <summary>
        /// Gets the value of product codelist 6
        /// </summary>
        public CodelistItem Codelist6Value { get => _codelistItem6.Value; }
        /// <summary>
        /// Gets the value of product codelist 7
        /// </summary>
        public CodelistItem Codelist7Value { get => _codelistItem7.Value; }
        /// <summary>
        /// Gets the value of product codelist 8
        /// </summary>
        public CodelistItem Codelist8Value { get => _codelistItem8.Value; }
        /// <summary>
        /// Gets the value of product codelist 9
        /// </summary>
        public CodelistItem Codelist9Value { get => _codelistItem9.Value; }
        /// <summary>
        /// Gets the value of product codelist 10
        /// </summary>
        public CodelistItem Codelist10Value { get => _codelistItem10.Value; }
        /// <summary>
        /// Gets the value of product codelist 11
        /// </summary>
        public CodelistItem Codelist11Value { get => _codelistItem11.Value; }
        /// <summary>
        /// Gets the value of product codelist 12
        /// </summary>
        public CodelistItem Codelist12Value { get => _codelistItem12.Value; }

        /// <summary>
        /// Gets the text field 1 label from DEFL
        /// </summary>
        public static string TextField1Label { get => CustomLabelLoader.GetLabel(CustomLabel.ProductCustomText1); }
        /// <summary>
        /// Gets the text field 2 label from DEFL
        /// </summary>
        public static string TextField2Label { get => CustomLabelLoader.GetLabel(CustomLabel.ProductCustomText2); }
        /// <summary>
        /// Gets the integer field 1 label from DEFL
        /// </summary>
        public static string IntegerFiel1dLabel { get => CustomLabelLoader.GetLabel(CustomLabel.ProductCustomInteger1); }
        /// <summary>
        /// Gets the integer field 2 label from DEFL
        /// </summary>
        public static string IntegerFiel2dLabel { get => CustomLabelLoader.GetLabel(CustomLabel.ProductCustomInteger2); }
        /// <summary>
        /// Gets the decimal field 1 label from DEFL
        /// </summary>
        public static string DecimalField1Label { get => CustomLabelLoader.GetLabel(CustomLabel.ProductCustomDecimal1); }
        /// <summary>
        /// Gets the decimal field 2 label from DEFL
        /// </summary>
        public static string DecimalField2Label { get => CustomLabelLoader.GetLabel(CustomLabel.ProductCustomDecimal2); }
        /// <summary>
        /// Gets all possible codelist 1 values
        /// </summary>
        public static CodelistItemCollection Codelist1PossibleValues { get => _codelist1Collection.Value; }
        /// <summary>
        /// Gets all possible codelist 2 values
        /// </summary>
        public static CodelistItemCollection Codelist2PossibleValues { get => _codelist2Collection.Value; }
        /// <summary>
        /// Gets all possible codelist 3 values
        /// </summary>
        public static CodelistItemCollection Codelist3PossibleValues { get => _codelist3Collection.Value; }
        /// <summary>
        /// Gets all possible codelist 4 values
        /// </summary>
        public static CodelistItemCollection Codelist4PossibleValues { get => _codelist4Collection.Value; }
        /// <summary>
        /// Gets all possible codelist 5 values
        /// </summary>
        public static CodelistItemCollection Codelist5PossibleValues { get => _codelist5Collection.Value; }
        /// <summary>
        /// Gets all possible codelist 6 values
        /// </summary>
        public static CodelistItemCollection Codelist6PossibleValues { get => _codelist6Collection.Value; }
        /// <summary>
        /// Gets all possible codelist 7 values
        /// </summary>
        public static CodelistItemCollection Codelist7PossibleValues { get => _codelist7Collection.Value; }
        /// <summary>
        /// Gets all possible codelist 8 values
        /// </summary>
        public static CodelistItemCollection Codelist8PossibleValues { get => _codelist8Collection.Value; }
        /// <summary>
        /// Gets all possible codelist 9 values
        /// </summary>
        public static CodelistItemCollection Codelist9PossibleValues { get => _codelist9Collection.Value; }
        /// <summary>
        /// Gets all possible codelist 10 values
        /// </summary>
        public static CodelistItemCollection Codelist10PossibleValues { get => _codelist10Collection.Value; }
        /// <summary>
        /// Gets all possible codelist 11 values
        /// </summary>
        public static CodelistItemCollection Codelist11PossibleValues { get => _codelist11Collection.Value; }
        /// <summary>
        /// Gets all possible codelist 12 values
        /// </summary>
        public static CodelistItemCollection Codelist12PossibleValues { get => _codelist12Collection.Value; }

        /// <summary>
        /// Gets the codelist 1 label from DEFL
        /// </summary>
        public static string Codelist1Label { get => CustomLabelLoader.GetLabel(CustomLabel.ProductCodelist1); }
        /// <summary>
        /// Gets the codelist 2 label from DEFL
        /// </summary>
        public static string Codelist2Label { get => CustomLabelLoader.GetLabel(CustomLabel.ProductCodelist2); }
        /// <summary>
        /// Gets the codelist 3 label from DEFL
        /// </summary>
        public static string Codelist3Label { get => CustomLabelLoader.GetLabel(CustomLabel.ProductCodelist3); }
        /// <summary>
        /// Gets the codelist 4 label from DEFL
        /// </summary>
        public static string Codelist4Label { get => CustomLabelLoader.GetLabel(CustomLabel.ProductCodelist4); }
        /// <summary>
        /// Gets the codelist 5 label from DEFL
        /// </summary>
        public static string Codelist5Label { get => CustomLabelLoader.GetLabel(CustomLabel.ProductCodelist5); }
        /// <summary>
        /// Gets the codelist 6 label from DEFL
        /// </summary>
        public static string Codelist6Label { get => CustomLabelLoader.GetLabel(CustomLabel.ProductCodelist6); }
        /// <summary>
        /// Gets the codelist 7 label from DEFL
        /// </summary>
        public static string Codelist7Label { get => CustomLabelLoader.GetLabel(CustomLabel.ProductCodelist7); }
        /// <summary>
        /// Gets the codelist 8 label from DEFL
        /// </summary>
        public static string Codelist8Label { get => CustomLabelLoader.GetLabel(CustomLabel.ProductCodelist8); }
        /// <summary>
        /// Gets the codelist 9 label from DEFL
        /// </summary>
        public static string Codelist9Label { get => CustomLabelLoader.GetLabel(CustomLabel.ProductCodelist9); }
        /// <summary>
        /// Gets the codelist 10 label from DEFL
        /// </summary>
        public static string Codelist10Label { get => CustomLabelLoader.GetLabel(CustomLabel.ProductCodelist10); }
        /// <summary>
        /// Gets the codelist 11 label from DEFL
        /// </summary>
        public static string Codelist11Label { get => CustomLabelLoader.GetLabel(CustomLabel.ProductCodelist11); }
        /// <summary>
        /// Gets the codelist 12 label from DEFL
        /// </summary>
        public static string Codelist12Label { get => CustomLabelLoader.GetLabel(CustomLabel.ProductCodelist12); }

        /// <summary>
        /// Gets the facing width of a product
        /// </summary>
        public decimal? FacingWidth { get; private set; }
        /// <summary>
        /// Gets the facing height of a product
        /// </summary>
        public decimal? FacingHeight { get; private set; }
        /// <summary>
        /// Gets the facing depth of a product
        /// </summary>
        public decimal? FacingDepth { get; private set; }
        /// <summary>
        /// Gets the internal product category id
        /// </summary>
        internal int ProductCategoryInternalId { get; private set; }
        /// <summary>
        /// Gets the type of PosMaterial if the product is a PosMaterial
        /// </summary>
        public CodelistItem PosMaterialType { get => _posMaterialType.Value; }
        /// <summary>
        /// Gets a collection of possible PosMaterialTypes
        /// </summary>
        public static CodelistItemCollection PosMaterialTypePossibleValues { get => _posMaterialTypeCollection.Value; }

        /// <summary>
        /// Gets the returnables of the product
        /// </summary>
        internal Dictionary<int, int> ReturnableItems { get; private set; }

        /// <summary>
        /// Gets the PosMateral ST dependend data (e.g. order data)
        /// </summary>
        /// <param name="salesTeam">The sales team</param>
        /// <returns>The data</returns>
        public ProductSTData GetSTData(SalesTeam salesTeam)
        {
            return new ProductSTData(this, salesTeam);
        }

        /// <summary>
        /// Checks if this product is listed at the given customer
        /// </summary>
        /// <param name="customer">The customer</param>
        /// <param name="salesTeams">The sales teams</param>
        /// <returns>True if the product is listed; otherwise false</returns>
        public virtual bool CheckIfIsListedAtCustomer(Customer customer, IEnumerable<SalesTeam> salesTeams)
        {
            // The listing table is filled for each sales team before the check, because
            // IsListedAtCustomerWithoutInitListing only reads data that is already there. With no
            // sales teams, nothing is inserted.
            foreach (var salesTeam in salesTeams)
            {
                ListedProducts.InsertListedProducts(customer.CustomerInternalId, salesTeam.SalesTeamInternalId);
            }

            return IsListedAtCustomerWithoutInitListing(customer, salesTeams);
        }

        /// <summary>
        /// Checks if this product is listed at the given wholesaler
        /// </summary>
        /// <param name="wholesaler">The wholesaler</param>
        /// <param name="salesTeams">The sales teams</param>
        /// <returns>True if the product is listed; otherwise false</returns>
        public virtual bool CheckIfIsListedAtWholesaler(Customer wholesaler, IEnumerable<SalesTeam> salesTeams)
        {
            // The same fill-then-check order as for customers; the wholesaler is passed through
            // the customer-based filter.
            foreach (var salesTeam in salesTeams)
            {
                ListedProducts.InsertListedProducts(wholesaler.CustomerInternalId, salesTeam.SalesTeamInternalId);
            }

            return IsListedAtCustomerWithoutInitListing(wholesaler, salesTeams);
        }

        /// <summary>
        /// Checks if the product is new in listing for the given customer and sales teams
        /// </summary>
        /// <param name="customer">The customer</param>        
        /// <param name="salesTeams">The sales teams</param>
        /// <returns>True if the product is new in listing; otherwise false</returns>
        public virtual bool CheckIfIsNewInListing(Customer customer, IEnumerable<SalesTeam> salesTeams)
        {
            // The listing must be filled before the new-in-listing filter runs, for the same
            // reason as the listing check.
            foreach (var salesTeam in salesTeams)
            {
                ListedProducts.InsertListedProducts(customer.CustomerInternalId, salesTeam.SalesTeamInternalId);
            }

            return CheckIfIsNewInListingWithoutInitListing(customer, salesTeams);
        }

        /// <summary>
        /// Gets the listing data for a customer (ST).
        /// </summary>
        /// <param name="customer">The customer</param>
        /// <param name="salesTeams">The sales teams</param>
        /// <returns>The listing data or null</returns>
        public ProductListingData GetListingData(Customer customer, IEnumerable<SalesTeam> salesTeams)
        {
            ProductListingData result = null;
            // Returns null rather than empty data when the product is not listed, and this check
            // also fills the listing table.
            if (CheckIfIsListedAtCustomer(customer, salesTeams))
            {
                result = new ProductListingData(ProductInternalId, customer.CustomerInternalId, salesTeams, null);
            }

            return result;
        }

        /// <summary>
        /// Check if this product is of type PriorityItem at the given customer
        /// </summary>
        /// <param name="customer">The customer</param>
        /// <param name="salesTeams">The sales teams</param>
        /// <returns>True if the product is a priority item; otherwise false</returns>
        public bool CheckIfIsOnCustomerMinimumMustList(Customer customer, IEnumerable<SalesTeam> salesTeams)
        {
            return IsOnCustomerMinimumMustList(customer, salesTeams);
        }
        
        /// <summary>
        /// Gets the PriorityItem data for a customer (ST)
        /// </summary>
        /// <param name="customer">The customer</param>
        /// <param name="salesTeams">The sales teams</param>
        /// <returns>The priority item data or null</returns>
        public ProductMinimumMustListData GetMinimumMustListData(Customer customer, IEnumerable<SalesTeam> salesTeams)
        {
            ProductMinimumMustListData result = null;
            if (CheckIfIsOnCustomerMinimumMustList(customer, salesTeams))
            {
                result = new ProductMinimumMustListData(ProductInternalId, customer.CustomerInternalId, salesTeams);
            }

            return result;
        }

        /// <summary>
        /// Checks if the product is in a ST independent campaign
        /// </summary>
        /// <param name="period">The campaign period</param>
        /// <param name="user">The user</param>
        /// <returns>True if the product is in a valid campaign; otherwise false</returns>
        public bool CheckIfIsInValidCampaign(CampaignPeriod period, User user)
        {
            // A null customer makes InValidCampaignForCustomer load the campaigns visible to the
            // user alone.
            return InValidCampaignForCustomer(period, null, user);
        }
        /// <summary>
        /// Checks if the product is in a campaign for the customer
        /// </summary>
        /// <param name="period">The campaign period</param>
        /// <param name="customer">The customer</param>
        /// <param name="user">The user</param>
        /// <returns>True if the product is in a valid campaign; otherwise false</returns>
        public bool CheckIfIsInValidCampaignForCustomer(CampaignPeriod period, Customer customer, User user)
        {
            return InValidCampaignForCustomer(period, customer, user);
        }

        /// <summary>
        /// Gets the wholesaler ID of that product
        /// </summary>
        /// <param name="wholesaler">the wholesaler</param>
        /// <returns>a string that contains the wholesaler ID of the product</returns>
        public string GetWholesalerProductId(Customer wholesaler)
        {
            return DatabaseContext.Current.Database.ExecuteScalar<string>(WholesalerProductCodeStatement, false,
                new DbIntParameter("cus_id", wholesaler.CustomerInternalId),
                new DbIntParameter("prd_id", ProductInternalId));
        }

        /// <summary>
        /// Gets the customer ID of the product and sales team
        /// </summary>
        /// <param name="customer">the customer</param>
        /// <param name="salesTeam">the sales team</param>
        /// <returns>a string that contains the customer ID of the product</returns>
        public string GetCustomerProductId(Customer customer, SalesTeam salesTeam)
        {
            return DatabaseContext.Current.Database.ExecuteScalar<string>(CustomerProductCodeStatement, false,
                new DbIntParameter("cus_id", customer.CustomerInternalId),
                new DbIntParameter("prd_id", ProductInternalId),
                new DbIntParameter("st_id", salesTeam.SalesTeamInternalId));
        }

        /// <summary>
        /// Gets all packages
        /// </summary>
        /// <returns>All packages</returns>
        public ProductPackageCollection GetAllPackages()
        {
            return _productPackageCollection.Value;
        }

        /// <summary>
        /// Gets all product barcodes
        /// </summary>
        /// <returns>All barcodes</returns>
        public ProductBarcodeCollection GetProductBarcodes()
        {
            return _productBarcodeCollection.Value;
        }

        /// <summary>
        /// Gets the default packaging.
        /// </summary>
        /// <returns>
        /// The default packaging.
        /// </returns>
        public ProductPackage GetDefaultPackage()
        {
            ProductPackage result = null;

            // An empty package counts as no package, so callers get null instead of an empty
            // object. The same rule applies to the other package getters.
            if (!_defaultPackagingUnit.Value.IsEmpty)
                result = _defaultPackagingUnit.Value;

            return result;
        }

        /// <summary>
        /// Gets the minimal package
        /// </summary>
        /// <returns>The minimal package</returns>
        public ProductPackage GetMinimalPackage()
        {
            ProductPackage result = null;

            if (!_minimalPackagingUnit.Value.IsEmpty)
                result = _minimalPackagingUnit.Value;

            return result;
        }

        /// <summary>
        /// Gets the reporting package
        /// </summary>
        /// <returns>The reporting package</returns>
        public ProductPackage GetReportingPackage()
        {
            ProductPackage result = null;

            if (!_reportingUnit.Value.IsEmpty)
                result = _reportingUnit.Value;

            return result;
        }

        /// <summary>
        /// Gets the atomic packaging of this product
        /// </summary>
        /// <returns>The atomic packaging</returns>
        public ProductPackage GetAtomicPackaging()
        {
            ProductPackage result = null;
            if (!_atomicPackagingUnit.Value.IsEmpty)
                result = _atomicPackagingUnit.Value;
            return result;
        }

        /// <summary>
        /// Gets the product category of the product
        /// </summary>
        /// <returns>The product category</returns>
        public ProductCategory GetProductCategory()
        {
            return _productCategory.Value;
        }

        /// <summary>
        /// Gets the member of the combo product
        /// </summary>
        /// <returns>The combo product members</returns>
        public ComboProductMemberCollection GetComboProductMembers()
        {
            return _productMemberCollection.Value;
        }

        /// <summary>
        /// Gets the product Returnables of the product
        /// </summary>
        /// <returns>The product returnables</returns>
        public ProductReturnableCollection GetProductReturnables()
        {
            return _productReturnableCollection.Value;
        }

        /// <summary>
        /// Gets the base price of the product
        /// </summary>
        /// <param name="customer">The customer</param>
        /// <param name="wholesaler">The wholesaler</param>
        /// <param name="date">The delivery date</param>
        /// <param name="salesTeam">The sales team</param>
        /// <returns>The price of product</returns>
        public decimal GetBasePrice(Customer customer, Customer wholesaler, DateTime? date, SalesTeam salesTeam)
        {
            decimal? basePrice;

            // Combo products are priced from their members instead of from their own row.
            var statement = IsComboProduct ? ComboProductBasePriceStatement : BasePriceStatement;
            {
                int? wholesalerInternalId = null;
                int? customerInternalId = null;
                int? salesTeamInternalId = null;
                // Each missing argument is passed as a null id, which removes that source from the
                // price list joins.
                if (wholesaler != null)
                {
                    wholesalerInternalId = wholesaler.CustomerInternalId;
                }

                if (customer != null)
                {
                    customerInternalId = customer.CustomerInternalId;
                }

                if (salesTeam != null)
                {
                    salesTeamInternalId = salesTeam.SalesTeamInternalId;
                }

                basePrice = DatabaseContext.Current.Database.ExecuteScalar<decimal?>(statement,
                    true,
                    new DbIntParameter("wholesalerInternalId", wholesalerInternalId),
                    new DbIntParameter("customerInternalId", customerInternalId),
                    new DbDateParameter("deliveryDate", date),
                    new DbIntParameter("salesTeamId", salesTeamInternalId),
                    new DbIntParameter("productId", ProductInternalId));
            }

            // No matching product row yields 0, not an error.
            return basePrice ?? 0;
        }

        /// <summary>
        /// Checks if the product is in the given product category or a sub category
        /// </summary>
        /// <param name="category">The given category</param>
        /// <returns>True if the product is in the category; otherwise false</returns>
        public bool IsInCategorySubHierarchy(ProductCategory category)
        {
            ProductCategory baseCategory = GetProductCategory();
            // Assumes GetProductCategory never returns null, because the category is built from
            // the id, which becomes 0 when the column is null.
            return baseCategory.ProductCategoryInternalId == category.ProductCategoryInternalId || baseCategory.IsSubCategoryOf(category);
        }

        /// <summary>
        /// Checks if the product is in the given product brand or a sub brand
        /// </summary>
        /// <param name="brand">The given brand</param>
        /// <returns>True if the product is in the brand; otherwise false</returns>
        public bool IsInBrandSubHierarchy(ProductBrand brand)
        {
            ProductBrand baseBrand = GetCurrentProductBrand();
            // A product with no brand valid today is in no brand hierarchy.
            return baseBrand != null && (baseBrand.ProductBrandInternalId == brand.ProductBrandInternalId || baseBrand.IsSubBrandOf(brand));
        }

        /// <summary>
        /// Checks if the product has given product codelist or product codelist sub codelist
        /// </summary>
        /// <param name="codelistItem">The given codelist item</param>
        /// <returns>True if the product has given product codelist or product codelist sub codelist</returns>
        public bool IsInCodelistSubHierarchy(CodelistItem codelistItem)
        {
            CodelistItem codelistItemToCheck = null;

            // A codelist item whose Type is not one of the twelve product codelists leaves the
            // value null, so the result depends on Equals with null. An unset codelist on the
            // product behaves the same way.
            switch (codelistItem.Type)
            {
                case CodelistItemId.ProductCodelist1:
                    codelistItemToCheck = Codelist1Value;
                    break;
                case CodelistItemId.ProductCodelist2:
                    codelistItemToCheck = Codelist2Value;
                    break;
                case CodelistItemId.ProductCodelist3:
                    codelistItemToCheck = Codelist3Value;
                    break;
                case CodelistItemId.ProductCodelist4:
                    codelistItemToCheck = Codelist4Value;
                    break;
                case CodelistItemId.ProductCodelist5:
                    codelistItemToCheck = Codelist5Value;
                    break;
                case CodelistItemId.ProductCodelist6:
                    codelistItemToCheck = Codelist6Value;
                    break;
                case CodelistItemId.ProductCodelist7:
                    codelistItemToCheck = Codelist7Value;
                    break;
                case CodelistItemId.ProductCodelist8:
                    codelistItemToCheck = Codelist8Value;
                    break;
                case CodelistItemId.ProductCodelist9:
                    codelistItemToCheck = Codelist9Value;
                    break;
                case CodelistItemId.ProductCodelist10:
                    codelistItemToCheck = Codelist10Value;
                    break;
                case CodelistItemId.ProductCodelist11:
                    codelistItemToCheck = Codelist11Value;
                    break;
                case CodelistItemId.ProductCodelist12:
                    codelistItemToCheck = Codelist12Value;
                    break;
            }

            // Only exact equality is tested here; no parent item is checked despite the method
            // name.
            return codelistItem.Equals(codelistItemToCheck);
        }

        /// <summary>
        /// Compares two instances of this class
        /// </summary>
        public override bool Equals(object obj)
        {
            bool result = false;

            // Equality rests only on ProductInternalId.
            if (obj is Product product)
            {
                result = product.ProductInternalId == ProductInternalId;
            }

            return result;
        }

        #endregion

        #region Internal API

        /// <summary>
        /// These are bit masks tested against PRD_Flags. The values are separate powers of two, so
        /// any set of them can be combined.
        /// </summary>
        internal static int FlagNewProduct { get => 1; }
        internal static int FlagProductWithSerialNumber { get => 2; }
        internal static int FlagPosMaterial { get => 4; }
        internal static int FlagSynchronizedEverywhere { get => 32; }
        internal static int FlagWithFractionalQuantity { get => 64; }
        internal static int FlagOutOfStock { get => 128; }
        internal static int FlagCompetetive { get => 512; }
        internal static int FlagService { get => 2048; }
        internal static int FlagDiscontinued { get => 16384; }
        internal static int FlagVirtual { get => 32768; }
        internal static int FlagRestrictedIfNotLister { get => 65536; }

        /// <summary>
        /// Gets the package with the given name
        /// </summary>
        /// <returns>The package or null</returns>
        internal ProductPackage GetPackage(string productPackageName)
        {
            ProductPackage result = null;

            // Returns null when the named unit does not exist for this product.
            ProductPackage nextPackage = new ProductPackage(ProductInternalId, productPackageName);
            if (!nextPackage.IsEmpty)
                result = nextPackage;
            return result;
        }

        /// <summary>
        /// Gets the product brand of the product
        /// </summary>
        internal ProductBrand GetCurrentProductBrand()
        {
            return _currentBrand.Value;
        }

        internal static bool CheckIfExists(int productInternalId)
        {
            bool result;

            using (var reader = DatabaseContext.Current.Database.ExecuteQueryTopOne(CheckProductStatement, true,
                       new DbIntParameter("prd_id", productInternalId)))
            {
                result = reader != null;
            }

            return result;
        }

        /// <summary>
        /// This is a correlated subquery that expects an outer query aliasing Product as
        /// PriceListProduct. Priority order is customer-per-sales-team list, then customer list,
        /// then distributor-per-sales-team list, then distributor list. Within one list, rows with
        /// any validity bound sort before open-ended rows, then the latest ValidFrom, then the
        /// lowest price; only one row is returned.
        /// </summary>
        internal const string PriceListRowStatement =
            "\r\n         select PriceListRow.PLR_PRICE" +
            "\r\n           from PriceListRow  " +
            "\r\n                left outer join Customer as Distributor " +
            "\r\n                  on Distributor.CUS_ID = @wholesalerInternalId                " +
            "\r\n                left outer join CustomerST as DistributorST " +
            "\r\n                  on DistributorST.CUS_ID = @wholesalerInternalId   " +
            "\r\n                 and DistributorST.ST_ID = @salesTeamId" +
            "\r\n                left outer join Customer as Customer " +
            "\r\n                  on Customer.CUS_ID = @customerInternalId " +
            "\r\n                left outer join CustomerST as CustomerST " +
            "\r\n                  on CustomerST.CUS_ID = @customerInternalId " +
            "\r\n                 and CustomerST.ST_ID = @salesTeamId" +
            "\r\n          where PriceListRow.PL_ID in (Customer.PL_ID, Distributor.PL_IDDIST, CustomerST.PL_ID, DistributorST.PL_IDDIST)" +
            "\r\n            and PriceListRow.PLR_PRICE is not null" +
            "\r\n            and PriceListRow.PRD_ID = PriceListProduct.PRD_ID  " +
            "\r\n            and (date(PriceListRow.PLR_ValidFrom) <= date(@deliveryDate) or PriceListRow.PLR_ValidFrom is Null) " +
            "\r\n            and (date(PriceListRow.PLR_ValidTill) >= date(@deliveryDate) or PriceListRow.PLR_ValidTill is Null)" +
            "\r\n          order by case" +
            "\r\n                     when (PriceListRow.PL_ID = CustomerST.PL_ID) then 1" +
            "\r\n                     when (PriceListRow.PL_ID = Customer.PL_ID) then 2" +
            "\r\n                     when (PriceListRow.PL_ID = DistributorST.PL_IDDIST) then 3" +
            "\r\n                     when (PriceListRow.PL_ID = Distributor.PL_IDDIST) then 4" +
            "\r\n                     else 5                " +
            "\r\n                   end asc, " +
            "\r\n                   (PriceListRow.PLR_ValidFrom is null and PriceListRow.PLR_ValidTill is null) asc, " +
            "\r\n                   PriceListRow.PLR_ValidFrom desc, " +
            "\r\n                   PriceListRow.PLR_Price asc limit 1";

        #endregion

        #region Private implementation

        #region SQL statements

        private const string SqlStatement =
            "\r\n         select PRD_ID as ProductInternalId," +
            "\r\n                PRD_RealID as Id," +
            "\r\n                PRD_Name as Name," +
            "\r\n                PRD_LongName as LongName," +
            "\r\n                PRD_Price as Price," +
            "\r\n                PRD_Price2 as Price2," +
            "\r\n                PRD_SeqNo as SequenceNumber," +
            "\r\n                PRD_PLU as PLU," +
            "\r\n                PRD_EUClass as EuClass," +
            "\r\n                PRD_VAT as ProductVat," +
            "\r\n                PRD_Flags as Flags," +
            "\r\n                (select AtomicProdPackU.PPU_Name" +
            "\r\n                   from ProdPackU as AtomicProdPackU" +
            "\r\n                  where AtomicProdPackU.PRD_ID = Product.PRD_ID" +
            "\r\n                    and AtomicProdPackU.PPU_Qty = 1" +
            "\r\n                  order by AtomicProdPackU.PPU_ID asc limit 1) as AtomicPackagingUnit," +
            "\r\n                PRD_MinimalPackagingUnit as MinimalPackagingUnit," +
            "\r\n                PRD_DefaultPackagingUnit as DefaultPackagingUnit," +
            "\r\n                PRD_ReportingUnit as ReportingUnit," +
            "\r\n                PRD_FacingWidth as FacingWidth," +
            "\r\n                PRD_FacingHeight as FacingHeight," +
            "\r\n                PRD_FacingDepth as FacingDepth," +
            "\r\n                PRD_Image_StorageFileName as Image," +
            "\r\n                PRD_CL1 as ProductCL1," +
            "\r\n                PRD_CL2 as ProductCL2," +
            "\r\n                PRD_CL3 as ProductCL3," +
            "\r\n                PRD_CL4 as ProductCL4," +
            "\r\n                PRD_CL5 as ProductCL5," +
            "\r\n                PRD_CL6 as ProductCL6," +
            "\r\n                PRD_CL7 as ProductCL7," +
            "\r\n                PRD_CL8 as ProductCL8," +
            "\r\n                PRD_CL9 as ProductCL9," +
            "\r\n                PRD_CL10 as ProductCL10," +
            "\r\n                PRD_CL11 as ProductCL11," +
            "\r\n                PRD_CL12 as ProductCL12," +
            "\r\n                PRD_TReserved as TReserved," +
            "\r\n                PRD_LReserved as LReserved," +
            "\r\n                PRD_NReserved as NReserved," +
            "\r\n                PRD_TReserved2 as TReserved2," +
            "\r\n                PRD_LReserved2 as LReserved2," +
            "\r\n                PRD_NReserved2 as NReserved2," +
            "\r\n                PRD_BarcodeDefault as BarcodeDefault, " +
            "\r\n                PRD_ComboProduct as ComboProduct," +
            "\r\n                PRD_ValidFrom as ValidFrom," +
            "\r\n                PRD_ValidTill as ValidTill," +
            "\r\n                PRC_ID as ProductCategoryId," +
            "\r\n                PRD_TradeAssetType as PosMaterialType," +
            "\r\n                (select group_concat(ProductReturnable.PR_ReturnableID || ';' || ProductReturnable.PR_ProductQty)" +
            "\r\n                   from ProductReturnable" +
            "\r\n                  where ProductReturnable.PR_ProductID = Product.PRD_ID) as ReturnableItems," +
            "\r\n                PRD_Returnable as IsReturnable," +
            "\r\n                PRD_Note as Note" +
            "\r\n         from Product" +
            "\r\n         where prd_id = @prd_id";

        private const string WholesalerProductCodeStatement =
            "\r\n         select WPC_VALUE" +
            "\r\n         from WholesalerProductcode" +
            "\r\n         where cus_id = @cus_id " +
            "\r\n           and prd_id = @prd_id";

        private const string CustomerProductCodeStatement =
            "\r\n         select ProductIdMappingView.ProductExternalId as ProductExternalId" +
            "\r\n           from ProductIdMappingView" +
            "\r\n          where ProductIdMappingView.ProductId = @prd_id" +
            "\r\n            and ProductIdMappingView.CustomerId = @cus_id" +
            "\r\n            and ProductIdMappingView.SalesTeamId = @st_id";

        /// <summary>
        /// Falls back to the product's own PRD_PRICE when no price list row matches. The embedded
        /// row query refers to the outer PriceListProduct alias, so both statements must keep that
        /// alias name.
        /// </summary>
        private const string BasePriceStatement =
            "\r\n         select coalesce(( " + PriceListRowStatement + "), PriceListProduct.PRD_PRICE)" +
            "\r\n           from Product as PriceListProduct" +
            "\r\n          where PriceListProduct.PRD_ID = @productId";

        /// <summary>
        /// Combo base price sums member quantity times pack size times each member's resolved
        /// price, using the same price list priority as single products. If no member row joins,
        /// sum returns null, and GetBasePrice turns that into 0.
        /// </summary>
        private const string ComboProductBasePriceStatement =
            "\r\n         select sum(ComboProductMember.CPRD_Qty * ProdPackU.PPU_Qty * coalesce((" + PriceListRowStatement + "), PriceListProduct.PRD_PRICE))" +
            "\r\n           from Product" +
            "\r\n              join ComboProductMember" +
            "\r\n                on Product.PRD_ID = ComboProductMember.CPRD_ParentProductID" +
            "\r\n              join Product as PriceListProduct" +
            "\r\n                on PriceListProduct.PRD_ID = ComboProductMember.CPRD_MemberProductID" +
            "\r\n              join ProdPackU" +
            "\r\n                on ProdPackU.PPU_Name = ComboProductMember.CPRD_Unit" +
            "\r\n               and ProdPackU.PRD_ID = ComboProductMember.CPRD_MemberProductID" +
            "\r\n          where Product.PRD_ID = @productId";

        private const string ComboMembersPriceStatement =
            "\r\n         select ComboProductMember.CPRD_Qty as Qty, " +
            "\r\n                Product.PRD_Price as Price, " +
            "\r\n                Product.PRD_Price2 as Price2," +
            "\r\n                ProdPackU.PPU_Qty as UnitQty " +
            "\r\n         from ComboProductMember" +
            "\r\n              join ProdPackU" +
            "\r\n                on ProdPackU.PRD_ID = ComboProductMember.CPRD_MemberProductID" +
            "\r\n               and ProdPackU.PPU_Name = ComboProductMember.CPRD_Unit" +
            "\r\n              join Product" +
            "\r\n                on Product.PRD_ID = ComboProductMember.CPRD_MemberProductID" +
            "\r\n         where ComboProductMember.CPRD_ParentProductID = @parentId";

        private const string SimpleProductStatement =
            "\r\n         select 1" +
            "\r\n           from Product " +
            "\r\n          where 1 = 1";

        private const string CheckProductStatement =
            "\r\n         select 1" +
            "\r\n         from Product" +
            "\r\n         where prd_id = @prd_id";

        /// <summary>
        /// Picks the brand assignment valid on the current date, at day granularity. When several
        /// brands are valid, the lowest HIE_ID wins.
        /// </summary>
        private const string GetCurrentBrandStatement =
            "\r\n         select Prod2Hierarchy.HIN_ID" +
            "\r\n         from Product" +
            "\r\n              join Prod2Hierarchy" +
            "\r\n                   on Prod2Hierarchy.PRD_ID = Product.PRD_ID" +
            "\r\n                      and (date(Prod2Hierarchy.P2H_VALIDFROM) <= date(@currentDateTime) or Prod2Hierarchy.P2H_VALIDFROM is Null) " +
            "\r\n                      and (date(Prod2Hierarchy.P2H_VALIDTILL) >= date(@currentDateTime) or Prod2Hierarchy.P2H_VALIDTILL is Null) " +
            "\r\n              join Hierarchy" +
            "\r\n                   on Prod2Hierarchy.HIE_ID = Hierarchy.HIE_ID" +
            "\r\n                      and Hierarchy.HIE_IntType = @brandHierarchyIntType" +
            "\r\n         where Product.PRD_ID = @productId" +
            "\r\n         order by Hierarchy.HIE_ID limit 1";

        #endregion

        #region MBO code

        private static readonly Lazy<CodelistItemCollection> _codelist1Collection = new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.ProductCodelist1));

        private static readonly Lazy<CodelistItemCollection> _codelist2Collection = new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.ProductCodelist2));

        private static readonly Lazy<CodelistItemCollection> _codelist3Collection = new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.ProductCodelist3));

        private static readonly Lazy<CodelistItemCollection> _codelist4Collection = new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.ProductCodelist4));

        private static readonly Lazy<CodelistItemCollection> _codelist5Collection = new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.ProductCodelist5));
        
        private static readonly Lazy<CodelistItemCollection> _codelist6Collection = new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.ProductCodelist6));

        private static readonly Lazy<CodelistItemCollection> _codelist7Collection = new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.ProductCodelist7));

        private static readonly Lazy<CodelistItemCollection> _codelist8Collection = new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.ProductCodelist8));

        private static readonly Lazy<CodelistItemCollection> _codelist9Collection = new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.ProductCodelist9));

        private static readonly Lazy<CodelistItemCollection> _codelist10Collection = new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.ProductCodelist10));

        private static readonly Lazy<CodelistItemCollection> _codelist11Collection = new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.ProductCodelist11));

        private static readonly Lazy<CodelistItemCollection> _codelist12Collection = new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.ProductCodelist12));

        private static readonly Lazy<CodelistItemCollection> _posMaterialTypeCollection = new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.PosMaterialType));

        #endregion

        private Lazy<ProductBarcodeCollection> _productBarcodeCollection;
        private Lazy<ProductPackageCollection> _productPackageCollection;
        private Lazy<ComboProductMemberCollection> _productMemberCollection;
        private Lazy<ProductReturnableCollection> _productReturnableCollection;
        private Lazy<ProductPackage> _minimalPackagingUnit;
        private Lazy<ProductPackage> _defaultPackagingUnit;
        private Lazy<ProductPackage> _reportingUnit;
        private Lazy<ProductPackage> _atomicPackagingUnit;
        private Infrastructure.Flags _flags;
        private Lazy<CodelistItem> _codelistItem1;
        private Lazy<CodelistItem> _codelistItem2;
        private Lazy<CodelistItem> _codelistItem3;
        private Lazy<CodelistItem> _codelistItem4;
        private Lazy<CodelistItem> _codelistItem5;
        private Lazy<CodelistItem> _codelistItem6;
        private Lazy<CodelistItem> _codelistItem7;
        private Lazy<CodelistItem> _codelistItem8;
        private Lazy<CodelistItem> _codelistItem9;
        private Lazy<CodelistItem> _codelistItem10;
        private Lazy<CodelistItem> _codelistItem11;
        private Lazy<CodelistItem> _codelistItem12;
        private Lazy<ProductVat> _productVat;
        private Lazy<ProductCategory> _productCategory;
        private Lazy<ProductBrand> _currentBrand;
        private Lazy<CodelistItem> _posMaterialType;

        /// <summary>
        /// Fills the fields from the reader
        /// </summary>
        /// <param name="dataReaderRow">The reader</param>
        private void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow)
        {
            ProductInternalId = dataReaderRow.GetIntValue("ProductInternalId").GetValueOrDefault();            
            Id = dataReaderRow.GetStringValue("Id", true);
            LongName = dataReaderRow.GetStringValue("LongName", true);
            // The ComboProduct column is read with .Value rather than GetValueOrDefault, so a null
            // in that column makes construction fail instead of treating the product as a
            // non-combo product.
            IsComboProduct = dataReaderRow.GetBoolValue("ComboProduct").Value;

            // Combo products ignore their own PRD_Price and PRD_Price2 columns; both prices are
            // rebuilt from the members, so this flag must be known before the prices are set.
            if (IsComboProduct)
            {
                decimal price = 0;
                decimal price2 = 0;

                // Get the prices from the combo products
                using (var data = DatabaseContext.Current.Database.ExecuteQuery(ComboMembersPriceStatement, true, new DbIntParameter("parentId", ProductInternalId)))
                {
                    // A combo with no member rows, or whose member unit has no matching ProdPackU
                    // row, drops out of the inner joins and ends with Price and Price2 of 0.
                    foreach(DbDataReaderData row in data)
                    {
                        var memberQty = row.GetDecimalValue("Qty").GetValueOrDefault();
                        var memberUnitQty = row.GetDecimalValue("UnitQty").GetValueOrDefault();
                        // Each member contributes unit price times member quantity times the pack
                        // size of the member's unit. Example: a member with Price 1.50, Qty 2 and
                        // UnitQty 6 adds 1.50 * 2 * 6 = 18.00 to Price. A missing value counts as
                        // zero, so that member then adds nothing.
                        price += (row.GetDecimalValue("Price").GetValueOrDefault() * memberQty * memberUnitQty);
                        price2 += (row.GetDecimalValue("Price2").GetValueOrDefault() * memberQty * memberUnitQty);
                    }
                }

                Price = price;
                Price2 = price2;
            }
            else
            {
                Price = dataReaderRow.GetDecimalValue("Price").GetValueOrDefault();
                Price2 = dataReaderRow.GetDecimalValue("Price2").GetValueOrDefault();
            }

            SequenceNumber = dataReaderRow.GetIntValue("SequenceNumber");
            PLU = dataReaderRow.GetStringValue("PLU", true);
            EuClass = dataReaderRow.GetStringValue("EuClass", true);
            ProductCategoryInternalId = dataReaderRow.GetIntValue("ProductCategoryId").GetValueOrDefault();
            Name = dataReaderRow.GetStringValue("Name", true);
            Note = dataReaderRow.GetStringValue("Note", true);
            // BarcodeDefault is read with .Value, so a null in that column makes construction
            // fail.
            IsDefaultBarcodeProduct = dataReaderRow.GetBoolValue("BarcodeDefault").Value;
            FacingWidth = dataReaderRow.GetDecimalValue("FacingWidth");
            FacingHeight = dataReaderRow.GetDecimalValue("FacingHeight");
            FacingDepth = dataReaderRow.GetDecimalValue("FacingDepth");
            ImageName = dataReaderRow.GetStringValue("Image", true);

            int? codelist1Key = dataReaderRow.GetIntValue("ProductCL1");
            int? codelist2Key = dataReaderRow.GetIntValue("ProductCL2");
            int? codelist3Key = dataReaderRow.GetIntValue("ProductCL3");
            int? codelist4Key = dataReaderRow.GetIntValue("ProductCL4");
            int? codelist5Key = dataReaderRow.GetIntValue("ProductCL5");
            int? codelist6Key = dataReaderRow.GetIntValue("ProductCL6");
            int? codelist7Key = dataReaderRow.GetIntValue("ProductCL7");
            int? codelist8Key = dataReaderRow.GetIntValue("ProductCL8");
            int? codelist9Key = dataReaderRow.GetIntValue("ProductCL9");
            int? codelist10Key = dataReaderRow.GetIntValue("ProductCL10");
            int? codelist11Key = dataReaderRow.GetIntValue("ProductCL11");
            int? codelist12Key = dataReaderRow.GetIntValue("ProductCL12");            
            
            // Codelist lookups are deferred until first read; the keys are captured now because
            // the reader row is only valid during construction. A null key yields a null item
            // without any lookup.
            _codelistItem1 = new Lazy<CodelistItem>(() => codelist1Key == null ? null : CodelistItemCollection.GetCodelistItem(CodelistItemId.ProductCodelist1, codelist1Key.Value));
            _codelistItem2 = new Lazy<CodelistItem>(() => codelist2Key == null ? null : CodelistItemCollection.GetCodelistItem(CodelistItemId.ProductCodelist2, codelist2Key.Value));
            _codelistItem3 = new Lazy<CodelistItem>(() => codelist3Key == null ? null : CodelistItemCollection.GetCodelistItem(CodelistItemId.ProductCodelist3, codelist3Key.Value));
            _codelistItem4 = new Lazy<CodelistItem>(() => codelist4Key == null ? null : CodelistItemCollection.GetCodelistItem(CodelistItemId.ProductCodelist4, codelist4Key.Value));
            _codelistItem5 = new Lazy<CodelistItem>(() => codelist5Key == null ? null : CodelistItemCollection.GetCodelistItem(CodelistItemId.ProductCodelist5, codelist5Key.Value));
            _codelistItem6 = new Lazy<CodelistItem>(() => codelist6Key == null ? null : CodelistItemCollection.GetCodelistItem(CodelistItemId.ProductCodelist6, codelist6Key.Value));
            _codelistItem7 = new Lazy<CodelistItem>(() => codelist7Key == null ? null : CodelistItemCollection.GetCodelistItem(CodelistItemId.ProductCodelist7, codelist7Key.Value));
            _codelistItem8 = new Lazy<CodelistItem>(() => codelist8Key == null ? null : CodelistItemCollection.GetCodelistItem(CodelistItemId.ProductCodelist8, codelist8Key.Value));
            _codelistItem9 = new Lazy<CodelistItem>(() => codelist9Key == null ? null : CodelistItemCollection.GetCodelistItem(CodelistItemId.ProductCodelist9, codelist9Key.Value));
            _codelistItem10 = new Lazy<CodelistItem>(() => codelist10Key == null ? null : CodelistItemCollection.GetCodelistItem(CodelistItemId.ProductCodelist10, codelist10Key.Value));
            _codelistItem11 = new Lazy<CodelistItem>(() => codelist11Key == null ? null : CodelistItemCollection.GetCodelistItem(CodelistItemId.ProductCodelist11, codelist11Key.Value));
            _codelistItem12 = new Lazy<CodelistItem>(() => codelist12Key == null ? null : CodelistItemCollection.GetCodelistItem(CodelistItemId.ProductCodelist12, codelist12Key.Value));
            
            ValidFrom = dataReaderRow.GetDateTimeValue("ValidFrom");
            ValidTill = dataReaderRow.GetDateTimeValue("ValidTill");

            var vatlistKey = dataReaderRow.GetIntValue("ProductVat");
            // A missing VAT key is looked up as 0 rather than skipped. When no codelist item
            // exists, the result is default(ProductVat), and a missing decimal rate becomes 0.
            _productVat = new Lazy<ProductVat>(() =>
            {
                var productVat = CodelistItemCollection.GetCodelistItem(CodelistItemId.ProductVatLevel, vatlistKey.GetValueOrDefault());
                if (productVat == null)
                    return default(ProductVat);

                return new ProductVat(productVat.CodelistItemInternalId, productVat.Value, productVat.DecimalValue.GetValueOrDefault());
            });

            DecimalField1 = dataReaderRow.GetDecimalValue("NReserved");
            DecimalField2 = dataReaderRow.GetDecimalValue("NReserved2");
            IntegerField1 = dataReaderRow.GetIntValue("LReserved");
            IntegerField2 = dataReaderRow.GetIntValue("LReserved2");
            TextField1 = dataReaderRow.GetStringValue("TReserved", true);
            TextField2 = dataReaderRow.GetStringValue("TReserved2", true);

            string minimalPackagingUnit = dataReaderRow.GetStringValue("MinimalPackagingUnit", true);
            // Package lookups are deferred and built even when the unit name is null; the
            // Get*Package methods turn an empty package into null.
            _minimalPackagingUnit = new Lazy<ProductPackage>(() => new ProductPackage(ProductInternalId, minimalPackagingUnit));

            string defaultPackagingUnit = dataReaderRow.GetStringValue("DefaultPackagingUnit", true);
            _defaultPackagingUnit = new Lazy<ProductPackage>(() => new ProductPackage(ProductInternalId, defaultPackagingUnit));

            string reportingUnit = dataReaderRow.GetStringValue("ReportingUnit", true);
            _reportingUnit = new Lazy<ProductPackage>(() => new ProductPackage(ProductInternalId, reportingUnit));

            string atomicPackagingUnit = dataReaderRow.GetStringValue("AtomicPackagingUnit", true);
            _atomicPackagingUnit = new Lazy<ProductPackage>(() => new ProductPackage(ProductInternalId, atomicPackagingUnit));

            // A null Flags column means no flag is set, so every Is* flag property is then false.
            _flags = new Infrastructure.Flags(dataReaderRow.GetIntValue("Flags").GetValueOrDefault());
            ReturnableItems = new Dictionary<int, int>();
            // Get returnable items from the product reader
            var returnableItemsString = dataReaderRow.GetStringValue("ReturnableItems", true);
            // With no ProductReturnable rows, group_concat yields null, so ReturnableItems stays
            // an empty dictionary rather than null.
            if (returnableItemsString != null)
            {
                // Example: "7;2,9;1" becomes {7→2, 9→1}. Pairs whose parts do not parse as
                // integers are skipped. A piece without a ';' makes splitted[1] throw, and a
                // repeated returnable id makes Add throw.
                foreach (var item in returnableItemsString.Split(','))
                {
                    var splitted = item.Split(';');
                    if (int.TryParse(splitted[0], out var returnableId) && int.TryParse(splitted[1], out var qty))
                    {
                        ReturnableItems.Add(returnableId, qty);
                    }
                }
            }

            // IsReturnable defaults to false when the column is null, unlike ComboProduct and
            // BarcodeDefault, which require a value.
            IsReturnable = dataReaderRow.GetBoolValue("IsReturnable").GetValueOrDefault(false);

            _productCategory = new Lazy<ProductCategory>(() => new ProductCategory(ProductCategoryInternalId));
            _currentBrand = new Lazy<ProductBrand>(GetProductBrand);

            var posMaterialTypeKey = dataReaderRow.GetIntValue("PosMaterialType");
            _posMaterialType = new Lazy<CodelistItem>(() => posMaterialTypeKey == null ? null : CodelistItemCollection.GetCodelistItem(CodelistItemId.PosMaterialType, posMaterialTypeKey.Value));
        }

        /// <summary>
        /// Gets the actual ProductBrand
        /// </summary>
        private ProductBrand GetProductBrand()
        {
            ProductBrand result = null;

            // The type value 10 selects brand hierarchies and must match HIE_IntType in the data.
            int? brandId = DatabaseContext.Current.Database.ExecuteScalar<int?>(GetCurrentBrandStatement, true,
                new DbDateParameter("currentDateTime", CurrentDateTime.Instance.Get()),
                new DbIntParameter("brandHierarchyIntType", ProductBrand.IntType),
                new DbIntParameter("productId", ProductInternalId));

            if (brandId != null)
            {
                result = new ProductBrand(brandId.Value);
            }

            return result;
        }

        /// <summary>
        /// Assumes the listing table was already filled for this customer and its sales teams; the
        /// public Check methods do that first.
        /// </summary>
        protected bool IsListedAtCustomerWithoutInitListing(Customer customer, IEnumerable<SalesTeam> salesTeams)
        {
            ListingProductFilter filter = new ListingProductFilter(customer.CustomerInternalId, ProductInternalId, "PRD_ID", salesTeams);
            // SimpleProductStatement ends in "where 1 = 1", so the filter's WhereStatement can be
            // appended as further "and" clauses.
            using (var reader = DatabaseContext.Current.Database.ExecuteQueryTopOne(SimpleProductStatement + filter.WhereStatement, false, filter.Parameters.ToArray()))
            {
                return reader != null;
            }
        }

        protected bool CheckIfIsNewInListingWithoutInitListing(Customer customer, IEnumerable<SalesTeam> salesTeams)
        {
            NewInListingProductFilter filter = new NewInListingProductFilter(customer.CustomerInternalId, ProductInternalId, "PRD_ID", salesTeams);
            using (var reader = DatabaseContext.Current.Database.ExecuteQueryTopOne(SimpleProductStatement + filter.WhereStatement, false, filter.Parameters.ToArray()))
            {
                return reader != null;
            }
        }

        /// <summary>
        /// Checks if the product is a priority item product of the customer
        /// </summary>
        /// <param name="customer">The customer</param>
        /// <param name="salesTeams">The sales teams</param>
        /// <returns>True if the filter has any products; otherwise false</returns>
        private bool IsOnCustomerMinimumMustList(Customer customer, IEnumerable<SalesTeam> salesTeams)
        {
            // The must-list table is filled for the customer before the filter reads it.
            MinimumMustListProducts.InsertMinimumMustListProducts(customer.CustomerInternalId);
            MinimumMustListProductsFilter filter = new MinimumMustListProductsFilter(customer.CustomerInternalId, ProductInternalId, salesTeams, "PRD_ID");
            using (var reader = DatabaseContext.Current.Database.ExecuteQueryTopOne(SimpleProductStatement + filter.WhereStatement, false, filter.Parameters.ToArray()))
            {
                return reader != null;
            }
        }
        
        private bool InValidCampaignForCustomer(CampaignPeriod period, Customer customer, User user)
        {
            bool result = false;

            var periods = new List<CampaignPeriod>() { period };
            CampaignCollection campaigns = customer == null ? new CampaignCollection(user) : new CampaignCollection(customer, user);
            CampaignCollectionFilterBuilder filterBuilder = new CampaignCollectionFilterBuilder();
            // The campaign filter keeps campaigns that intersect the given period, using today's
            // date for both date bounds.
            filterBuilder.FilterCampaignsWherePeriodIntersects(periods, CurrentDateTime.Instance.Get().Date, CurrentDateTime.Instance.Get().Date);
            campaigns.LoadItems(filterBuilder);
            // Stops at the first campaign that contains the product. With no campaigns, the result
            // is false.
            foreach (var campaign in campaigns)
            {
                var filter = new CampaignProductFilter(campaign.CampaignInternalId, ProductInternalId, "PRD_ID");
                using (var reader = DatabaseContext.Current.Database.ExecuteQueryTopOne(SimpleProductStatement + filter.WhereStatement, false, filter.Parameters.ToArray()))
                {
                    if (reader != null)
                    {
                        result = true;
                        break;
                    }
                }
            }

            return result;
        }
        #endregion
    }
}
