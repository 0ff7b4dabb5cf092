/*
 * Turns a scanned barcode into selections in a PowerProductListPresenter, searching only products
 * on the customer's minimum must lists for the given sales teams. GetBarcodeScanResult loads
 * matching products through a product collection that is reused across scans. It then keeps those
 * whose internal id is a key of the presenter's Products and pairs each with its position.
 * ProcessItemAsync forwards each resulting ProductArgs to HandleOnSelectedItemChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Barcodes;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Products;
using Ixritec.BusinessLayer.SalesTeams;
using Ixritec.ApplicationLayer.Core;

namespace Ixritec.ApplicationLayer.Products.Data
{
    public class PowerProductsBarcodeProcessor : CollectionBarcodeProcessor<ProductArgs> {
        #region fields
        private readonly PowerProductListPresenter _powerProductListPresenter;
        /// <summary>
        /// Created on the first lookup and reused by every later scan of this processor.
        /// </summary>
        private ProductCollection _productsCollection;
        private Customer _customer;
        private IEnumerable<SalesTeam> _salesTeams;
        #endregion

        #region constructors
        internal PowerProductsBarcodeProcessor(PowerProductListPresenter powerProductListPresenter, IBarcodeScanner barcodeScanner, IAudioPlayer audioPlayer, Customer customer, IEnumerable<SalesTeam> salesTeams)
            : base(barcodeScanner, audioPlayer, false) {
            _powerProductListPresenter = powerProductListPresenter;
            _customer = customer;
            _salesTeams = salesTeams;
        }
        #endregion

        #region methods
        protected override async Task ProcessItemAsync(ProductArgs productArgs) {
            HandleOnSelectedItemChanged(productArgs);
        }
        protected override async Task<BarcodeScanResult<ProductArgs>> GetBarcodeScanResult(string barcode) {
            // A null lookup result counts as no match, and ToArray materialises the products once
            // so Any and the identification step do not enumerate the query again.
            var items = (await FindItemByBarcodeAsync(barcode)) ?? new Product[0];
            IEnumerable<Product> foundProducts = items.ToArray();
            var foundItem = foundProducts.Any();
            // BarcodeFound reflects the database hit alone, so it can be true while
            // IdentifiedItems is empty when none of the found products are keys of the presenter's
            // list.
            return new BarcodeScanResult<ProductArgs>() {
                BarcodeFound = foundItem,
                IdentifiedItems = foundItem ? await IdentifyItemsAsync(foundProducts) : null
            };
        }
        private async Task<IEnumerable<Product>> FindItemByBarcodeAsync(string barcode) {
            var filter = new ProductCollectionFilterBuilder();
            filter.FilterProductsOnCustomerMinimumMustList(_customer, _salesTeams);
            filter.FilterProductsWithBarcode(barcode);
            
            IEnumerable<Product> result = null;
            // Only the load runs through CustomTaskScheduler; result is assigned inside the
            // scheduled action and read only after the await completes.
            await CustomTaskScheduler.Schedule(() => {
                if (_productsCollection == null) {
                    _productsCollection = new ProductCollection();
                }
                _productsCollection.LoadItems(filter);
                result = _productsCollection.Select(x => new Product(x)).ToList();
            });
            return result;
        }
        private async Task<IEnumerable<ProductArgs>> IdentifyItemsAsync(IEnumerable<Product> items) {
            var itemsIds = new HashSet<int>(items.Select(x => x.ProductInternalId));
            var selectedProducts = new List<ProductArgs>();
            // ToList snapshots the matching entries so the loop is not enumerating Products while
            // AddProduct runs; found products whose id is not a presenter key produce no
            // ProductArgs.
            foreach (var product in _powerProductListPresenter.Products.Where(x => itemsIds.Contains(x.Key)).ToList()) {
                if (_powerProductListPresenter.Products[product.Key] == null) {
                    // First cannot fail here, because the key passed the itemsIds check and
                    // itemsIds was built from items.
                    var productToAdd = items.First(x => x.ProductInternalId == product.Key);
                    _powerProductListPresenter.AddProduct(productToAdd.BlProduct);
                }
                // The index is the key's position in Keys order: keys 5, 9, 12 with scanned id 9
                // give index 1.
                selectedProducts.Add(new ProductArgs(_powerProductListPresenter.Products[product.Key],
                    _powerProductListPresenter.Products.Keys.ToList().IndexOf(product.Key)));
            }

            return selectedProducts;
        }

        #endregion
    }
}
