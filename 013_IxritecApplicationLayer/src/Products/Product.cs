/*
 * Wraps a business-layer product for the application layer, passing its simple values straight
 * through as read-only properties and exposing related data (packages, barcodes, sales teams,
 * listing, availability, codelist values) through async methods. Each async method runs the
 * blocking business-layer work inside a CustomTaskScheduler.Schedule callback, stores the outcome
 * in a local captured by that callback, and reads the local only after the await, then wraps
 * business objects in application-layer presenters. Per-sales-team data is cached in a dictionary
 * that lives as long as the wrapper, and image loads are serialized by a single-slot semaphore.
 * GetFieldValueAsync turns a configurable field enum into the matching property or async lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.Attributes;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Customers;
using Ixritec.ApplicationLayer.Infrastructure.Blobs;
using Ixritec.ApplicationLayer.Products.Configurations;
using Ixritec.ApplicationLayer.SalesTeams;
using Ixritec.ApplicationLayer.Users;
using Ixritec.ApplicationLayer.Warehouses;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.ApplicationLayer.Products
{
    /// <summary>
    /// Application-layer presenter over one business-layer product; every instance owns its own
    /// cache and semaphore, so two wrappers of the same product share neither.
    /// </summary>
    public class Product
    {
        /// <summary>
        /// The wrapped business object, fixed at construction; every property and async method
        /// reads from it, and Equals compares its ProductInternalId.
        /// </summary>
        private readonly BusinessLayer.Products.Product _product;
        /// <summary>
        /// Cache of sales-team data keyed by SalesTeamInternalId, filled on first request per team
        /// by GetSTDataAsync and never cleared, so later changes to that data are not seen through
        /// this instance.
        /// </summary>
        private readonly Dictionary<int, ProductSTData> _productSTDataDictionary;
        /// <summary>
        /// Initial count of 1 lets only one GetDefaultImageAsync call load the blob at a time for
        /// this instance; no other member waits on it.
        /// </summary>
        private readonly SemaphoreSlim _semaphoreSlim;

        /// <summary>
        /// Internal so that only application-layer code can wrap business objects; the cache and
        /// semaphore start empty and free.
        /// </summary>
        internal Product(BusinessLayer.Products.Product product)
        {
            _product = product;
            _productSTDataDictionary = new Dictionary<int, ProductSTData>();
            _semaphoreSlim = new SemaphoreSlim(1);
        }

        public bool IsComboProduct => _product.IsComboProduct;
        public DateTime? ValidFrom => _product.ValidFrom;
        public DateTime? ValidTill => _product.ValidTill;

        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal Price => _product.Price;

        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal Price2 => _product.Price2;

        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal? DecimalField1 => _product.DecimalField1;

        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal? DecimalField2 => _product.DecimalField2;

        public decimal? FacingWidth => _product.FacingWidth;
        public decimal? FacingHeight => _product.FacingHeight;
        public decimal? FacingDepth => _product.FacingDepth;
        public string Id => _product.Id;
        public int ProductInternalId => _product.ProductInternalId;
        public string LongName => _product.LongName;
        public string Name => _product.Name;
        public string Note => _product.Note;
        public string PLU => _product.PLU;
        public int? SequenceNumber => _product.SequenceNumber;
        public string EuClass => _product.EuClass;
        public bool IsNewProduct => _product.IsNewProduct;
        public bool IsProductWithSerialNumber => _product.IsProductWithSerialNumber;
        public bool IsPosMaterial => _product.IsPosMaterial;
        public bool IsSynchronizedEverywhere => _product.IsSynchronizedEverywhere;
        public bool IsWithFractionalQuantity => _product.IsWithFractionalQuantity;
        public bool IsOutOfStock => _product.IsOutOfStock;
        public bool IsCompetetive => _product.IsCompetetive;
        public bool IsService => _product.IsService;
        public bool IsDiscontinued => _product.IsDiscontinued;
        public bool IsVirtual => _product.IsVirtual;
        public bool IsRestrictedIfNotListed => _product.IsRestrictedIfNotListed;
        public bool IsReturnable => _product.IsReturnable;

        public int? IntegerField1 => _product.IntegerField1;
        public int? IntegerField2 => _product.IntegerField2;
        public string TextField1 => _product.TextField1;
        public string TextField2 => _product.TextField2;
        public bool IsDefaultBarcodeProduct => _product.IsDefaultBarcodeProduct;

        /// <summary>
        /// Exposes the wrapped object to other application-layer types, for example the sales-team
        /// filter built in GetAllSalesTeamsAsync and the comparison in Equals.
        /// </summary>
        internal BusinessLayer.Products.Product BlProduct => _product;

        public async Task<string> GetWholesalerProductIdAsync(Customer wholesaler)
        {
            string externalIdentifier = null;
            // The lookup runs on the custom scheduler and writes into the captured local; the
            // value is only read after the await completes, so the caller gets null if the
            // business layer found no identifier.
            await CustomTaskScheduler.Schedule(() =>
            {
                externalIdentifier = _product.GetWholesalerProductId(wholesaler.BlCustomer);
            });
            return externalIdentifier;
        }

        /// <summary>
        /// Same closure pattern as the wholesaler lookup, but the identifier depends on both the
        /// customer and the sales team passed in.
        /// </summary>
        public async Task<string> GetCustomerProductIdAsync(Customer customer, SalesTeam salesTeam)
        {
            string externalIdentifier = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                externalIdentifier = _product.GetCustomerProductId(customer.BlCustomer, salesTeam.BlSalesTeam);
            });
            return externalIdentifier;
        }

        public async Task<BlobFile> GetDefaultImageAsync(bool loadData = true)
        {
            // Awaited before the try so that Release in finally only runs when a slot was actually
            // taken.
            await _semaphoreSlim.WaitAsync();
            try
            {
                // The return happens after the load is awaited, so the semaphore is held for the
                // whole load and released in finally even when the load throws.
                return await BlobFile.LoadExistingFileAsync(_product.ImageName, loadData);
            }
            finally
            {
                _semaphoreSlim.Release();
            }
        }

        /// <summary>
        /// Loads every package of the product and wraps each one; an empty business collection
        /// yields an empty presenter collection.
        /// </summary>
        public async Task<CollectionPresenter<ProductPackage>> GetAllPackagesAsync()
        {
            var packages = new List<ProductPackage>();
            await CustomTaskScheduler.Schedule(() =>
            {
                var productPackages = _product.GetAllPackages();
                // Items are loaded unconditionally here, unlike the default and minimal package
                // lookups, which load only when IsLoaded is false.
                productPackages.LoadItems();
                foreach (BusinessLayer.Products.ProductPackage productPackage in productPackages)
                {
                    packages.Add(new ProductPackage(productPackage));
                }
            });
            return new CollectionPresenter<ProductPackage>(packages);
        }

        /// <summary>
        /// Gets <see cref="ProductPackage"/> by its unique identifier
        /// </summary>
        /// <param name="packageIdentifier">Identifier of the product package</param>
        /// <returns>Returns <see cref="ProductPackage"/> or null if none was found</returns>
        public async Task<ProductPackage> GetPackageAsync(string packageIdentifier)
        {
            ProductPackage productPackage = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                // Builds presenters for all packages before searching, so the match is made on the
                // presenter's UniqueIdentifier rather than on a business-layer field.
                var productPackages = _product.GetAllPackages();
                productPackages.LoadItems();
                var presenters = productPackages.Select(x => new ProductPackage(x)).ToList();
                // FirstOrDefault leaves productPackage null when no package has the given
                // identifier; if several match, the first in collection order wins.
                productPackage = presenters.FirstOrDefault(x => x.UniqueIdentifier.Equals(packageIdentifier));
            });
            return productPackage;
        }

        /// <summary>
        /// Returns the product's default package, or the first of all its packages when no default
        /// is set, or null when the product has none.
        /// </summary>
        public async Task<ProductPackage> GetDefaultPackageAsync()
        {
            ProductPackage productPackage = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                var productPackage1 = _product.GetDefaultPackage();
                if (productPackage1 == null)
                {
                    var productPackages = _product.GetAllPackages();
                    // The collection is loaded only if it has not been loaded yet, avoiding a
                    // second load of items that are already present.
                    if (!productPackages.IsLoaded)
                    {
                        productPackages.LoadItems();
                    }
                    // Fallback choice depends on the collection's order: for packages A then B
                    // with no default, A is returned.
                    productPackage1 = productPackages.FirstOrDefault();
                }
                productPackage = productPackage1 != null ? new ProductPackage(productPackage1) : null;
            });
            return productPackage;
        }

        /// <summary>
        /// Unlike GetDefaultPackageAsync there is no fallback to the first package, so a product
        /// without a default package always yields null here.
        /// </summary>
        public async Task<ProductBarcode> GetDefaultPackageBarcodeAsync()
        {
            ProductBarcode productBarcode = null;
            BusinessLayer.Products.ProductPackage package = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                package = _product.GetDefaultPackage();
            });

            // The barcode list is loaded only when a package exists, and it is loaded through
            // GetProductBarcodesAsync, which schedules its own work, so it must stay outside the
            // first scheduled callback.
            if (package != null)
            {
                var productBarcodes = await GetProductBarcodesAsync();
                // string.Compare without options is culture-aware and case-sensitive, so a package
                // named BOX matches a barcode whose Unit is BOX but not box; null Unit and null
                // Name also compare equal.
                productBarcode = productBarcodes.FirstOrDefault(b => string.Compare(b.Unit, package.Name) == 0);
            }
            return productBarcode;
        }

        /// <summary>
        /// Same matching as the default-package barcode lookup, but keyed on the business layer's
        /// minimal package; no fallback when none is set.
        /// </summary>
        public async Task<ProductBarcode> GetMinimalPackageBarcodeAsync()
        {
            ProductBarcode productBarcode = null;
            BusinessLayer.Products.ProductPackage package = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                package = _product.GetMinimalPackage();
            });

            if (package != null)
            {
                var productBarcodes = await GetProductBarcodesAsync();
                productBarcode = productBarcodes.FirstOrDefault(b => string.Compare(b.Unit, package.Name) == 0);
            }
            return productBarcode;
        }

        /// <summary>
        /// Mirror of GetDefaultPackageAsync using the minimal package, with the same fallback to
        /// the first loaded package and null when there are no packages.
        /// </summary>
        public async Task<ProductPackage> GetMinimalPackageAsync()
        {
            ProductPackage productPackage = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                var productPackage1 = _product.GetMinimalPackage();
                if (productPackage1 == null)
                {
                    var productPackages = _product.GetAllPackages();
                    if (!productPackages.IsLoaded)
                    {
                        productPackages.LoadItems();
                    }
                    productPackage1 = productPackages.FirstOrDefault();
                }
                productPackage = productPackage1 != null ? new ProductPackage(productPackage1) : null;
            });
            return productPackage;
        }

        public async Task<bool> CheckIfIsListedAtCustomerAsync(Customer customer)
        {
            var result = false;
            // A null customer short-circuits to false without touching the business layer.
            if (customer != null)
            {
                // The customer's sales teams are fetched by an async call of their own before
                // scheduling, then handed to the listing check as a business-layer list.
                var salesTeams = await customer.GetAllBlSalesTeamsAsync();
                await CustomTaskScheduler.Schedule(() =>
                {
                    result = _product.CheckIfIsListedAtCustomer(customer.BlCustomer, salesTeams);
                });
            }
            return result;
        }

        /// <summary>
        /// Returns listing data for the customer against the customer's sales teams, or against the
        /// current user's default sales team when the customer has none.
        /// </summary>
        public async Task<ProductListingData> GetListingDataAsync(Customer customer)
        {
            ProductListingData listingData = null;
            var listedSalesTeams = await customer.GetAllBlSalesTeamsAsync();
            // Example: a customer with zero sales teams gets a one-element list holding the
            // current user's default sales team, so the listing query always receives at least one
            // team.
            if (listedSalesTeams.Count <= 0)
            {
                listedSalesTeams = new List<BusinessLayer.SalesTeams.SalesTeam>()
                    {ApplicationSessionContext.Instance.CurrentUser.BlUser.DefaultSalesTeam};
            }

            await CustomTaskScheduler.Schedule(() =>
            {
                listingData = new ProductListingData(_product.GetListingData(customer.BlCustomer, listedSalesTeams));
            });
            return listingData;
        }

        /// <summary>
        /// Returns the sales teams that match both the current session user and this product,
        /// wrapped as presenters.
        /// </summary>
        public async Task<CollectionPresenter<SalesTeam>> GetAllSalesTeamsAsync()
        {
            var salesTeams = new List<SalesTeam>();

            var user = ApplicationSessionContext.Instance.CurrentUser;

            var filter = new BusinessLayer.SalesTeams.SalesTeamCollectionFilterBuilder();
            // The filter is built before scheduling and captured by the callback; only the loading
            // and wrapping run on the scheduler.
            filter.FilterSalesTeamForUserAndProduct(user.BlUser, BlProduct);

            await CustomTaskScheduler.Schedule(() =>
            {
                var salesTeamCollection = new BusinessLayer.SalesTeams.SalesTeamCollection();
                salesTeamCollection.LoadItems(filter);

                foreach (var salesTeam in salesTeamCollection)
                {
                    salesTeams.Add(new SalesTeam(salesTeam));
                }
            });
            return new CollectionPresenter<SalesTeam>(salesTeams);
        }

        /// <summary>
        /// Always returns a wrapper; whatever GetProductCategory yields is passed into the
        /// ProductCategory constructor as is.
        /// </summary>
        public async Task<ProductCategory> GetProductCategoryAsync()
        {
            ProductCategory category = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                category = new ProductCategory(_product.GetProductCategory());
            });
            return category;
        }

        /// <summary>
        /// Returns sales-team specific data, taken from the cache when present; a null salesTeam
        /// means the current user's default sales team.
        /// </summary>
        public async Task<ProductSTData> GetSTDataAsync(SalesTeam salesTeam = null)
        {
            ProductSTData productStData = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                // The default is read from the session on every call; it is replaced when a sales
                // team is passed in.
                var salesTeamEntity = ApplicationSessionContext.Instance.CurrentUser.BlUser.DefaultSalesTeam;
                if (salesTeam != null)
                {
                    salesTeamEntity = salesTeam.BlSalesTeam;
                }

                // Example: a first call for the team with internal id 7 creates and stores the
                // data; a second call for id 7 returns the same object without calling GetSTData
                // again.
                if (!_productSTDataDictionary.TryGetValue(salesTeamEntity.SalesTeamInternalId, out productStData))
                {
                    productStData = ProductSTData.Create(_product.GetSTData(salesTeamEntity));
                    _productSTDataDictionary.Add(salesTeamEntity.SalesTeamInternalId, productStData);
                }
            });

            return productStData;
        }

        /// <summary>
        /// Produces one availability entry per warehouse returned by the warehouse filter for this
        /// product.
        /// </summary>
        public async Task<CollectionPresenter<ProductAvailability>> GetProductAvailabilitiesAsync()
        {
            var productAvailabilities = new List<ProductAvailability>();
            await CustomTaskScheduler.Schedule(() =>
            {
                var warehouses = new BusinessLayer.Warehouses.WarehouseCollection();
                var warehouseFilter = new BusinessLayer.Warehouses.WarehouseCollectionFilterBuilder();
                // Restricts the warehouse query to warehouses in which this product is available
                // before any availability rows are loaded.
                warehouseFilter.FilterWarehousesWhereProductIsAvailable(_product);
                warehouses.LoadItems(warehouseFilter);

                foreach (BusinessLayer.Warehouses.Warehouse warehouse in warehouses)
                {
                    var productAvailabilitiesCollection = warehouse.ProductAvailabilities;
                    var filter = new BusinessLayer.Warehouses.ProductAvailabilityCollectionFilterBuilder();
                    // Each warehouse's availability collection is loaded with the with-package
                    // filter before this product's entry is picked from it by ProductInternalId.
                    filter.FilterAvailabilitiesProductsWithPackage();
                    productAvailabilitiesCollection.LoadItems(filter);
                    // The warehouse is passed along so every availability presenter knows the
                    // warehouse it came from.
                    productAvailabilities.Add(
                        ProductAvailability.Create(productAvailabilitiesCollection
                            .GetProductAvailability(_product.ProductInternalId), warehouse));
                }
            });
            return new CollectionPresenter<ProductAvailability>(productAvailabilities);
        }
        /// <summary>
        /// Loads and wraps all barcodes of the product; the default and minimal package barcode
        /// lookups call this and then search its result.
        /// </summary>
        public async Task<CollectionPresenter<ProductBarcode>> GetProductBarcodesAsync()
        {
            var productBarcodes = new List<ProductBarcode>();
            await CustomTaskScheduler.Schedule(() =>
            {
                var productBarcodeCollection = _product.GetProductBarcodes();
                productBarcodeCollection.LoadItems();
                foreach (BusinessLayer.Products.ProductBarcode productBarcode in productBarcodeCollection)
                {
                    productBarcodes.Add(new ProductBarcode(productBarcode));
                }
            });
            return new CollectionPresenter<ProductBarcode>(productBarcodes);
        }

        /// <summary>
        /// Loads the member products of this product and wraps each; the IsComboProduct flag is not
        /// checked first.
        /// </summary>
        public async Task<CollectionPresenter<ComboProductMember>> GetComboProductMembersAsync()
        {
            var productMembers = new List<ComboProductMember>();
            await CustomTaskScheduler.Schedule(() =>
            {
                var comboProductMemberCollection = _product.GetComboProductMembers();
                comboProductMemberCollection.LoadItems();
                foreach (BusinessLayer.Products.ComboProductMember product in comboProductMemberCollection)
                {
                    productMembers.Add(new ComboProductMember(product));
                }
            });
            return new CollectionPresenter<ComboProductMember>(productMembers);
        }

        /// <summary>
        /// Loads returnables linked to this product and wraps each one.
        /// </summary>
        public async Task<CollectionPresenter<ProductReturnable>> GetProductReturnablesAsync()
        {
            var productReturnables = new List<ProductReturnable>();
            await CustomTaskScheduler.Schedule(() =>
            {
                var productReturnableCollection = _product.GetProductReturnables();
                productReturnableCollection.LoadItems();
                foreach (BusinessLayer.Products.ProductReturnable productReturnable in productReturnableCollection)
                {
                    // Each returnable presenter receives this wrapper, so it refers back to the
                    // same instance, including its caches.
                    productReturnables.Add(new ProductReturnable(productReturnable, this));
                }
            });
            return new CollectionPresenter<ProductReturnable>(productReturnables);
        }

        /// <summary>
        /// Two wrappers count as equal when both hold a business product with the same
        /// ProductInternalId, even if the business objects are distinct instances; e.g. two
        /// wrappers whose products both have id 42 are equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            var equals = false;
            if (obj is Product other)
            {
                // Reference equality is the fallback used when either side has no business
                // product; a non-Product argument always gives false.
                equals = base.Equals(obj);
                if (BlProduct != null && other.BlProduct != null)
                {
                    equals = BlProduct.ProductInternalId == other.BlProduct.ProductInternalId;
                }
            }
            return equals;
        }

        /// <summary>
        /// Returns null when the product has no VAT set, otherwise wraps it; the check and wrapping
        /// run on the scheduler.
        /// </summary>
        public async Task<ProductVat> GetVatAsync()
        {
            ProductVat vat = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                if (_product.Vat != null)
                {
                    vat = new ProductVat(_product.Vat);
                }
            });
            return vat;
        }

        /// <summary>
        /// Codelist value 1 of the product, or null when unset; the Codelist2 to Codelist12 and POS
        /// material type getters below follow the same pattern, each reading its own business-layer
        /// property.
        /// </summary>
        public async Task<CodelistItem> GetCodelist1ValueAsync()
        {
            CodelistItem codelistItem = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                if (_product.Codelist1Value != null)
                {
                    codelistItem = new CodelistItem(_product.Codelist1Value);
                }
            });
            return codelistItem;
        }

        public async Task<CodelistItem> GetCodelist2ValueAsync()
        {
            CodelistItem codelistItem = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                if (_product.Codelist2Value != null)
                {
                    codelistItem = new CodelistItem(_product.Codelist2Value);
                }
            });
            return codelistItem;
        }

        public async Task<CodelistItem> GetCodelist3ValueAsync()
        {
            CodelistItem codelistItem = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                if (_product.Codelist3Value != null)
                {
                    codelistItem = new CodelistItem(_product.Codelist3Value);
                }
            });
            return codelistItem;
        }

        public async Task<CodelistItem> GetCodelist4ValueAsync()
        {
            CodelistItem codelistItem = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                if (_product.Codelist4Value != null)
                {
                    codelistItem = new CodelistItem(_product.Codelist4Value);
                }
            });
            return codelistItem;
        }

        public async Task<CodelistItem> GetCodelist5ValueAsync()
        {
            CodelistItem codelistItem = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                if (_product.Codelist5Value != null)
                {
                    codelistItem = new CodelistItem(_product.Codelist5Value);
                }
            });
            return codelistItem;
        }

        public async Task<CodelistItem> GetCodelist6ValueAsync()
        {
            CodelistItem codelistItem = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                if (_product.Codelist6Value != null)
                {
                    codelistItem = new CodelistItem(_product.Codelist6Value);
                }
            });
            return codelistItem;
        }

        public async Task<CodelistItem> GetCodelist7ValueAsync()
        {
            CodelistItem codelistItem = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                if (_product.Codelist7Value != null)
                {
                    codelistItem = new CodelistItem(_product.Codelist7Value);
                }
            });
            return codelistItem;
        }

        public async Task<CodelistItem> GetCodelist8ValueAsync()
        {
            CodelistItem codelistItem = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                if (_product.Codelist8Value != null)
                {
                    codelistItem = new CodelistItem(_product.Codelist8Value);
                }
            });
            return codelistItem;
        }

        public async Task<CodelistItem> GetCodelist9ValueAsync()
        {
            CodelistItem codelistItem = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                if (_product.Codelist9Value != null)
                {
                    codelistItem = new CodelistItem(_product.Codelist9Value);
                }
            });
            return codelistItem;
        }

        public async Task<CodelistItem> GetCodelist10ValueAsync()
        {
            CodelistItem codelistItem = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                if (_product.Codelist10Value != null)
                {
                    codelistItem = new CodelistItem(_product.Codelist10Value);
                }
            });
            return codelistItem;
        }

        public async Task<CodelistItem> GetCodelist11ValueAsync()
        {
            CodelistItem codelistItem = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                if (_product.Codelist11Value != null)
                {
                    codelistItem = new CodelistItem(_product.Codelist11Value);
                }
            });
            return codelistItem;
        }

        public async Task<CodelistItem> GetCodelist12ValueAsync()
        {
            CodelistItem codelistItem = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                if (_product.Codelist12Value != null)
                {
                    codelistItem = new CodelistItem(_product.Codelist12Value);
                }
            });
            return codelistItem;
        }

        /// <summary>
        /// Same null-or-wrap pattern as the codelist getters, reading the product's
        /// PosMaterialType.
        /// </summary>
        public async Task<CodelistItem> GetPosMaterialTypeValueAsync()
        {
            CodelistItem codelistItem = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                if (_product.PosMaterialType != null)
                {
                    codelistItem = new CodelistItem(_product.PosMaterialType);
                }
            });
            return codelistItem;
        }

        /// <summary>
        /// Maps a configurable field to a boxed value for generic display; simple fields come from
        /// the properties, while related data is fetched through the async getters, and nullable
        /// lookups return null when nothing is set.
        /// </summary>
        public async Task<object> GetFieldValueAsync(ProductConfigurableFields field)
        {
            switch (field)
            {
                case ProductConfigurableFields.ExternalId:
                    return Id;
                case ProductConfigurableFields.LongName:
                    return LongName;
                case ProductConfigurableFields.Name:
                    return Name;
                case ProductConfigurableFields.EUClass:
                    return EuClass;
                case ProductConfigurableFields.SequenceNumber:
                    return SequenceNumber;
                case ProductConfigurableFields.CategoryName:
                    // The category name is read straight from the wrapper returned by
                    // GetProductCategoryAsync, which is never null itself.
                    var category = await GetProductCategoryAsync();
                    return category.Name;
                case ProductConfigurableFields.FacingDimensions:

                    // The three facing dimensions come back together as one anonymous object
                    // rather than as separate values.
                    return new {FacingWidth, FacingHeight, FacingDepth};
                case ProductConfigurableFields.Validity:
                    return new Validity {From = this.ValidFrom, Till = this.ValidTill};
                case ProductConfigurableFields.VAT:
                    var vat = await GetVatAsync();
                    // Null-conditional access makes a product without VAT return null instead of a
                    // rate.
                    return vat?.DisplayRate;
                case ProductConfigurableFields.Price:
                    return Price;
                case ProductConfigurableFields.Price2:
                    return Price2;
                case ProductConfigurableFields.PLU:
                    return PLU;
                case ProductConfigurableFields.Note:
                    return Note;
                case ProductConfigurableFields.DefaultPackagingUnit:
                    // Goes through the fallback lookup, so a product with no default package still
                    // shows its first package's name, and null only when it has no packages.
                    var defaultPackage = await this.GetDefaultPackageAsync();
                    return defaultPackage?.Name;
                case ProductConfigurableFields.MinimalPackagingUnit:
                    var minimalPackage = await this.GetMinimalPackageAsync();
                    return minimalPackage?.Name;
                case ProductConfigurableFields.PosMaterialType:
                    // Yields the Value of the POS material type codelist item, or null when none
                    // is set.
                    return (await GetPosMaterialTypeValueAsync())?.Value;
                case ProductConfigurableFields.IsNewProduct:
                    return IsNewProduct;
                case ProductConfigurableFields.IsProductWithSerialNumber:
                    return IsProductWithSerialNumber;
                case ProductConfigurableFields.IsPosMaterial:
                    return IsPosMaterial;
                case ProductConfigurableFields.IsWithFractionalQuantity:
                    return IsWithFractionalQuantity;
                case ProductConfigurableFields.IsOutOfStock:
                    return IsOutOfStock;
                case ProductConfigurableFields.IsCompetitive:
                    return IsCompetetive;
                case ProductConfigurableFields.IsService:
                    return IsService;
                case ProductConfigurableFields.IsDiscontinued:
                    return IsDiscontinued;
                case ProductConfigurableFields.IsVirtual:
                    return IsVirtual;
                case ProductConfigurableFields.IsRestrictedIfNotListed:
                    return IsRestrictedIfNotListed;
                case ProductConfigurableFields.IsReturnable:
                    return IsReturnable;
                case ProductConfigurableFields.IsComboProduct:
                    return IsComboProduct;
                case ProductConfigurableFields.IsDefaultBarcodeProduct:
                    return IsDefaultBarcodeProduct;
                // The reserved integer, decimal and text fields map to IntegerField1 and 2,
                // DecimalField1 and 2, and TextField1 and 2 in that order.
                case ProductConfigurableFields.LReserved:
                    return IntegerField1;
                case ProductConfigurableFields.LReserved2:
                    return IntegerField2;
                case ProductConfigurableFields.NReserved:
                    return DecimalField1;
                case ProductConfigurableFields.NReserved2:
                    return DecimalField2;
                case ProductConfigurableFields.TReserved:
                    return TextField1;
                case ProductConfigurableFields.TReserved2:
                    return TextField2;
                // Each codelist field returns the Value of the matching item, or null when the
                // product has no value for that codelist.
                case ProductConfigurableFields.Codelist1:
                    var codelist1 = await GetCodelist1ValueAsync();
                    return codelist1?.Value;
                case ProductConfigurableFields.Codelist2:
                    var codelist2 = await GetCodelist2ValueAsync();
                    return codelist2?.Value;
                case ProductConfigurableFields.Codelist3:
                    var codelist3 = await GetCodelist3ValueAsync();
                    return codelist3?.Value;
                case ProductConfigurableFields.Codelist4:
                    var codelist4 = await GetCodelist4ValueAsync();
                    return codelist4?.Value;
                case ProductConfigurableFields.Codelist5:
                    var codelist5 = await GetCodelist5ValueAsync();
                    return codelist5?.Value;
                case ProductConfigurableFields.Codelist6:
                    var codelist6 = await GetCodelist6ValueAsync();
                    return codelist6?.Value;
                case ProductConfigurableFields.Codelist7:
                    var codelist7 = await GetCodelist7ValueAsync();
                    return codelist7?.Value;
                case ProductConfigurableFields.Codelist8:
                    var codelist8 = await GetCodelist8ValueAsync();
                    return codelist8?.Value;
                case ProductConfigurableFields.Codelist9:
                    var codelist9 = await GetCodelist9ValueAsync();
                    return codelist9?.Value;
                case ProductConfigurableFields.Codelist10:
                    var codelist10 = await GetCodelist10ValueAsync();
                    return codelist10?.Value;
                case ProductConfigurableFields.Codelist11:
                    var codelist11 = await GetCodelist11ValueAsync();
                    return codelist11?.Value;
                case ProductConfigurableFields.Codelist12:
                    var codelist12 = await GetCodelist12ValueAsync();
                    return codelist12?.Value;
                // Any enum value without a case, including values added to
                // ProductConfigurableFields later, throws with the field's name as the message.
                default:
                    throw new NotSupportedException(field.ToString());
            }
        }
    }
}
