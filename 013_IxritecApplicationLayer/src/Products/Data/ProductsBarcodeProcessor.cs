/*
 * Resolves a scanned barcode to entries of a ProductListPresenter. GetBarcodeScanResult loads
 * products with that barcode through a product collection that is created once and reused. It
 * keeps those whose internal id is a key of the presenter's Products and pairs each with its
 * position. No customer restriction is applied, and identification runs synchronously.
 * ProcessItemAsync forwards each chosen ProductArgs to HandleOnSelectedItemChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Barcodes;
using Ixritec.BusinessLayer.Products;
using Ixritec.ApplicationLayer.Core;

namespace Ixritec.ApplicationLayer.Products.Data
{
    public class ProductsBarcodeProcessor : CollectionBarcodeProcessor<ProductArgs> {
        #region fields
        private readonly ProductListPresenter _productListPresenter;
        private ProductCollection _productsCollection;
        #endregion

        #region constructors
        internal ProductsBarcodeProcessor(ProductListPresenter productListPresenter, IBarcodeScanner barcodeScanner, IAudioPlayer audioPlayer)
            : base(barcodeScanner, audioPlayer, false) {
            _productListPresenter = productListPresenter;
        }
        #endregion

        #region methods
        protected override async Task ProcessItemAsync(ProductArgs productArgs) {
            HandleOnSelectedItemChanged(productArgs);
            await Task.FromResult(true);
        }
        protected override async Task<BarcodeScanResult<ProductArgs>> GetBarcodeScanResult(string barcode) {
            // A null lookup result counts as no match, and ToArray materialises the products once
            // so Any and IdentifyItems do not enumerate the query twice.
            var items = (await FindItemByBarcodeAsync(barcode)) ?? new Product[0];
            IEnumerable<Product> foundProducts = items.ToArray();
            var foundItem = foundProducts.Any();
            // BarcodeFound can be true with an empty IdentifiedItems when no found product is a
            // key in the presenter's list.
            return new BarcodeScanResult<ProductArgs>() {
                BarcodeFound = foundItem,
                IdentifiedItems = foundItem ? IdentifyItems(foundProducts) : null
            };
        }
        private async Task<IEnumerable<Product>> FindItemByBarcodeAsync(string barcode) {
            var filter = new ProductCollectionFilterBuilder();
            // Every NUL character is removed before filtering, so "123\0\0" is searched as "123".
            string barcodeFixed = barcode.Replace("\0", string.Empty);
            filter.FilterProductsWithBarcode(barcodeFixed);
            
            IEnumerable<Product> result = null;
            await CustomTaskScheduler.Schedule(() => {
                if (_productsCollection == null) {
                    _productsCollection = new ProductCollection();
                }
                _productsCollection.LoadItems(filter);
                result = _productsCollection.Select(x => new Product(x)).ToList();
            });
            return result;
        }
        private IEnumerable<ProductArgs> IdentifyItems(IEnumerable<Product> items) {
            var itemsIds = new HashSet<int>(items.Select(x => x.ProductInternalId));
            var selectedProducts = new List<ProductArgs>();
            // ToList snapshots the matching entries before AddProduct can run inside the loop;
            // found products whose id is not a presenter key yield no ProductArgs.
            foreach (var product in _productListPresenter.Products.Where(x => itemsIds.Contains(x.Key)).ToList()) {
                if (_productListPresenter.Products[product.Key] == null) {
                    var productToAdd = items.First(x => x.ProductInternalId == product.Key);
                    _productListPresenter.AddProduct(productToAdd.BlProduct);
                }
                // The index is the key's position in Keys order, so keys 4, 7, 11 with scanned id
                // 11 give index 2.
                selectedProducts.Add(new ProductArgs(_productListPresenter.Products[product.Key], _productListPresenter.Products.Keys.ToList().IndexOf(product.Key)));                
            }
            return selectedProducts;
        }

        #endregion
    }
}
