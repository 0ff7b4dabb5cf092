/*
 * Keeps the filter and sorting state of a product list, loads product ids with that state, and
 * serves the list configuration, filters, sortings and search fields that go with it.
 * SetProductsFiltersAsync and SetProductSorting replace the stored builders and raise
 * ProductCollectionChanged, and a later GetProductCollectionAsync loads with whatever builders are
 * current then. One lazily created ProductCollection is shared by every method. Configuration
 * validation, list configuration and module configuration are each computed on first request and
 * cached in fields. GetAvailableProductFiltersAsync validates first, so a missing or corrupted
 * list configuration is switched to its default before it is read.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.JsonConfiguration;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Products.Configurations;
using Ixritec.ApplicationLayer.Products.Filters;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Products;
using Ixritec.BusinessLayer.SalesTeams;

namespace Ixritec.ApplicationLayer.Products
{
    public class ProductPresenter
    {
        /// <summary>
        /// Turns the public ProductSorting value passed to SetProductSorting into a business-layer
        /// sorting builder.
        /// </summary>
        private readonly ProductSortingConverter _productSortingConverter;
        /// <summary>
        /// Built once, and its order is the order GetProductSearchFieldsAsync returns. That method
        /// rewrites IsActive on these same instances and returns them, so every caller shares these
        /// objects.
        /// </summary>
        private readonly List<ProductSearchField> _productSearchFields;
        private ProductCollection _productCollection;
        private ProductSortingBuilder _productSorting;
        /// <summary>
        /// Set only by SetProductsFiltersAsync and passed on to each ProductListPresenter. The
        /// valid-till combo filter alone never makes it true.
        /// </summary>
        private bool _isAnyFilterActive;
        private ProductCollectionFilterBuilder _filterBuilder;
        private ProductListConfiguration _productListConfiguration;
        /// <summary>
        /// Null means not yet validated. Once it is set, GetConfigurationErrorAsync returns it
        /// without validating again.
        /// </summary>
        private ProductListConfigurationError? _productListConfigurationError;
        /// <summary>
        /// Null until the first GetProductsModuleConfigurationAsync, then reused for every later
        /// call.
        /// </summary>
        private ConfigurationResult<ProductsModuleConfiguration> _productsModuleConfigurationResult;

        public ProductPresenter()
        {
            // Until SetProductSorting is called, products are sorted by name ascending. The
            // initial filter builder gets no filters here, whereas SetProductsFiltersAsync always
            // adds the valid-till combo filter.
            _productSorting = new ProductSortingBuilder();
            _productSorting.AddSortingByProductName(SortingDirection.Ascending);
            _filterBuilder = new ProductCollectionFilterBuilder();

            _productSortingConverter = new ProductSortingConverter();
            _productSearchFields = new List<ProductSearchField>
            {
                new ProductSearchField(ProductSearchFieldName.Id),
                new ProductSearchField(ProductSearchFieldName.Name),
                new ProductSearchField(ProductSearchFieldName.LongName),
                new ProductSearchField(ProductSearchFieldName.PLUNumber),
                new ProductSearchField(ProductSearchFieldName.Barcode),
                new ProductSearchField(ProductSearchFieldName.CustomerProductCode),
                new ProductSearchField(ProductSearchFieldName.Note),
                new ProductSearchField(ProductSearchFieldName.ReservedText1),
                new ProductSearchField(ProductSearchFieldName.ReservedText2)
            };
        }

        /// <summary>
        /// Only signals that the filters or sorting changed; nothing is reloaded here, so
        /// subscribers must call GetProductCollectionAsync to get the new list.
        /// </summary>
        public event EventHandler ProductCollectionChanged;

        /// <summary>
        /// Created on first access and then reused, so loading, validation and configuration all
        /// work on the same collection.
        /// </summary>
        private ProductCollection ProductCollection
        {
            get
            {
                if (_productCollection == null)
                {
                    _productCollection = new ProductCollection();
                }
                return _productCollection;
            }
        }

        /// <summary>
        /// Loads ids with the filter and sorting builders current at the time of the call. It wraps
        /// the shared collection, the active-filter flag and the ids, copied to a list, in a new
        /// presenter. The variable is assigned inside the scheduled work and read only after the
        /// await.
        /// </summary>
        public async Task<ProductListPresenter> GetProductCollectionAsync()
        {
            ProductListPresenter productPresenter = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                var productIds = ProductCollection.LoadItems(_filterBuilder, _productSorting);
                productPresenter = new ProductListPresenter(ProductCollection, _isAnyFilterActive, productIds.ToList());
            });
            return productPresenter;
        }

        /// <summary>
        /// The cached error keeps the original validation result even after a fallback to the
        /// default configuration, so a caller can still see that the configuration was missing or
        /// corrupted.
        /// </summary>
        public async Task<ProductListConfigurationError> GetConfigurationErrorAsync()
        {
            if (!_productListConfigurationError.HasValue)
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    _productListConfigurationError = (Ixritec.ApplicationLayer.Products.ProductListConfigurationError?)ProductCollection.ValidateProductListConfiguration();
                    // Only these two errors switch the actual configuration to the default; any
                    // other result leaves it untouched.
                    if (_productListConfigurationError.Equals(ProductListConfigurationError.CorruptedConfiguration)
                        || _productListConfigurationError.Equals(ProductListConfigurationError.MissingConfiguration))
                    {
                        ProductCollection.SwitchActualProductListConfigurationToDefaultConfiguration();
                    }
                });
            }
            return _productListConfigurationError.Value;            
        }

        public async Task<CollectionPresenter<ProductFilter>> GetAvailableProductFiltersAsync()
        {
            // Called for its side effect only: a possible switch to the default has to happen
            // before GetProductListConfigurationAsync reads the actual configuration XML.
            await GetConfigurationErrorAsync();
            var configuration = await GetProductListConfigurationAsync();
            var availableProductFilters = await configuration.GetAvailableProductFiltersAsync();
            var notEmptyProductFilters = new List<ProductFilter>();
            // Filters without available items are dropped. For example, three filters of which one
            // has HasAvailableItems false give a presenter with two.
            foreach (var productFilter in availableProductFilters)
            {
                if (productFilter.HasAvailableItems)
                {
                    notEmptyProductFilters.Add(productFilter);
                }
            }
            return new CollectionPresenter<ProductFilter>(notEmptyProductFilters);
        }
        
        /// <summary>
        /// Each call builds a new list of the same six sortings, in this order.
        /// </summary>
        public async Task<IEnumerable<ProductSorting>> GetAvailableSortingsAsync()
        {
            List<ProductSorting> productSortings = new List<ProductSorting>();
            await CustomTaskScheduler.Schedule(() =>
            {
                productSortings.Add(ProductSorting.ProductNameAscending);
                productSortings.Add(ProductSorting.ProductNameDescending);
                productSortings.Add(ProductSorting.ProductIdAscending);
                productSortings.Add(ProductSorting.ProductIdDescending);
                productSortings.Add(ProductSorting.ProductSequenceNumberAscending);
                productSortings.Add(ProductSorting.ProductSequenceNumberDescending);
            });
            return productSortings;
        }
        
        public async Task SetProductsFiltersAsync(string fullTextSearch, IEnumerable<ProductFilter> productsFilters)
        {
            bool isAnyFilterActive = false;            
            // A fresh builder is filled and stored only at the end. If a SetFilter call throws,
            // the previous builder and flag stay in place and no event is raised.
            var filterBuilder = new ProductCollectionFilterBuilder();
            // Added on every call, using the current date, and it does not count as an active
            // filter. Empty search text with null filters still gives this one filter, with
            // isAnyFilterActive false.
            filterBuilder.FilterValidTillComboProducts(CurrentDateTime.Instance.Get());
            // Null, empty or whitespace-only search text adds no full-text filter.
            if (!string.IsNullOrWhiteSpace(fullTextSearch))
            {
                filterBuilder.FilterProductsUsingFulltext(fullTextSearch);
                isAnyFilterActive = true;
            }
            if (productsFilters != null)
            {
                foreach (var productFilter in productsFilters)
                {
                    // Every filter is applied even after the flag is already true; the flag turns
                    // true if at least one SetFilter reports true.
                    if (await productFilter.SetFilter(filterBuilder))
                    {
                        isAnyFilterActive = true;
                    }
                }
            }
            _isAnyFilterActive = isAnyFilterActive;
            _filterBuilder = filterBuilder;
            OnProductCollectionChanged();
        }
        
        public void SetProductSorting(ProductSorting productSorting)
        {
            // The previous sorting is replaced entirely. A value the converter does not handle
            // yields a builder with no sorting added.
            _productSorting = _productSortingConverter.GetSortingBuilder(productSorting);
            OnProductCollectionChanged();
        }

        public async Task<CollectionPresenter<ProductSearchField>> GetProductSearchFieldsAsync()
        {
            // Read before the scheduled work starts, so the configuration of the user current at
            // call time is used.
            var productSearchFieldConfiguration =
                ApplicationSessionContext.Instance.CurrentUser.BlUser.ProductSearchFieldConfiguration;

            await CustomTaskScheduler.Schedule(() =>
            {
                var activeProductSearchFields = productSearchFieldConfiguration.GetProductSearchFields();
                foreach (var productSearchField in _productSearchFields)
                {
                    // A field is active when its business-layer counterpart appears in the user's
                    // saved list. All nine fields are reset on each call, so a field removed from
                    // the configuration goes back to false.
                    productSearchField.IsActive =
                        activeProductSearchFields.Any(x=>x.Equals(productSearchField.BlProductSearchField));
                }
            });
            return new CollectionPresenter<ProductSearchField>(_productSearchFields);
        }
        
        public async Task SaveProductSearchFieldsAsync(CollectionPresenter<ProductSearchField> productSearchFields)
        {
            var productSearchFieldConfiguration =
                ApplicationSessionContext.Instance.CurrentUser.BlUser.ProductSearchFieldConfiguration;

            await CustomTaskScheduler.Schedule(() =>
            {
                // Only fields marked active are kept. The same list is first saved and then
                // applied to full-text search.
                var activeProductSearchFieldCollection =
                    productSearchFields
                        .Where(x => x.IsActive)
                        .Select(x => x.BlProductSearchField)
                        .ToList();
                productSearchFieldConfiguration.SaveProductSearchFields(activeProductSearchFieldCollection);
                productSearchFieldConfiguration.ApplyFieldsForFullTextSearch(activeProductSearchFieldCollection);
            });
        }
        
        public async Task<ConfigurationResult<ProductsModuleConfiguration>> GetProductsModuleConfigurationAsync()
        {
            if (_productsModuleConfigurationResult == null)
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    // Validated on the first call only. A missing or corrupted module
                    // configuration is switched to its default before its JSON is read, and
                    // Validation keeps the result from before the switch.
                    var productsModuleConfiguration = ProductCollection.ProductsModuleConfiguration;
                    var validation = productsModuleConfiguration.Validate();
                    if (validation.Equals(JsonConfigurationError.CorruptedConfiguration)
                        || validation.Equals(JsonConfigurationError.MissingConfiguration)
                        || validation.Equals(JsonConfigurationError.CorruptedConfiguration))
                    {
                        productsModuleConfiguration.SwitchToDefault();
                    }
                    // Read after any switch, so the JSON that gets deserialized is the default one
                    // whenever a fallback happened.
                    var json = productsModuleConfiguration.Configuration;
                    _productsModuleConfigurationResult = new ConfigurationResult<ProductsModuleConfiguration>()
                    {
                        Validation = validation,
                        Value = JsonConvert.DeserializeObject<ProductsModuleConfiguration>(json)
                    };
                });
            }
            return _productsModuleConfigurationResult;
        }

        protected virtual void OnProductCollectionChanged()
        {
            // The handler is copied to a local, so the null check and the invoke use the same
            // delegate.
            var handler = ProductCollectionChanged;
            handler?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Built once from the actual and default list configuration XML and the sales teams of the
        /// current user. Because it is cached, later changes to these are not picked up by this
        /// presenter.
        /// </summary>
        private async Task<ProductListConfiguration> GetProductListConfigurationAsync()
        {
            if (_productListConfiguration == null)
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    var salesTeamCollection = new SalesTeamCollection();
                    var filterBuilder = new SalesTeamCollectionFilterBuilder();
                    filterBuilder.FilterSalesTeamForUserOnly(ApplicationSessionContext.Instance.CurrentUser.BlUser);
                    salesTeamCollection.LoadItems(filterBuilder);
                    // Copies the loaded teams into a list that is handed to the configuration.
                    var salesTeams = new List<SalesTeam>(salesTeamCollection);

                    _productListConfiguration = new ProductListConfiguration(
                        ProductCollection.ActualProductListConfigurationXml,
                        ProductCollection.DefaultProductListConfigurationXml,
                        null,
                        salesTeams);
                });

            }
            return _productListConfiguration;
        }
    }
}
