/*
 * Holds one loaded page source of power products and hands out presenter Product objects for index
 * ranges of it. The constructor receives the loaded ProductCollection and the ordered product ids.
 * It fills a dictionary with one null entry per id, and GetLoadedProducts wraps each business
 * product only when its index is first requested. Position i in the id list and index i in the
 * loaded collection are read as the same product. A barcode processor is created lazily and given
 * this presenter.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Products.Data;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Products;
using Ixritec.BusinessLayer.SalesTeams;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;

namespace Ixritec.ApplicationLayer.Products
{
    public class PowerProductListPresenter
    {
        private readonly ProductCollection _loadedProductCollection;
        private readonly bool _isAnyFilterActive;
        private readonly int _count;
        private readonly List<int> _productIds;
        /// <summary>
        /// Maps product internal id to its wrapped Product; null means not wrapped yet.
        /// </summary>
        private readonly Dictionary<int, Product> _products;
        private readonly Customer _customer;
        private readonly IEnumerable<SalesTeam> _salesTeams;

        private PowerProductsBarcodeProcessor _barcodeProcessor;

        public PowerProductListPresenter(ProductCollection loadedProductCollection, bool isAnyFilterActive, Customer customer, IEnumerable<SalesTeam> salesTeams, List<int> productIds)
        {
            _loadedProductCollection = loadedProductCollection;
            // The count is taken once here, so it stays the same for the life of this presenter.
            _count = _loadedProductCollection.Count;
            _isAnyFilterActive = isAnyFilterActive;
            _productIds = productIds;
            _customer = customer;
            _salesTeams = salesTeams;

            _products = new Dictionary<int, Product>();
            InitProductsDictionary();
        }

        public bool IsAnyFilterActive
        {
            get
            {
                return _isAnyFilterActive;
            }
        }

        public int Count
        {
            get
            {
                return _count;
            }
        }

        public PowerProductsBarcodeProcessor ProductsBarcodeScanner
        {
            get
            {
                // Created on first access with the session's barcode scanner and audio player and
                // this presenter, then reused.
                if (_barcodeProcessor == null) {
                    _barcodeProcessor = new PowerProductsBarcodeProcessor(this, ApplicationSessionContext.Instance.BarcodeScanner, ApplicationSessionContext.Instance.AudioPlayer, _customer, _salesTeams);
                }
                return _barcodeProcessor;
            }
        }

        internal Dictionary<int, Product> Products
        {
            get
            {
                return _products;
            }
        }

        public async Task<CollectionPresenter<Product>> GetProductCollectionAsync(int startIndex, int length)
        {
            // A negative start throws; a zero or negative length gives an empty collection because
            // the loop does not run.
            if (startIndex < 0) {
                throw new ArgumentOutOfRangeException("startIndex");
            }

            List<Product> listedProducts = null;
            await CustomTaskScheduler.Schedule(
                    () =>
                        {
                            listedProducts = GetLoadedProducts(startIndex, length);
                        });

            return new CollectionPresenter<Product>(listedProducts);
        }

        public int GetIndexPerProduct(Product product)
        {
            // Returns the first position of the product's internal id in the ordered list; First
            // throws InvalidOperationException when the id is not in the list.
            return _productIds.IndexOf(_productIds.First((x) => x == product.BlProduct.ProductInternalId));
        }

        internal void AddProduct(BusinessLayer.Products.Product product)
        {
            // Inserts or overwrites the wrapped entry for this product's internal id.
            _products[product.ProductInternalId] = new Product(product);
        }

        private List<Product> GetLoadedProducts(int startIndex, int length)
        {
            List<Product> result = new List<Product>();
            int productsCount = _loadedProductCollection.Count;
            // The end index is capped at the collection count; example: 25 products, start 20,
            // length 10 reads indices 20 to 24, giving 5 products.
            for (int i = startIndex; i < Math.Min(productsCount, startIndex + length); i++)
            {
                // Wraps the business product only on first request, so later pages that include
                // the same index reuse the same Product object.
                if (_products[_productIds[i]] == null)
                {
                    _products[_productIds[i]] = new Product(_loadedProductCollection.GetProduct(i));
                }

                result.Add(_products[_productIds[i]]);
            }

            return result;
        }

        private void InitProductsDictionary()
        {
            foreach (int id in _productIds)
            {
                // Add throws ArgumentException if the id list holds the same id twice.
                _products.Add(id, null);
            }
        }
    }
}
