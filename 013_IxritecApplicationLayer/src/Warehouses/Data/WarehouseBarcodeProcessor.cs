/*
 * Turns a scanned barcode into warehouse products and raises their quantity for the current
 * package. GetBarcodeScanResult looks up catalogue products carrying the barcode on
 * CustomTaskScheduler. IdentifyItems then matches them against the load or unload list presenter,
 * which is chosen by WarehouseStatus and WarehouseProductSet. ProcessItemAsync later increments
 * the identified product under the same WarehouseStatus, so both properties must be set before
 * scanning. With a status other than Loading or Unloading, nothing is identified or changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Barcodes;
using Ixritec.ApplicationLayer.Core.Extensions;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.ApplicationLayer.Warehouses.Data
{
    public class WarehouseBarcodeProcessor : DocumentBarcodeProcessor<WarehouseProduct>
    {
        private readonly Warehouse _warehouse;
        /// <summary>
        /// Created lazily on the first lookup and reused for later scans, each time reloaded with a
        /// new barcode filter.
        /// </summary>
        private ProductCollection _productsCollection;

        internal WarehouseBarcodeProcessor(Warehouse warehouse, IBarcodeScanner barcodeScanner, IAudioPlayer audioPlayer)
            : base(barcodeScanner, audioPlayer, false)
        {
            _warehouse = warehouse;
        }

        public WarehouseStatus WarehouseStatus { get; set; }

        public WarehouseProductSet WarehouseProductSet { get; set; }

        /// <summary>
        /// Adds one unit per scan, but only while the current value is below the maximum reported
        /// for that property. For example, with a maximum of 5 and a current value of 5, the scan
        /// changes nothing. The cast assumes the product type matches the status: a LoadProduct
        /// when loading, an UnloadProduct when unloading.
        /// </summary>
        protected override async Task ProcessItemAsync(WarehouseProduct product)
        {
            if (WarehouseStatus == WarehouseStatus.Loading)
            {
                var loadProduct = (LoadProduct) product;
                if (loadProduct.QuantityToLoadInCurrentPackage <
                    loadProduct.GetPropertyMaxAllowedValue<decimal>(nameof(loadProduct.QuantityToLoadInCurrentPackage)))
                {
                    loadProduct.QuantityToLoadInCurrentPackage++;

                    loadProduct.OnBarcodeScannerQuantityChanged();
                }
            }
            else if (WarehouseStatus == WarehouseStatus.Unloading)
            {
                var unloadProduct = (UnloadProduct) product;
                if (unloadProduct.QuantityToUnloadInCurrentPackage <
                    unloadProduct.GetPropertyMaxAllowedValue<decimal>(nameof(unloadProduct.QuantityToUnloadInCurrentPackage)))
                {
                    unloadProduct.QuantityToUnloadInCurrentPackage++;
                    
                    unloadProduct.OnBarcodeScannerQuantityChanged();
                }
            }
        }

        protected override async Task<BarcodeScanResult<WarehouseProduct>> GetBarcodeScanResult(string barcode)
        {
            // A null lookup result is treated as no match, so BarcodeFound is false and
            // IdentifiedItems stays unset.
            var items = (await FindItemByBarcodeAsync(barcode) ?? new Product[0]).ToArray();

            var barcodeFound = items.Any();

            var result = new BarcodeScanResult<WarehouseProduct>
            {
                BarcodeFound = barcodeFound
            };

            if (barcodeFound)
            {
                result.IdentifiedItems = await IdentifyItems(items);
            }

            return result;
        }

        private async Task<IEnumerable<Product>> FindItemByBarcodeAsync(string barcode)
        {
            IEnumerable<Product> result = null;

            // The result is captured through the closure and materialized with ToList inside the
            // scheduled work, so the caller gets the list as it was after this load.
            await CustomTaskScheduler.Schedule(() =>
            {
                if (_productsCollection == null)
                {
                    _productsCollection = new ProductCollection();
                }

                var filterBuilder = new ProductCollectionFilterBuilder();

                filterBuilder.FilterProductsWithBarcode(barcode);

                _productsCollection.LoadItems(filterBuilder);

                result = _productsCollection.ToList();
            });
            return result;
        }

        private async Task<IEnumerable<WarehouseProduct>> IdentifyItems(IEnumerable<Product> items)
        {
            var result = new List<WarehouseProduct>();

            // Internal ids are the keys of the presenter dictionaries. Duplicate products sharing
            // an id collapse into one entry here.
            var itemsIds = new HashSet<int>(items.Select(x => x.ProductInternalId));

            if (WarehouseStatus == WarehouseStatus.Loading && _warehouse.LoadProductsPresenter != null)
            {
                LoadProductListPresenter productListPresenter = null;

                // All uses the list presenter only when its LoadLoadProducts is non-null, while
                // Load uses LoadProducts. Any other combination leaves the presenter null and the
                // result empty.
                if (WarehouseProductSet == WarehouseProductSet.All && _warehouse.LoadProductsPresenter.LoadProductListPresenter != null &&
                    _warehouse.LoadProductsPresenter.LoadProductListPresenter.LoadLoadProducts != null)
                {
                    productListPresenter = _warehouse.LoadProductsPresenter.LoadProductListPresenter;
                }
                else if (WarehouseProductSet == WarehouseProductSet.Load &&
                         _warehouse.LoadProductsPresenter.LoadProducts != null)
                {
                    productListPresenter = _warehouse.LoadProductsPresenter.LoadProducts;
                }

                if (productListPresenter != null)
                {
                    // Matching entries are copied to a list first, so the dictionary is not being
                    // enumerated while products are added inside the loop.
                    foreach (var product in productListPresenter.LoadLoadProducts.Where(x => itemsIds.Contains(x.Key)).ToList())
                    {
                        // A key that is present with a null value is filled by adding the scanned
                        // product. Ids missing from the dictionary are never added.
                        if (productListPresenter.LoadLoadProducts[product.Key] == null)
                        {
                            // First cannot fail here, because every key reaching this point came
                            // from itemsIds, which was built from items.
                            var item = items.First(x => x.ProductInternalId == product.Key);
                            await productListPresenter.AddProductByBarcodeScannerAsync(item);
                        }
                    }
                    // The dictionary is read again after the adds, so newly filled entries are
                    // returned, together with any value that is still null.
                    result.AddRange(productListPresenter.LoadLoadProducts.Where(x => itemsIds.Contains(x.Key))
                        .Select(x => x.Value));
                }
            }
            else if (WarehouseStatus == WarehouseStatus.Unloading && _warehouse.UnloadProductsPresenter != null)
            {
                UnloadProductListPresenter productListPresenter = null;

                if (WarehouseProductSet == WarehouseProductSet.All &&
                    _warehouse.UnloadProductsPresenter.AvailableProductsToUnload != null)
                {
                    productListPresenter = _warehouse.UnloadProductsPresenter.AvailableProductsToUnload;
                }
                else if (WarehouseProductSet == WarehouseProductSet.Unload &&
                         _warehouse.UnloadProductsPresenter.UnloadProducts != null)
                {
                    productListPresenter = _warehouse.UnloadProductsPresenter.UnloadProducts;
                }

                if (productListPresenter != null)
                {
                    // Mirrors the loading branch: entries are snapshotted, null values are filled
                    // through the presenter, and the matching values are then reread.
                    foreach (var product in productListPresenter.UnloadUnloadProducts.Where(x => itemsIds.Contains(x.Key)).ToList())
                    {
                        if (productListPresenter.UnloadUnloadProducts[product.Key] == null)
                        {
                            var item = items.First(x => x.ProductInternalId == product.Key);
                            await productListPresenter.AddProductByBarcodeScannerAsync(item);
                        }
                    }

                    result.AddRange(productListPresenter.UnloadUnloadProducts.Where(x => itemsIds.Contains(x.Key))
                        .Select(x => x.Value));
                }
            }
            // Empty when the status, the product set or a presenter does not allow a match.
            return result;
        }
    }
}
