using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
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
        private readonly BlWarehouses.EditableLoad _editableLoad;
        private readonly BlWarehouses.Warehouse _warehouse;
        private readonly Customers.Customer _customer;

        internal LoadProductsPresenter(BlWarehouses.EditableLoad editableLoad, BlWarehouses.Warehouse warehouse, Customers.Customer customer)
        {
            _editableLoad = editableLoad;
            _warehouse = warehouse;
            _customer = customer;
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

        public async Task<LoadProductListPresenter> GetLoadProductListPresenterAsync()
        {
            await CustomTaskScheduler.Schedule(() =>
            {
                // Only products with a package and no combo products can be loaded, as for the
                // availabilities of the warehouse.
                var productFilter = new BlProducts.ProductCollectionFilterBuilder();
                productFilter.FilterProductsWithPackage();
                productFilter.FilterNonComboProducts();
                var products = new BlProducts.ProductCollection();
                var productIds = products.LoadItems(productFilter).ToList();

                var availabilityFilter = new BlWarehouses.ProductAvailabilityCollectionFilterBuilder();
                availabilityFilter.FilterAvailabilitiesProductsWithPackage();
                availabilityFilter.FilterNonComboProducts();
                var productAvailabilities = _warehouse.ProductAvailabilities;
                productAvailabilities.LoadItems(availabilityFilter);

                var loadItems = _editableLoad.EditableLoadItems;
                loadItems.LoadItems();

                LoadProductListPresenter = new LoadProductListPresenter(products, loadItems, productAvailabilities, productIds);
                LoadProductListPresenter.NumberOfLoadProductsChanged += HandleNumberOfLoadProductsChanged;
            });

            return LoadProductListPresenter;
        }

        public LoadProductListPresenter GetLoadProducts()
        {
            return LoadProducts;
        }

        public async Task SaveAsync()
        {
            await CustomTaskScheduler.Schedule(() =>
            {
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
