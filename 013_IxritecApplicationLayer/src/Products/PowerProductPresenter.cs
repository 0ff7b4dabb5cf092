/*
 * Presents a customer's minimum must-list ("power") products and lets callers filter and sort
 * them. The current filter builder and sorting builder are kept as state, and
 * GetPowerProductsAsync loads a new ProductCollection from them on a CustomTaskScheduler task. It
 * keeps the ordered product ids that LoadItems returns and passes them, with the collection, to a
 * new PowerProductListPresenter. SetProductsFiltersAsync and SetProductSorting replace the state
 * and raise PowerProductsChanged. A separate _productCollection validates the power-product list
 * configuration and supplies its XML, and both results are cached after the first call.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Products.Configurations;
using Ixritec.ApplicationLayer.Products.Filters;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Products;
using Ixritec.BusinessLayer.SalesTeams;

namespace Ixritec.ApplicationLayer.Products
{
    public class PowerProductPresenter
    {
        /// <summary>
        /// Used only for power-list configuration validation and XML; loaded lists use new
        /// collections.
        /// </summary>
        private readonly ProductCollection _productCollection;
        private readonly Customer _customer;
        private readonly IEnumerable<SalesTeam> _salesTeams;
        private readonly ProductSortingConverter _productSortingConverter;

        private ProductSortingBuilder _productSorting;
        private bool _isAnyFilterActive;
        private ProductCollectionFilterBuilder _filterBuilder;
        private ProductListConfiguration _productListConfiguration;
        /// <summary>
        /// Null until the first GetConfigurationErrorAsync call, then caches the result so
        /// validation runs once.
        /// </summary>
        private ProductListConfigurationError? _productListConfigurationError;

        /// <summary>
        /// Default state is name-ascending sorting, a filter restricted to the customer's minimum
        /// must-list, and no active filter.
        /// </summary>
        internal PowerProductPresenter(Customer customer, IEnumerable<SalesTeam> salesTeams)
        {
            _customer = customer;
            _salesTeams = salesTeams;
            _productSorting = new ProductSortingBuilder();
            _productSorting.AddSortingByProductName(BusinessLayer.Infrastructure.SortingDirection.Ascending);
            _filterBuilder = new ProductCollectionFilterBuilder();
            _filterBuilder.FilterProductsOnCustomerMinimumMustList(_customer, _salesTeams);
            _productCollection = new ProductCollection();
            _productSortingConverter = new ProductSortingConverter();
        }

        public event EventHandler PowerProductsChanged;

        public async Task<PowerProductListPresenter> GetPowerProductsAsync()
        {
            ProductCollection loadedProductsCollection = null;
            List<int> powerProductIds = null;
            await CustomTaskScheduler.Schedule(
                () =>
                    {
                        loadedProductsCollection = new ProductCollection();
                        // LoadItems returns the loaded product ids in list order; they are copied
                        // into a new list that the list presenter indexes alongside the
                        // collection.
                        powerProductIds = new List<int>(loadedProductsCollection.LoadItems(_filterBuilder, _productSorting));
                    });

            // The list presenter keeps the active-filter flag as it is at load time.
            return new PowerProductListPresenter(loadedProductsCollection, _isAnyFilterActive, _customer, _salesTeams, powerProductIds);
        }

        public async Task<ProductListConfigurationError> GetConfigurationErrorAsync()
        {
            if (!_productListConfigurationError.HasValue)
            {
                await CustomTaskScheduler.Schedule(
                        () =>
                            {
                                // Casts the business-layer validation result to this layer's
                                // nullable error enum so it can be cached.
                                _productListConfigurationError = (Ixritec.ApplicationLayer.Products.ProductListConfigurationError?)_productCollection.ValidatePowerProductListConfiguration();
                                // Corrupted or missing configurations are switched to the default
                                // power configuration; the error value itself is still returned.
                                if (_productListConfigurationError.Equals(ProductListConfigurationError.CorruptedConfiguration)
                                    ||
                                    _productListConfigurationError.Equals(ProductListConfigurationError.MissingConfiguration))
                                {
                                    _productCollection.SwitchActualPowerProductListConfigurationToDefaultConfiguration();
                                }
                            });
            }

            return _productListConfigurationError.Value;
        }

        public async Task<CollectionPresenter<ProductFilter>>
            GetAvailableProductFiltersAsync()
        {
            // configuration validation when loading productlist
            await GetConfigurationErrorAsync();

            var allProductFilters =
                await (await GetProductListConfigurationAsync()).GetAvailableProductFiltersAsync();

            var availableProductFilters = new List<ProductFilter>();
            foreach (var productsFilter in allProductFilters)
            {
                // The power-products filter is shown only when the customer has more than one
                // power product list; every other filter is shown when it has selectable items.
                if (productsFilter.Type == ProductFilterType.PowerProducts)
                {
                    if (((PowerProductsFilter)productsFilter).HasMultiplePowerProductList)
                    {
                        availableProductFilters.Add(productsFilter);
                    }
                }
                else 
                if (productsFilter.HasAvailableItems)
                {
                    availableProductFilters.Add(productsFilter);
                }
            }

            return new CollectionPresenter<ProductFilter>(availableProductFilters);
        }

        public async Task<IEnumerable<PowerProductSorting>> GetAvailableSortingsAsync()
        {
            // Six base sortings are always present; the listing-sequence pair and the
            // power-sequence pair are added by customer checks, giving at most 10 entries; no
            // valid-from sorting is offered here.
            var result = new List<PowerProductSorting>();
            await CustomTaskScheduler.Schedule(
                () =>
                    {
                        result.Add(PowerProductSorting.ProductNameAscending);
                        result.Add(PowerProductSorting.ProductNameDescending);
                        result.Add(PowerProductSorting.ProductIdAscending);
                        result.Add(PowerProductSorting.ProductIdDescending);
                        result.Add(PowerProductSorting.ProductSequenceNumberAscending);
                        result.Add(PowerProductSorting.ProductSequenceNumberDescending);
                        if (_customer.CheckExistAnyProductListedAtCustomer())
                        {
                            result.Add(PowerProductSorting.ProductListingSequenceNumberAscending);
                            result.Add(PowerProductSorting.ProductListingSequenceNumberDescending);
                        }
                        if (_customer.CheckExistAnyProductOnCustomerMinimumMustList())
                        {
                            result.Add(PowerProductSorting.ProductPowerSequenceNumberAscending);
                            result.Add(PowerProductSorting.ProductPowerSequenceNumberDescending);
                        }
                    });

            return result;
        }

        public async Task SetProductsFiltersAsync(string fullTextSearch, IEnumerable<ProductFilter> productsFilters)
        {
            // Built in locals and stored only at the end, so an exception from a filter leaves the
            // previous filter and flag unchanged.
            bool isAnyFilterActive = false;
            ProductCollectionFilterBuilder filterBuilder = new ProductCollectionFilterBuilder();
            // Null or whitespace-only search text adds no full-text condition.
            if (!string.IsNullOrWhiteSpace(fullTextSearch))
            {
                filterBuilder.FilterProductsUsingFulltext(fullTextSearch);
                isAnyFilterActive = true;
            }
            if (productsFilters != null)
            {
                foreach (var productFilter in productsFilters)
                {
                    // Each filter writes into the same builder; a true result marks filtering as
                    // active.
                    if (await productFilter.SetFilter(filterBuilder))
                    {
                        isAnyFilterActive = true;
                    }
                }
            }
            // The minimum must-list restriction is always appended but is not counted as an active
            // filter.
            filterBuilder.FilterProductsOnCustomerMinimumMustList(_customer, _salesTeams);
            _isAnyFilterActive = isAnyFilterActive;
            _filterBuilder = filterBuilder;
            // Only notifies subscribers; they must call GetPowerProductsAsync to load the list
            // with the new filter.
            OnProductCollectionChanged();
        }

        public void SetProductSorting(PowerProductSorting productSorting)
        {
            // Replaces the sorting builder with the one the converter builds for the chosen enum
            // value, this customer and its sales teams.
            _productSorting = _productSortingConverter.GetSortingBuilder(productSorting, _customer, _salesTeams);
            OnProductCollectionChanged();
        }

        protected virtual void OnProductCollectionChanged()
        {
            // The local copy keeps an unsubscribe between the check and the call from causing a
            // null invocation.
            EventHandler handler = PowerProductsChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private async Task<ProductListConfiguration> GetProductListConfigurationAsync()
        {
            // Built once from the actual and default power-product configuration XML and then
            // reused.
            if (_productListConfiguration == null)
            {
                await CustomTaskScheduler.Schedule(
                        () =>
                            {
                                _productListConfiguration = new ProductListConfiguration(_productCollection.ActualPowerProductListConfigurationXml,
                                                                                         _productCollection.DefaultPowerProductListConfigurationXml,
                                                                                         _customer,
                                                                                         _salesTeams);
                            });
            }

            return _productListConfiguration;
        }
    }
}
