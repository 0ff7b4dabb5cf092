/*
 * Presents the unload editor's product rows as a paged list keyed by product internal id. The id
 * list fixes row order, and the dictionary holds one slot per id that stays null until the row is
 * first needed. AddProductToPresenter then builds an UnloadProduct from the loaded product, its
 * availability and any existing editable unload item. Work that creates rows runs on
 * CustomTaskScheduler, matching UnloadProduct.Create's scheduler marking. Each created row's
 * IsToUnloadChanged is relayed as NumberOfUnloadProductsChanged, Dispose removes those handlers,
 * and AddProduct and RemoveProduct keep the id list and dictionary in step.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.BusinessLayer.Warehouses;
using Product = Ixritec.BusinessLayer.Products.Product;

namespace Ixritec.ApplicationLayer.Warehouses
{
    public class UnloadProductListPresenter
    {
        private readonly BusinessLayer.Products.ProductCollection _productLoadedCollection;
        private readonly EditableUnloadItemCollection _editableunloadItemLoadedCollection;
        private readonly BusinessLayer.Warehouses.ProductAvailabilityCollection _productAvailabilityLoadedCollection;
        private readonly System.Collections.Generic.Dictionary<int, UnloadProduct> _unloadProducts;
        private readonly System.Collections.Generic.List<int> _productIds;
        /// <summary>
        /// Lookup from product internal id to the existing editable unload item; it is built once
        /// from the collection as it stands at first use, so later changes to the collection do not
        /// appear in it.
        /// </summary>
        private System.Collections.Generic.Dictionary<int, EditableUnloadItem> _loadItems;

        /// <summary>
        /// Leaves the three source collections null; only the empty id list and the empty cache
        /// exist.
        /// </summary>
        internal UnloadProductListPresenter()
        {
            _productIds = new System.Collections.Generic.List<int>();
            _unloadProducts = new System.Collections.Generic.Dictionary<int, UnloadProduct>();
        }

        internal UnloadProductListPresenter(BusinessLayer.Products.ProductCollection productLoadedCollection, EditableUnloadItemCollection editableunloadItemLoadedCollection, BusinessLayer.Warehouses.ProductAvailabilityCollection productAvailabilityLoadedCollection, System.Collections.Generic.List<int> productIds)
        {
            _productLoadedCollection = productLoadedCollection;
            _productIds = productIds;
            _editableunloadItemLoadedCollection = editableunloadItemLoadedCollection;
            _productAvailabilityLoadedCollection = productAvailabilityLoadedCollection;
            _unloadProducts = new System.Collections.Generic.Dictionary<int, UnloadProduct>();
            
            // Gives every id an empty slot, so later lookups by id always find a key.
            InitProductsDictionary();
        }


        /// <summary>
        /// Raised with the affected row whenever a row starts or stops being unloaded.
        /// </summary>
        internal event EventHandler<UnloadProduct> NumberOfUnloadProductsChanged;

        /// <summary>
        /// Size of full update collection
        /// </summary>
        public int Count => _productIds.Count;

        internal System.Collections.Generic.Dictionary<int, UnloadProduct> UnloadUnloadProducts => _unloadProducts;

        /// <summary>
        /// A new list on each read, so callers iterate a snapshot of the rows already built and
        /// skip ids that have no row yet.
        /// </summary>
        private System.Collections.Generic.List<UnloadProduct> NotNullUnloadProducts => _unloadProducts.Values.Where(x => x != null).ToList();

        public async Task<CollectionPresenter<UnloadProduct>> GetProductsAsync(int startIndex, int length)
        {
            var unloadProducts = new System.Collections.Generic.List<UnloadProduct>();
            await CustomTaskScheduler.Schedule(() =>
            {
                // The id-to-item lookup is built once on first use, inside the scheduler,
                // before any row needs it.
                InitLoadItesIfNeeded();
                unloadProducts = GetAvailableProducts(startIndex, length);
            });

            return new CollectionPresenter<UnloadProduct>(unloadProducts);
        }

        private System.Collections.Generic.List<UnloadProduct> GetAvailableProducts(int startIndex, int length)
        {
            var resultCollection = new System.Collections.Generic.List<UnloadProduct>();
            // Bounded by both the page end and the id count: 30 ids, start 25 and length 10 give
            // rows 25 to 29.
            for (int i = startIndex; i < (startIndex + length) && i < _productIds.Count; ++i)
            {
                if (_unloadProducts[_productIds[i]] == null)
                {
                    AddProductToPresenter(i);
                }
               
                resultCollection.Add(_unloadProducts[_productIds[i]]);
            }

            return resultCollection;
        }

        private void AddProductToPresenter(int i)
        {
            // Builds and stores the row for position i; editableUnloadItem is null when the
            // product has no existing unload item, and the handler is attached before the row is
            // stored.
            var product = _productLoadedCollection.GetProductByInternalId(_productIds[i]);
            var availability = _productAvailabilityLoadedCollection.GetProductAvailability(product.ProductInternalId);
            var editableUnloadItem = GetIEditableLoadItem(product.ProductInternalId);
            var unloadProduct = UnloadProduct.Create(product, editableUnloadItem, availability, _editableunloadItemLoadedCollection);
            HookEvent(unloadProduct);
            _unloadProducts[_productIds[i]] = unloadProduct;
        }

        public int GetIndexPerProduct(UnloadProduct loadProduct)
        {
            // Returns -1 when the row's product is not in the id list.
            return _productIds.IndexOf(loadProduct.Product.BlProduct.ProductInternalId);
        }

        internal void AddProduct(UnloadProduct product)
        {
            // A new id is appended to the end of the row order.
            if (!_productIds.Contains(product.Product.BlProduct.ProductInternalId))
            {
                _productIds.Add(product.Product.BlProduct.ProductInternalId);
                _unloadProducts.Add(product.Product.BlProduct.ProductInternalId, product);
            }
            else
            {
                if (_unloadProducts[product.Product.BlProduct.ProductInternalId] != null)
                {
                    // For a known id, the old row's handler is removed first, so a replaced row no
                    // longer reaches NumberOfUnloadProductsChanged.
                    UnhookEvent(_unloadProducts[product.Product.BlProduct.ProductInternalId]);
                }

                _unloadProducts[product.Product.BlProduct.ProductInternalId] = product;
            }

            // The handler is attached in both branches.
            HookEvent(product);
        }

        internal void RemoveProduct(UnloadProduct product)
        {
            // Removes the id from the order and the slot from the cache together, keeping both in
            // step.
            _productIds.Remove(product.Product.BlProduct.ProductInternalId);
            _unloadProducts.Remove(product.Product.BlProduct.ProductInternalId);
        }

        internal void SetQuantityToAvailableQuantityOfStockIfNeededToAllProducts()
        {
            // Only rows already built are clamped; ids that have no row yet are skipped.
            foreach (var product in NotNullUnloadProducts)
            {
                product.SetQuantityToAvailableQuantityOfStockIfNeeded();
            }
        }

        public async Task UnloadAllProductsAsync()
        {
            await CustomTaskScheduler.Schedule(() =>
            {
                // Every id gets a row first, so all products are set, not only those already
                // shown.
                for (int i = 0; i < Count; ++i)
                {
                    if (_unloadProducts[_productIds[i]] == null)
                    {
                        AddProductToPresenter(i);
                    }

                    // Requests the whole available stock, measured in default packages, then
                    // switches the row to its default package; with 30 available and a default
                    // package of 6, the row asks for 5 packages. A row without a default package
                    // throws InvalidOperationException here.
                    _unloadProducts[_productIds[i]].QuantityToUnloadInCurrentPackage = _unloadProducts[_productIds[i]].OriginalQuantitInDefaultPackage;
                    _unloadProducts[_productIds[i]].Package = _unloadProducts[_productIds[i]].DefaultPackage;
                }
            });
        }

        /// <summary>
        /// Only creates the row if the scanned product is in the id list; others are skipped.
        /// </summary>
        internal async Task AddProductByBarcodeScannerAsync(Product product)
        {
            await CustomTaskScheduler.Schedule(() =>
            {
                InitLoadItesIfNeeded();
                UnloadProduct unloadProduct;
                // TryGetValue filters out products that are not in the id list, and a row that
                // already exists is left as it is.
                if (_unloadProducts.TryGetValue(product.ProductInternalId, out unloadProduct) && unloadProduct == null)
                {
                    AddProductToPresenter(_productIds.IndexOf(product.ProductInternalId));
                }
            });
        }

        internal void Dispose()
        {
            UnhookEvents();
        }

        private void InitLoadItesIfNeeded()
        {
            if (_loadItems == null)
            {
                _loadItems = new System.Collections.Generic.Dictionary<int, EditableUnloadItem>();
                foreach (var item in _editableunloadItemLoadedCollection)
                {
                    // Dictionary.Add throws if two items share a product internal id.
                    _loadItems.Add(item.Product.ProductInternalId, item);
                }
            }
        }

        private EditableUnloadItem GetIEditableLoadItem(int productInternalId)
        {
            InitLoadItesIfNeeded();
            EditableUnloadItem item = null;
            // The result stays null when the product has no existing unload item.
            if (_loadItems.ContainsKey(productInternalId))
            {
                item = _loadItems[productInternalId];
            }

            return item;
        }

        private void UnhookEvents()
        {
            if (_unloadProducts != null)
            {
                // Only rows that were built had a handler attached.
                foreach (var product in NotNullUnloadProducts)
                {
                    product.IsToUnloadChanged -= HandleOnIsToUnLoadChanged;
                }
            }
        }

        private void HookEvent(UnloadProduct unloadProduct)
        {
            unloadProduct.IsToUnloadChanged += HandleOnIsToUnLoadChanged;
        }
        private void UnhookEvent(UnloadProduct unloadProduct)
        {
            unloadProduct.IsToUnloadChanged -= HandleOnIsToUnLoadChanged;
        }
        private void HandleOnIsToUnLoadChanged(object sender, EventArgs eventArgs)
        {
            if (NumberOfUnloadProductsChanged != null)
            {
                // The cast holds because this handler is attached only through HookEvent, which
                // takes an UnloadProduct.
                var unloadProduct = (UnloadProduct)sender;
                NumberOfUnloadProductsChanged(this, unloadProduct);
            }
        }

        private void InitProductsDictionary()
        {
            foreach (var prodId in _productIds)
            {
                // Dictionary.Add throws on a duplicate id in the list.
                _unloadProducts.Add(prodId,null);
            }
        }
    }
}
