/*
 * Presents the products listed at one customer and lets callers change how that list is filtered
 * and sorted. The presenter keeps the current filter builder and sorting builder, and
 * GetListedProductsAsync loads a fresh ProductCollection from them on a CustomTaskScheduler task
 * each time it is called. SetProductsFiltersAsync and SetProductSorting replace that state and
 * raise ListedProductsChanged, so subscribers know to fetch the list again. A separate
 * _productCollection is used only to validate the listed-product configuration and to read its
 * XML, and both results are cached after the first call.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Products.Configurations;
using Ixritec.ApplicationLayer.Products.Filters;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Products;
using Ixritec.BusinessLayer.SalesTeams;
using Ixritec.ApplicationLayer.Core.AyncSupport;

namespace Ixritec.ApplicationLayer.Products
{
    public class ListedProductPresenter
    {
        /// <summary>
        /// Used only for configuration validation and configuration XML; product lists are loaded
        /// into new collections instead.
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
        /// Null until GetConfigurationErrorAsync first runs; after that it caches the validation
        /// result so later calls skip validation.
        /// </summary>
        private ProductListConfigurationError? _productListConfigurationError;

        /// <summary>
        /// Starts with name-ascending sorting, only the listed-at-customer restriction as the
        /// filter, and _isAnyFilterActive false.
        /// </summary>
        internal ListedProductPresenter(Customer customer, IEnumerable<SalesTeam> salesTeams)
        {
            _customer = customer;
            _salesTeams = salesTeams;
            _productSorting = new ProductSortingBuilder();
            _productSorting.AddSortingByProductName(BusinessLayer.Infrastructure.SortingDirection.Ascending);
            _filterBuilder = new ProductCollectionFilterBuilder();
            _filterBuilder.FilterProductsListedAtCustomer(_customer, _salesTeams);
            _productCollection = new ProductCollection();
            _productSortingConverter = new ProductSortingConverter();
        }

        public event EventHandler ListedProductsChanged;

        public async Task<ListedProductListPresenter> GetListedProductsAsync()
        {
            // Assigned inside the scheduled action and read only after the await, so the
            // collection is loaded before the list presenter is built.
            ProductCollection loadedProductsCollection = null;
            await CustomTaskScheduler.Schedule(() =>
                {
                    loadedProductsCollection = new ProductCollection();
                    loadedProductsCollection.LoadItems(_filterBuilder, _productSorting);
                });

            // The list presenter gets the active-filter flag as it stands now; later filter
            // changes do not update an existing list presenter.
            return new ListedProductListPresenter(loadedProductsCollection, _isAnyFilterActive);
        }

        public async Task<ProductListConfigurationError> GetConfigurationErrorAsync()
        {
            if (!_productListConfigurationError.HasValue)
            {
                await CustomTaskScheduler.Schedule(
                        () =>
                            {
                                // The business-layer validation result is cast to this layer's
                                // nullable error enum so it can be cached in the field.
                                _productListConfigurationError = (Ixritec.ApplicationLayer.Products.ProductListConfigurationError?)_productCollection.ValidateListedProductListConfiguration();
                                // A corrupted or missing configuration is replaced by the default
                                // one, but the stored error is still returned to the caller.
                                if (_productListConfigurationError.Equals(ProductListConfigurationError.CorruptedConfiguration)
                                    ||
                                    _productListConfigurationError.Equals(ProductListConfigurationError.MissingConfiguration))
                                {
                                    _productCollection.SwitchActualListedProductListConfigurationToDefaultConfiguration();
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
            // Only filters that have at least one selectable item are offered; empty filters are
            // dropped.
            foreach (var productsFilter in allProductFilters)
            {
                if (productsFilter.HasAvailableItems)
                {
                    availableProductFilters.Add(productsFilter);
                }
            }

            return new CollectionPresenter<ProductFilter>(availableProductFilters);
        }

        public async Task<IEnumerable<ListedProductSorting>> GetAvailableSortingsAsync()
        {
            // Six name, id and sequence sortings are always offered; example: a customer with
            // listed products but no minimum must-list gets 10 entries, and one with both gets 12.
            var result = new List<ListedProductSorting>();
            await CustomTaskScheduler.Schedule(
                () =>
                    {
                        result.Add(ListedProductSorting.ProductNameAscending);
                        result.Add(ListedProductSorting.ProductNameDescending);
                        result.Add(ListedProductSorting.ProductIdAscending);
                        result.Add(ListedProductSorting.ProductIdDescending);
                        result.Add(ListedProductSorting.ProductSequenceNumberAscending);
                        result.Add(ListedProductSorting.ProductSequenceNumberDescending);
                        if (_customer.CheckExistAnyProductListedAtCustomer()) {
                            result.Add(ListedProductSorting.ProductListingSequenceNumberAscending);
                            result.Add(ListedProductSorting.ProductListingSequenceNumberDescending);
                        }
                        if (_customer.CheckExistAnyProductOnCustomerMinimumMustList()) {
                            result.Add(ListedProductSorting.ProductPowerSequenceNumberAscending);
                            result.Add(ListedProductSorting.ProductPowerSequenceNumberDescending);
                        }
                        // Repeats the listed-at-customer check so the valid-from pair comes after
                        // the power pair in the returned order.
                        if (_customer.CheckExistAnyProductListedAtCustomer()) {
                            result.Add(ListedProductSorting.ProductListingValidFromAscending);
                            result.Add(ListedProductSorting.ProductListingValidFromDescending);
                        }
                    });

            return result;
        }

        public async Task SetProductsFiltersAsync(string fullTextSearch, IEnumerable<ProductFilter> productsFilters)
        {
            // Everything is built into locals and only copied into the fields at the end, so an
            // exception from a filter's SetFilter leaves the previous filter state in place.
            bool isAnyFilterActive = false;
            ProductCollectionFilterBuilder filterBuilder = new ProductCollectionFilterBuilder();
            // Whitespace-only or null search text adds no full-text filter and does not mark the
            // filter as active.
            if (!string.IsNullOrWhiteSpace(fullTextSearch))
            {
                filterBuilder.FilterProductsUsingFulltext(fullTextSearch);
                isAnyFilterActive = true;
            }
            if (productsFilters != null)
            {
                foreach (var productFilter in productsFilters)
                {
                    // SetFilter adds its conditions to the shared builder and returns true when it
                    // counts as an active filter.
                    if (await productFilter.SetFilter(filterBuilder))
                    {
                        isAnyFilterActive = true;
                    }
                }
            }
            // The listed-at-customer restriction is always added but never counts as an active
            // filter, so the list stays limited to this customer.
            filterBuilder.FilterProductsListedAtCustomer(_customer, _salesTeams);
            _isAnyFilterActive = isAnyFilterActive;
            _filterBuilder = filterBuilder;
            // Only raises the event; the new filter takes effect when GetListedProductsAsync is
            // called again.
            OnProductCollectionChanged();
        }

        public void SetProductSorting(ListedProductSorting productSorting)
        {
            // The converter turns the chosen enum value into a new sorting builder; it also gets
            // the customer and sales teams.
            _productSorting = _productSortingConverter.GetSortingBuilder(productSorting, _customer, _salesTeams);
            OnProductCollectionChanged();
        }

        protected virtual void OnProductCollectionChanged()
        {
            // Copying the handler to a local keeps an unsubscribe between the null check and the
            // call from causing a null invocation.
            EventHandler handler = ListedProductsChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private async Task<ProductListConfiguration> GetProductListConfigurationAsync()
        {
            // Built once from the actual and default listed-product configuration XML and reused
            // on every later call.
            if (_productListConfiguration == null)
            {
                await CustomTaskScheduler.Schedule(
                        () =>
                            {
                                _productListConfiguration = new ProductListConfiguration(_productCollection.ActualListedProductListConfigurationXml,
                                                                                         _productCollection.DefaultListedProductListConfigurationXml,
                                                                                         _customer,
                                                                                         _salesTeams);
                            });
            }

            return _productListConfiguration;
        }
    }
}
