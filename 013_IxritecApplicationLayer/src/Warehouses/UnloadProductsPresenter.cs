using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Warehouses.Filters;
using BlProducts = Ixritec.BusinessLayer.Products;
using BlWarehouses = Ixritec.BusinessLayer.Warehouses;

namespace Ixritec.ApplicationLayer.Warehouses
{
    /// <summary>
    /// A stock unload of the van warehouse: the list of the products in stock that can be
    /// unloaded, the list of the products marked to unload (kept in step with the first one) and
    /// the save of the unload.
    /// </summary>
    public class UnloadProductsPresenter
    {
        private readonly BlWarehouses.EditableUnload _editableUnload;
        private readonly BlWarehouses.Warehouse _warehouse;
        private readonly Customers.Customer _customer;
        private CollectionPresenter<WarehouseProductFilter> _availableProductFilter;

        internal UnloadProductsPresenter(BlWarehouses.EditableUnload editableUnload, BlWarehouses.Warehouse warehouse, Customers.Customer customer)
        {
            _editableUnload = editableUnload;
            _warehouse = warehouse;
            _customer = customer;
            UnloadProducts = new UnloadProductListPresenter();
        }

        /// <summary>
        /// The products in stock of the warehouse; null until GetAvailableProductsToUnloadAsync.
        /// </summary>
        internal UnloadProductListPresenter AvailableProductsToUnload { get; private set; }

        /// <summary>
        /// The products marked to unload.
        /// </summary>
        internal UnloadProductListPresenter UnloadProducts { get; private set; }

        /// <summary>
        /// Gets the available filters for the products in stock that can be unloaded.
        /// </summary>
        public async Task<CollectionPresenter<WarehouseProductFilter>> GetAvailableWarehouseProductFiltersAsync()
        {
            if (_availableProductFilter == null)
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    _availableProductFilter = LoadProductsPresenter.GetAvailableWarehouseProductFilters();
                });
            }
            return _availableProductFilter;
        }

        /// <summary>
        /// Sets the filters for the products in stock; null makes the next
        /// GetAvailableProductsToUnloadAsync rebuild the default filters.
        /// </summary>
        public void SetAvailableProductsFilter(CollectionPresenter<WarehouseProductFilter> productsFilters)
        {
            _availableProductFilter = productsFilters;
        }

        public async Task<UnloadProductListPresenter> GetAvailableProductsToUnloadAsync()
        {
            var productFilter = new BlProducts.ProductCollectionFilterBuilder();
            foreach (var filter in await GetAvailableWarehouseProductFiltersAsync())
            {
                await filter.SetFilter(productFilter);
            }

            await CustomTaskScheduler.Schedule(() =>
            {
                // Only the products the warehouse holds can be unloaded; the product collection
                // supplies them by id, so only the held products it loaded after the filters are
                // listed.
                productFilter.FilterProductsWithPackage();
                productFilter.FilterNonComboProducts();
                var products = new BlProducts.ProductCollection();
                var filteredProductIds = products.LoadItems(productFilter).ToList();

                var availabilityFilter = new BlWarehouses.ProductAvailabilityCollectionFilterBuilder();
                availabilityFilter.FilterAvailabilitiesProductsWithPackage();
                availabilityFilter.FilterNonComboProducts();
                var productAvailabilities = _warehouse.ProductAvailabilities;
                var productIds = productAvailabilities.LoadItems(availabilityFilter).Intersect(filteredProductIds).ToList();

                var unloadItems = _editableUnload.EditableUnloadItems;
                unloadItems.LoadItems();

                AvailableProductsToUnload = new UnloadProductListPresenter(products, unloadItems, productAvailabilities, productIds);
                AvailableProductsToUnload.NumberOfUnloadProductsChanged += HandleNumberOfUnloadProductsChanged;
            });

            return AvailableProductsToUnload;
        }

        public UnloadProductListPresenter GetUnloadProducts()
        {
            return UnloadProducts;
        }

        public async Task SaveAsync()
        {
            await CustomTaskScheduler.Schedule(() =>
            {
                if (_customer != null)
                {
                    _editableUnload.Save(_customer.BlCustomer);
                }
                else
                {
                    _editableUnload.Save();
                }
            });
        }

        private void HandleNumberOfUnloadProductsChanged(object sender, UnloadProduct unloadProduct)
        {
            if (unloadProduct.IsToUnload)
            {
                UnloadProducts.AddProduct(unloadProduct);
            }
            else
            {
                UnloadProducts.RemoveProduct(unloadProduct);
            }
        }
    }
}
