/*
 * Serves pages of products from an already loaded business-layer product collection. It builds
 * application-layer Product wrappers only when they are first needed and keeps them in a
 * dictionary keyed by internal product id. The constructor seeds that dictionary with a null entry
 * for every id in the given id list, which fixes the set of ids it knows about. GetProductsAsync
 * and GetProductAsync replace the nulls with wrappers, and AddProduct writes entries directly. In
 * paging, position i of the id list is paired with item i of the collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Products.Data;

namespace Ixritec.ApplicationLayer.Products
{
    public class ProductListPresenter
    {
        private readonly Ixritec.BusinessLayer.Products.ProductCollection _loadedProductCollection;
        private readonly bool _isAnyFilterActive;
        private readonly int _count;
        private readonly List<int> _productIds;

        private readonly Dictionary<int, Product> _products;

        private ProductsBarcodeProcessor _barcodeProcessor;

        internal ProductListPresenter(Ixritec.BusinessLayer.Products.ProductCollection loadedProductCollection, bool isAnyFilterActive, List<int> productIds)
        {
            _loadedProductCollection = loadedProductCollection;
            _productIds = productIds;
            // Count is read once here and is not refreshed later.
            _count = (_loadedProductCollection).Count;
            _isAnyFilterActive = isAnyFilterActive;
            _products = new Dictionary<int, Product>();
            InitProductsDictionary();
        }

        public bool IsAnyFilterActive
        {
            get { return _isAnyFilterActive; }
        }

        public int Count
        {
            get { return _count; }
        }

        internal Dictionary<int, Product> Products
        {
            get { return _products; }
        }

        public ProductsBarcodeProcessor ProductsBarcodeScanner
        {
            get
            {
                // Created on first access with the session's barcode scanner and audio player,
                // then reused for the presenter's lifetime.
                return _barcodeProcessor ?? (_barcodeProcessor = new ProductsBarcodeProcessor(this, ApplicationSessionContext.Instance.BarcodeScanner, ApplicationSessionContext.Instance.AudioPlayer));
            }
        }

        public async Task<CollectionPresenter<Product>> GetProductsAsync(int startIndex, int length)
        {
            // Only a negative start is rejected. A length of zero or less, or a start past the
            // end, gives an empty page. Example: with 10 products, startIndex 8 and length 5 visit
            // indexes 8 and 9 only.
            if (startIndex < 0)
            {
                throw new ArgumentOutOfRangeException("startIndex");
            }

            var products = new List<Product>();
            await CustomTaskScheduler.Schedule(() =>
            {
                var upperBound = _loadedProductCollection.Count;
                for (int i = startIndex; i < startIndex + length && i < upperBound; i++)
                {
                    // A wrapper already built for this id is reused, so repeated pages return the
                    // same Product instances.
                    if (_products[_productIds[i]] == null)
                    {
                        _products[_productIds[i]] = new Product(_loadedProductCollection.GetProduct(i));
                    }
                    
                    products.Add(_products[_productIds[i]]);
                }
            });

            return new CollectionPresenter<Product>(products);
        }

        public async Task<Product> GetProductAsync(int internalId)
        {
            Product product = null;
            // An id that was never seeded or added yields null without touching the collection.
            if (_products.ContainsKey(internalId))
            {
                product = _products[internalId];
                if (product == null)
                {
                    await CustomTaskScheduler.Schedule(() =>
                    {
                        Ixritec.BusinessLayer.Products.Product blProduct = _loadedProductCollection.GetProductByInternalId(internalId);
                        product = new Product(blProduct);
                    });

                    // The wrapper is stored after the await, so later calls for the same id reuse
                    // it.
                    _products[internalId] = product;
                }
            }

            return product;
        }

        public int GetIndexPerProduct(Product product)
        {
            // Finds the product's internal id in the id list and returns its position. First
            // throws InvalidOperationException when the id is not in the list.
            return _productIds.IndexOf(_productIds.First(x => x == product.BlProduct.ProductInternalId));
        }

        internal void AddProduct(Ixritec.BusinessLayer.Products.Product product)
        {
            // The indexer adds or replaces an entry. A product whose id was not in the original
            // list becomes reachable through GetProductAsync, but it is not part of
            // GetProductsAsync paging.
            _products[product.ProductInternalId] = new Product(product);
        }

        private void InitProductsDictionary()
        {
            // Every id in the list must be distinct, because Dictionary.Add throws on a duplicate
            // key.
            foreach (int productId in _productIds)
            {
                _products.Add(productId, null);
            }
        }
    }
}
