/*
 * Application-layer wrapper around a business-layer warehouse that exposes its identity and hands
 * out presenters for stock availability, loading products and unloading products. Each Get...Async
 * method does its business-layer work inside CustomTaskScheduler.Schedule and returns the
 * presenter built there. The load and unload presenters are also kept on internal properties.
 * Instances come only from Create, which wraps the wholesaler and records the customer later
 * passed to the load and unload presenters.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.BusinessLayer.Warehouses;

namespace Ixritec.ApplicationLayer.Warehouses
{
    public class Warehouse
    {
        private readonly BusinessLayer.Warehouses.Warehouse _warehouse;
        private Customers.Customer _wholesaler;
        private Customers.Customer _customer;
        private Data.WarehouseBarcodeProcessor _barcodeProcessor;

        private Warehouse(BusinessLayer.Warehouses.Warehouse warehouse)
        {
            _warehouse = warehouse;
        }

        public Customers.Customer Wholesaler { get { return _wholesaler; } }
        
        /// <summary>
        /// Created on first access from the session's barcode scanner and audio player, then reused
        /// for the life of this warehouse.
        /// </summary>
        public Data.WarehouseBarcodeProcessor WarehouseBarcodeScener
        {
            get
            {
                if (_barcodeProcessor == null)
                {
                    _barcodeProcessor = new Data.WarehouseBarcodeProcessor(this, ApplicationSessionContext.Instance.BarcodeScanner, ApplicationSessionContext.Instance.AudioPlayer);
                }

                return _barcodeProcessor;
            }
        }

        public string Id { get { return _warehouse.Id; } }

        public string Name { get { return _warehouse.Name; } }

        /// <summary>
        /// The cast between the business-layer and application-layer enums depends on their numeric
        /// values lining up.
        /// </summary>
        public WarehouseType Type { get { return (Ixritec.ApplicationLayer.Warehouses.WarehouseType)_warehouse.Type; } }

        internal LoadProductsPresenter LoadProductsPresenter { get; private set; }

        internal UnloadProductsPresenter UnloadProductsPresenter { get; private set; }

        public async Task<ProductAvailabilityListPresenter> GetProductAvailabilitiesPresenterAsync()
        {
            ProductAvailabilityListPresenter presenter = null;

            // Availability loading keeps only products that have a package and are not combo
            // products. The ids of the loaded items are passed to the presenter as a list.
            await CustomTaskScheduler.Schedule(() =>
            {
                var productAvailabilities = _warehouse.ProductAvailabilities;
                var prod = new BusinessLayer.Warehouses.ProductAvailabilityCollectionFilterBuilder();
                prod.FilterAvailabilitiesProductsWithPackage();
                prod.FilterNonComboProducts();
                IEnumerable<int> productsAvailibilitiesIds = productAvailabilities.LoadItems(prod);
                presenter = new ProductAvailabilityListPresenter(productAvailabilities, false, _warehouse,productsAvailibilitiesIds.ToList());
            });
            return presenter;
        }

        public async Task<LoadProductsPresenter> GetLoadProductsPresenterAsync()
        {
            // Cleared first, so the property stays null if AddProducts throws inside the scheduled
            // work.
            LoadProductsPresenter = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                var loadPresenter = _warehouse.AddProducts();
                LoadProductsPresenter = new LoadProductsPresenter(loadPresenter, _warehouse, _customer);
            });
            return LoadProductsPresenter;
        }

        public async Task<UnloadProductsPresenter> GetUnloadProductsPresenterAsync()
        {
            // Cleared first, so the property stays null if RemoveProducts throws inside the
            // scheduled work.
            UnloadProductsPresenter = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                var unloadPresenter = _warehouse.RemoveProducts();
                UnloadProductsPresenter = new UnloadProductsPresenter(unloadPresenter, _warehouse, _customer);
            });
            return UnloadProductsPresenter;
        }

        /// <summary>
        /// The wholesaler is wrapped once here, or left null when the business warehouse has none.
        /// The customer is kept for the load and unload presenters.
        /// </summary>
        [Core.Attributes.SchedulerInvocationRequired]
        internal static Warehouse Create(BusinessLayer.Warehouses.Warehouse warehouse, Customers.Customer customer)
        {
            return new Warehouse(warehouse)
            {
                _wholesaler = warehouse.Wholesaler == null ? null : new Customers.Customer(warehouse.Wholesaler),
                _customer = customer
            };
        }
    }
}
