/*
 * Shows an ordered list of product ids as LoadProduct objects that are created lazily, page by
 * page. The constructor fills _loadProducts with a null placeholder for each id. GetProductsAsync
 * and AddProductByBarcodeScannerAsync run their work on CustomTaskScheduler: they build a map from
 * product id to load item once, then create missing LoadProduct objects through
 * AddProductToPresenter. Each LoadProduct created or added here has its IsToLoadChanged hooked,
 * and the presenter raises it again as NumberOfLoadProductsChanged, passing the product. Dispose
 * unhooks the handler from every non-null entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using BlProducts = Ixritec.BusinessLayer.Products;
using BlWarehouses = Ixritec.BusinessLayer.Warehouses;

namespace Ixritec.ApplicationLayer.Warehouses
{
    public class LoadProductListPresenter
    {
        /// <summary>
        /// Used to look up each product, its availability and its existing load item. The load item
        /// collection is also handed to every LoadProduct, which adds and removes items in it.
        /// </summary>
        private readonly BlProducts.ProductCollection _productLoadedCollection;
        private readonly BlWarehouses.EditableLoadItemCollection _editableLoadItemLoadedCollection;
        private readonly BlWarehouses.ProductAvailabilityCollection _productAvailabilityLoadedCollection;

        /// <summary>
        /// Keyed by product internal id; a null value means that product's LoadProduct has not been
        /// created yet.
        /// </summary>
        private readonly Dictionary<int, LoadProduct> _loadProducts;
        /// <summary>
        /// Sets the order and Count, and page indexes refer to it. The list passed to the
        /// constructor is stored as is, not copied.
        /// </summary>
        private readonly List<int> _productIds;
        /// <summary>
        /// Null until InitLoadItesIfNeeded builds it on first use.
        /// </summary>
        private Dictionary<int, BlWarehouses.EditableLoadItem> _loadItems;

        internal LoadProductListPresenter()
        {
            _productIds = new List<int>();
            _loadProducts = new Dictionary<int, LoadProduct>();
        }

        internal LoadProductListPresenter(BlProducts.ProductCollection productLoadedCollection,
            BlWarehouses.EditableLoadItemCollection editableLoadItemLoadedCollection,
            BlWarehouses.ProductAvailabilityCollection productAvailabilityLoadedCollection,
            List<int> productIds)
        {
            _productLoadedCollection = productLoadedCollection;
            _productIds = productIds;
            _editableLoadItemLoadedCollection = editableLoadItemLoadedCollection;
            _productAvailabilityLoadedCollection = productAvailabilityLoadedCollection;

            _loadProducts = new Dictionary<int, LoadProduct>();
            InitProductsDictionary();
        }

        internal event EventHandler<LoadProduct> NumberOfLoadProductsChanged;

        public int Count
        {
            get { return _productIds.Count; }
        }

        /// <summary>
        /// Returns the live dictionary, null placeholders included.
        /// </summary>
        internal Dictionary<int, LoadProduct> LoadLoadProducts
        {
            get { return _loadProducts; }
        }

        /// <summary>
        /// A new list on each read, without the null placeholders.
        /// </summary>
        private List<LoadProduct> NotNullLoadProducts
        {
            get { return _loadProducts.Values.Where(x => x != null).ToList(); }
        }

        /// <summary>
        /// Returns positions startIndex up to startIndex + length, clipped at Count: with 25 ids,
        /// start 20 and length 10 give positions 20 to 24. The load item map is built first because
        /// AddProductToPresenter reads it.
        /// </summary>
        public async Task<CollectionPresenter<LoadProduct>> GetProductsAsync(int startIndex, int length)
        {
            List<LoadProduct> loadProducts = new List<LoadProduct>();
            await CustomTaskScheduler.Schedule(() =>
            {
                InitLoadItesIfNeeded();
                loadProducts = GetAvailableProducts(startIndex, length);
            });

            return new CollectionPresenter<LoadProduct>(loadProducts);
        }

        private List<LoadProduct> GetAvailableProducts(int startIndex, int length)
        {
            List<LoadProduct> loadProducts = new List<LoadProduct>();

            for (int i = startIndex; (i < startIndex + length && i < _productIds.Count); i++)
            {
                // Only the first request creates the object, so later pages get the same instance
                // with its hook and state.
                if (_loadProducts[_productIds[i]] == null)
                {
                    AddProductToPresenter(i);
                }

                loadProducts.Add(_loadProducts[_productIds[i]]);
            }

            return loadProducts;
        }

        /// <summary>
        /// Looks up the product, its availability and its load item by internal id; the load item
        /// is null when the product has none. It then creates and hooks the LoadProduct and
        /// replaces the placeholder.
        /// </summary>
        private void AddProductToPresenter(int i)
        {
            BlProducts.Product product = _productLoadedCollection.GetProductByInternalId(_productIds[i]);
            BlWarehouses.ProductAvailability productAvailability = _productAvailabilityLoadedCollection.GetProductAvailability(product.ProductInternalId);
            BlWarehouses.EditableLoadItem editableLoadItem = GetIEditableLoadItem(product.ProductInternalId);
            LoadProduct loadProduct = LoadProduct.Create(product, editableLoadItem, productAvailability, _editableLoadItemLoadedCollection);
            HookEvent(loadProduct);
            _loadProducts[_productIds[i]] = loadProduct;
        }

        /// <summary>
        /// List.IndexOf gives -1 when the product's id is not listed.
        /// </summary>
        public int GetIndexPerProduct(LoadProduct loadProduct)
        {
            return _productIds.IndexOf(loadProduct.Product.BlProduct.ProductInternalId);
        }

        /// <summary>
        /// A new id is added at the end of the order. For a known id, any previous object is
        /// unhooked before being replaced, so it stops raising NumberOfLoadProductsChanged. In both
        /// cases the new product is hooked.
        /// </summary>
        internal void AddProduct(LoadProduct product)
        {
            if (!_productIds.Contains(product.Product.BlProduct.ProductInternalId))
            {
                _productIds.Add(product.Product.BlProduct.ProductInternalId);
                _loadProducts.Add(product.Product.BlProduct.ProductInternalId, product);
            }
            else
            {
                if (_loadProducts[product.Product.BlProduct.ProductInternalId] != null)
                {
                    UnhookEvent(_loadProducts[product.Product.BlProduct.ProductInternalId]);
                }

                _loadProducts[product.Product.BlProduct.ProductInternalId] = product;
            }

            HookEvent(product);
        }

        /// <summary>
        /// Creates the LoadProduct only when the id is already listed and still holds a
        /// placeholder; otherwise nothing changes.
        /// </summary>
        internal async Task AddProductByBarcodeScannerAsync(BlProducts.Product product)
        {
            await CustomTaskScheduler.Schedule(() =>
            {
                InitLoadItesIfNeeded();
                LoadProduct loadProduct;
                if (_loadProducts.TryGetValue(product.ProductInternalId, out loadProduct) && loadProduct == null)
                {
                    AddProductToPresenter(_productIds.IndexOf(product.ProductInternalId));
                }
            });
        }

        internal void RemoveProduct(LoadProduct product)
        {
            _productIds.Remove(product.Product.BlProduct.ProductInternalId);
            _loadProducts.Remove(product.Product.BlProduct.ProductInternalId);
        }

        internal void Dispose()
        {
            UnhookEvents();
        }

        /// <summary>
        /// Expects at most one load item per product id, since Dictionary.Add throws on a repeated
        /// key.
        /// </summary>
        private void InitLoadItesIfNeeded()
        {
            if (_loadItems == null)
            {
                _loadItems = new Dictionary<int, BlWarehouses.EditableLoadItem>();
                foreach (var editableLoadItem in _editableLoadItemLoadedCollection)
                {
                    _loadItems.Add(editableLoadItem.Product.ProductInternalId, editableLoadItem);
                }
            }
        }

        /// <summary>
        /// Null when the product has no load item.
        /// </summary>
        private BlWarehouses.EditableLoadItem GetIEditableLoadItem(int productInternalId)
        {
            BlWarehouses.EditableLoadItem result = null;
            if (_loadItems.ContainsKey(productInternalId))
            {
                result = _loadItems[productInternalId];
            }

            return result;
        }

        private void UnhookEvents()
        {
            if (_loadProducts != null)
            {
                foreach (LoadProduct loadProduct in NotNullLoadProducts)
                {
                    loadProduct.IsToLoadChanged -= HandleOnIsToLoadChanged;
                }
            }
        }

        private void HookEvent(LoadProduct loadProduct)
        {
            loadProduct.IsToLoadChanged += HandleOnIsToLoadChanged;
        }

        private void UnhookEvent(LoadProduct loadProduct)
        {
            loadProduct.IsToLoadChanged -= HandleOnIsToLoadChanged;
        }

        /// <summary>
        /// The handler is attached only to LoadProduct instances, so the sender cast holds; nothing
        /// is done when no one subscribes.
        /// </summary>
        private void HandleOnIsToLoadChanged(object sender, EventArgs eventArgs)
        {
            if (NumberOfLoadProductsChanged != null)
            {
                LoadProduct loadProduct = (LoadProduct)sender;
                NumberOfLoadProductsChanged(this, loadProduct);
            }
        }

        /// <summary>
        /// A repeated id in the list makes Dictionary.Add throw here.
        /// </summary>
        private void InitProductsDictionary()
        {
            foreach (int productId in _productIds)
            {
                _loadProducts.Add(productId, null);
            }
        }
    }
}
