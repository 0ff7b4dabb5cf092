/*
 * Builds the van load screen's data from an editable load, a warehouse and an optional customer,
 * all given at construction. The product filters are cached in a field. They are built lazily on
 * CustomTaskScheduler or replaced by the caller. UnloadProductsPresenter reuses the static builder
 * for them. GetLoadProductListPresenterAsync applies every cached filter to one product filter
 * builder, then loads the matching products, the warehouse availabilities and the load's current
 * items, and wraps them in a new list presenter. That presenter's change event feeds LoadProducts,
 * so LoadProducts only fills once a list has been built and products are toggled in it. SaveAsync
 * persists the editable load, tied to the customer when one was given.
 */
using System.Collections.Generic;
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
    /// A stock load of the van warehouse: the list of the products that can be loaded, the list
    /// of the products marked to load (kept in step with the first one) and the save of the load.
    /// </summary>
    public class LoadProductsPresenter
    {
        /// <summary>
        /// The load being edited: its items seed the product list, and SaveAsync persists it.
        /// </summary>
        private readonly BlWarehouses.EditableLoad _editableLoad;
        /// <summary>
        /// Only its ProductAvailabilities are used, passed to the list presenter alongside the
        /// products.
        /// </summary>
        private readonly BlWarehouses.Warehouse _warehouse;
        /// <summary>
        /// May be null; SaveAsync then calls the parameterless Save.
        /// </summary>
        private readonly Customers.Customer _customer;
        /// <summary>
        /// Null until the first GetAvailableWarehouseProductFiltersAsync, or again after
        /// SetAvailableProductsFilter(null).
        /// </summary>
        private CollectionPresenter<WarehouseProductFilter> _availableProductFilter;

        internal LoadProductsPresenter(BlWarehouses.EditableLoad editableLoad, BlWarehouses.Warehouse warehouse, Customers.Customer customer)
        {
            _editableLoad = editableLoad;
            _warehouse = warehouse;
            _customer = customer;
            // Created here rather than with the product list, so HandleNumberOfLoadProductsChanged
            // always has a target and GetLoadProducts never returns null.
            LoadProducts = new LoadProductListPresenter();
        }

        /// <summary>
        /// All products that can be loaded; null until GetLoadProductListPresenterAsync.
        /// </summary>
        internal LoadProductListPresenter LoadProductListPresenter { get; private set; }

        /// <summary>
        /// The products marked to load.
        /// </summary>
        internal LoadProductListPresenter LoadProducts { get; private set; }

        /// <summary>
        /// Gets the available filters for the products that can be loaded.
        /// </summary>
        public async Task<CollectionPresenter<WarehouseProductFilter>> GetAvailableWarehouseProductFiltersAsync()
        {
            // Built only once; later calls return the same collection object, so the filters the
            // caller adjusted are reused on every list rebuild.
            if (_availableProductFilter == null)
            {
                // Building loads categories and twelve codelists, so the work is handed to
                // CustomTaskScheduler and awaited.
                await CustomTaskScheduler.Schedule(() =>
                {
                    _availableProductFilter = GetAvailableWarehouseProductFilters();
                });
            }
            return _availableProductFilter;
        }

        /// <summary>
        /// Sets the filters for the products that can be loaded; null makes the next
        /// GetLoadProductListPresenterAsync rebuild the default filters.
        /// </summary>
        public void SetAvailableProductsFilter(CollectionPresenter<WarehouseProductFilter> productsFilters)
        {
            _availableProductFilter = productsFilters;
        }

        /// <summary>
        /// Each call builds a new list presenter, replaces LoadProductListPresenter and subscribes
        /// the handler to it; the filters are applied before the scheduled load.
        /// </summary>
        public async Task<LoadProductListPresenter> GetLoadProductListPresenterAsync()
        {
            var productFilter = new BlProducts.ProductCollectionFilterBuilder();
            foreach (var filter in await GetAvailableWarehouseProductFiltersAsync())
            {
                // Each filter adds its own conditions to the shared builder; they are awaited one
                // by one, in the collection's order.
                await filter.SetFilter(productFilter);
            }

            await CustomTaskScheduler.Schedule(() =>
            {
                // Only products with a package and no combo products can be loaded, as for the
                // availabilities of the warehouse.
                productFilter.FilterProductsWithPackage();
                // Added after the caller's filters, so these two rules hold whatever filters were
                // chosen.
                productFilter.FilterNonComboProducts();
                var products = new BlProducts.ProductCollection();
                // LoadItems returns the ids of the matching products; ToList fixes them before the
                // collection is handed on.
                var productIds = products.LoadItems(productFilter).ToList();

                // Availabilities get the same package and non-combo rules but none of the caller's
                // filters. Unlike the unload, the product ids are not intersected with them, so
                // products with no stock are still listed.
                var availabilityFilter = new BlWarehouses.ProductAvailabilityCollectionFilterBuilder();
                availabilityFilter.FilterAvailabilitiesProductsWithPackage();
                availabilityFilter.FilterNonComboProducts();
                var productAvailabilities = _warehouse.ProductAvailabilities;
                productAvailabilities.LoadItems(availabilityFilter);

                var loadItems = _editableLoad.EditableLoadItems;
                // Loads the load's current items, so products already on the load show as marked
                // in the new list.
                loadItems.LoadItems();

                LoadProductListPresenter = new LoadProductListPresenter(products, loadItems, productAvailabilities, productIds);
                // Without this subscription, toggling a product in the list would never reach
                // LoadProducts.
                LoadProductListPresenter.NumberOfLoadProductsChanged += HandleNumberOfLoadProductsChanged;
            });

            return LoadProductListPresenter;
        }

        /// <summary>
        /// Returns the instance made in the constructor, which lasts for the presenter's whole
        /// life.
        /// </summary>
        public LoadProductListPresenter GetLoadProducts()
        {
            return LoadProducts;
        }

        public async Task SaveAsync()
        {
            await CustomTaskScheduler.Schedule(() =>
            {
                // With a customer, the load is saved against its business-layer customer;
                // otherwise it is saved with no customer.
                if (_customer != null)
                {
                    _editableLoad.Save(_customer.BlCustomer);
                }
                else
                {
                    _editableLoad.Save();
                }
            });
        }

        /// <summary>
        /// The category, promotional-material and codelist filters of the products, also offered
        /// for the unload; a filter with no values to choose from is left out.
        /// </summary>
        internal static CollectionPresenter<WarehouseProductFilter> GetAvailableWarehouseProductFilters()
        {
            // Order here is the order GetLoadProductListPresenterAsync applies them in: category
            // hierarchy, codelists 1 to 12, then point-of-sale materials.
            var filters = new List<WarehouseProductFilter>();

            var categoryCollection = new BlProducts.ProductCategoryCollection(true, false);
            categoryCollection.LoadItems();
            AddFilterIfPossible(filters, new CategoryHierarchyWarehouseProductFilter(categoryCollection.Select(x => new Products.ProductCategory(x)).ToList()));
            // Each codelist filter takes the label and loaded values of its own codelist; one
            // whose codelist has no values is dropped by AddFilterIfPossible.
            AddFilterIfPossible(filters, new WarehouseProductCodelist1Filter(BlProducts.Product.Codelist1Label, GetCodelistItems(BlProducts.Product.Codelist1PossibleValues)));
            AddFilterIfPossible(filters, new WarehouseProductCodelist2Filter(BlProducts.Product.Codelist2Label, GetCodelistItems(BlProducts.Product.Codelist2PossibleValues)));
            AddFilterIfPossible(filters, new WarehouseProductCodelist3Filter(BlProducts.Product.Codelist3Label, GetCodelistItems(BlProducts.Product.Codelist3PossibleValues)));
            AddFilterIfPossible(filters, new WarehouseProductCodelist4Filter(BlProducts.Product.Codelist4Label, GetCodelistItems(BlProducts.Product.Codelist4PossibleValues)));
            AddFilterIfPossible(filters, new WarehouseProductCodelist5Filter(BlProducts.Product.Codelist5Label, GetCodelistItems(BlProducts.Product.Codelist5PossibleValues)));
            AddFilterIfPossible(filters, new WarehouseProductCodelist6Filter(BlProducts.Product.Codelist6Label, GetCodelistItems(BlProducts.Product.Codelist6PossibleValues)));
            AddFilterIfPossible(filters, new WarehouseProductCodelist7Filter(BlProducts.Product.Codelist7Label, GetCodelistItems(BlProducts.Product.Codelist7PossibleValues)));
            AddFilterIfPossible(filters, new WarehouseProductCodelist8Filter(BlProducts.Product.Codelist8Label, GetCodelistItems(BlProducts.Product.Codelist8PossibleValues)));
            AddFilterIfPossible(filters, new WarehouseProductCodelist9Filter(BlProducts.Product.Codelist9Label, GetCodelistItems(BlProducts.Product.Codelist9PossibleValues)));
            AddFilterIfPossible(filters, new WarehouseProductCodelist10Filter(BlProducts.Product.Codelist10Label, GetCodelistItems(BlProducts.Product.Codelist10PossibleValues)));
            AddFilterIfPossible(filters, new WarehouseProductCodelist11Filter(BlProducts.Product.Codelist11Label, GetCodelistItems(BlProducts.Product.Codelist11PossibleValues)));
            AddFilterIfPossible(filters, new WarehouseProductCodelist12Filter(BlProducts.Product.Codelist12Label, GetCodelistItems(BlProducts.Product.Codelist12PossibleValues)));
            // Added directly, not through AddFilterIfPossible, so this filter is always offered.
            filters.Add(new POSMaterialsOnlyWarehouseProductFilter());

            return new CollectionPresenter<WarehouseProductFilter>(filters);
        }

        /// <summary>
        /// Loads the given collection in place, then wraps each business item in an
        /// application-layer CodelistItem.
        /// </summary>
        private static List<Codelists.CodelistItem> GetCodelistItems(BusinessLayer.Codelists.CodelistItemCollection codelistItemCollection)
        {
            codelistItemCollection.LoadItems();
            return codelistItemCollection.Select(x => new Codelists.CodelistItem(x)).ToList();
        }

        private static void AddFilterIfPossible<T>(List<WarehouseProductFilter> filters, WarehouseProductOneFromManyFilter<T> filter)
        {
            // For example, a codelist with no possible values yields a filter with empty
            // AvailableValues, which is not added, so the user never sees an empty choice.
            if (filter.AvailableValues.Any())
            {
                filters.Add(filter);
            }
        }

        /// <summary>
        /// Keeps LoadProducts in step with the list: a product marked to load is added, an unmarked
        /// one removed.
        /// </summary>
        private void HandleNumberOfLoadProductsChanged(object sender, LoadProduct loadProduct)
        {
            if (loadProduct.IsToLoad)
            {
                LoadProducts.AddProduct(loadProduct);
            }
            else
            {
                LoadProducts.RemoveProduct(loadProduct);
            }
        }
    }
}
