/*
 * Pages a list of product keys into order rows for a draft order. Each row is built once and
 * shared through the draft's OrderProductsCache, so other presenters reuse it. Subclasses decide
 * how a business-layer product becomes a row and how a key maps to an internal id. The base class
 * pages over the ordered keys when they are given and otherwise over all available keys. Each row
 * served is stored in a key-indexed dictionary seeded with null slots and tracked so its
 * IsOrderedChanged is forwarded as OrderedProductsChanged until Dispose unhooks it; a lock guards
 * that tracking and a semaphore guards dictionary writes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.BusinessLayer.Products;
using Ixritec.BusinessLayer.Documents.Orders;
using System.Threading;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Documents.Orders.Data;

namespace Ixritec.ApplicationLayer.Documents.Orders
{
    public abstract class OrderProductListPresenter : IDisposable
    {
        /// <summary>
        /// Null selects paging over _availableProducts; otherwise this list replaces it for Count,
        /// paging, index lookup and dictionary seeding.
        /// </summary>
        protected readonly List<string> _orderedProducts;
        protected readonly OrderProductCollection _loadedProductCollection;
        private readonly bool _isAnyFilterActive;
        protected readonly List<string> _availableProducts;
        protected readonly EditableOrderDraft _editableOrderDraft;
        /// <summary>
        /// Guards _createdProductsForDispose and _isDispose, so Dispose and AddItemToDispose cannot
        /// interleave.
        /// </summary>
        readonly object _createdObjectsLock = new object();
        /// <summary>
        /// Holds one entry per key of the paged list, null until that key's row is first loaded;
        /// the load methods treat a null value as a row new to this presenter.
        /// </summary>
        internal readonly CustomOrderedDictionary<string, OrderProduct> _orderProducts;

        /// <summary>
        /// Single-slot semaphore that serialises writes to _orderProducts; it is internal so code
        /// already holding it can call UpdateOrderProductsAsync with withLock false.
        /// </summary>
        internal readonly SemaphoreSlim LockUpdateOrderProducts = new SemaphoreSlim(1);
        /// <summary>
        /// Rows this presenter has hooked and still forwards events for; Dispose,
        /// RemoveItemFromDispose and both update methods read it.
        /// </summary>
        private readonly List<OrderProduct> _createdProductsForDispose;
        private bool _isDispose;

        protected OrderProductListPresenter(OrderProductCollection loadedProductCollection, EditableOrderDraft editableOrderDraft, bool isAnyFilterActive, List<string> orderedProducts, List<string> availableProducts)
        {
            _editableOrderDraft = editableOrderDraft;
            _availableProducts = availableProducts;
            _loadedProductCollection = loadedProductCollection;
            _isAnyFilterActive = isAnyFilterActive;
            // Intersect keeps the order of availableProducts and drops duplicates and keys that
            // are not available; e.g. available [A,B,C] and ordered [C,X,A] give [A,C].
            if (orderedProducts != null)
                _orderedProducts = availableProducts.Intersect(orderedProducts).ToList();
            else
                _orderedProducts = null;
            _orderProducts = new CustomOrderedDictionary<string, OrderProduct>();
            _createdProductsForDispose = new List<OrderProduct>();
            // Must run after _orderedProducts is set, because it seeds the dictionary from
            // whichever list is in use.
            InitProductsDictionary();
        }
        internal event EventHandler<IsOrderedChangedEventArgs> OrderedProductsChanged;

        protected bool IsDisposed
        {
            get
            {
                lock (_createdObjectsLock)
                    return _isDispose;
            }
        }

        internal abstract OrderProductListPresenterType Type { get; }

        /// <summary>
        /// Turns a business-layer product, loaded by internal id, into the row for the given key;
        /// the loaders then hook and cache the returned row.
        /// </summary>
        protected abstract Task<OrderProduct> GetOrderProductAsync(BusinessLayer.Documents.Orders.OrderProduct product, string key);

        protected abstract Task AddProductToAsync(Product product);

        protected abstract Task AddOrderProductToAsync(BusinessLayer.Documents.Orders.OrderProduct orderProduct);

        protected abstract int GetProductInternalId(string primaryKey);

        /// <summary>
        /// Called when a row is taken from the shared cache instead of being built, so a subclass
        /// can bring it up to date; the base does nothing.
        /// </summary>
        protected virtual Task RefreshItemAsync(OrderProduct orderProduct)
        {
            return Task.FromResult(0);
        }

        protected virtual void HookItemEvents(OrderProduct orderProduct)
        {
            orderProduct.IsOrderedChanged += HandleOrderProductIsOrderedChanged;
        }

        protected virtual void UnhookItemEvents(OrderProduct orderProduct)
        {
            orderProduct.IsOrderedChanged -= HandleOrderProductIsOrderedChanged;
        }

        /// <summary>
        /// Registers a row for unhooking on Dispose; once disposed, the row is unhooked at once
        /// instead, so a load that finishes after Dispose leaves no handler attached.
        /// </summary>
        protected void AddItemToDispose(OrderProduct orderProduct)
        {
            lock (_createdObjectsLock)
            {
                if (_isDispose)
                {
                    UnhookItemEvents(orderProduct);
                    return;
                }

                _createdProductsForDispose.Add(orderProduct);
            }
        }

        /// <summary>
        /// Stops tracking the row and detaches its handler, under the same lock as Dispose.
        /// </summary>
        protected void RemoveItemFromDispose(OrderProduct orderProduct)
        {
            lock (_createdObjectsLock)
            {
                _createdProductsForDispose.Remove(orderProduct);
                UnhookItemEvents(orderProduct);
            }
        }

        public bool IsAnyFilterActive
        {
            get
            {
                return _isAnyFilterActive;
            }
        }

        /// <summary>
        /// Counts the rows in the paged list: the ordered keys when present, otherwise the
        /// available keys.
        /// </summary>
        public int Count
        {
            get
            {
                if (_orderedProducts != null)
                    return _orderedProducts.Count;
                return _availableProducts.Count;
            }
        }

        internal CustomOrderedDictionary<string, OrderProduct> OrderProducts
        {
            get
            {
                return _orderProducts;
            }
        }


        /// <summary>
        /// Unhooks every tracked row but does not dispose the rows; they stay in the draft's
        /// OrderProductsCache, whose own Dispose disposes them.
        /// </summary>
        public void Dispose()
        {
            lock (_createdObjectsLock)
            {
                _isDispose = true;
                UnHookEvents();
            }
        }

        /// <summary>
        /// Returns the rows from startIndex, over the ordered list when there is one and otherwise
        /// over all available products. A disposed presenter returns an empty collection.
        /// </summary>
        public async Task<CollectionPresenter<OrderProduct>> GetProductCollectionAsync(int startIndex, int length)
        {
            var orderProducts = new List<OrderProduct>();

            if (!IsDisposed)
            {
                orderProducts = _orderedProducts != null
                    ? await GetLoadedOrderedProducts(startIndex, length)
                    : await GetLoadedProducts(startIndex, length);
            }

            return new CollectionPresenter<OrderProduct>(orderProducts);
        }

        /// <summary>
        /// Returns the position of the product's UniqueIdentifier in the active key list; First
        /// throws InvalidOperationException if the key is absent.
        /// </summary>
        public virtual int GetIndexPerProduct(OrderProduct product)
        {
            if (_orderedProducts == null)
                return _availableProducts.IndexOf(_availableProducts.First(x => x.Equals(product.UniqueIdentifier)));

            return _orderedProducts.IndexOf(_orderedProducts.First(x => x.Equals(product.UniqueIdentifier)));
        }

        internal async Task AddProductAsync(Product product)
        {
            await AddProductToAsync(product);
        }

        internal async Task AddOrderProductAsync(BusinessLayer.Documents.Orders.OrderProduct orderProduct)
        {
            await AddOrderProductToAsync(orderProduct);
        }

        private void UnHookEvents()
        {
            foreach (var item in _createdProductsForDispose)
                UnhookItemEvents(item);
            _createdProductsForDispose.Clear();
        }

        /// <summary>
        /// Copies the tracked rows under the lock so the events are raised outside it, and a
        /// concurrent add or dispose cannot change the list during the loop.
        /// </summary>
        internal void UpdateProductsAfterWholesalerChanged()
        {
            List<OrderProduct> listOfOrderProductsForDispose;
            lock (_createdObjectsLock)
                listOfOrderProductsForDispose = _createdProductsForDispose.ToList();
            foreach (OrderProduct item in listOfOrderProductsForDispose)
            {
                item.RaiseProductInformationChangedEvent();
                item.RaiseBasePriceLabelAndValueChangedEvent();
            }
        }

        /// <summary>
        /// Uses the same snapshot pattern as the wholesaler update, raising the price label event
        /// and the delivery-date notification on each row.
        /// </summary>
        internal void UpdateProductsAfterDeliveryDateChanged()
        {
            List<OrderProduct> listOfOrderProductsForDispose;
            lock (_createdObjectsLock)
                listOfOrderProductsForDispose = _createdProductsForDispose.ToList();
            foreach (OrderProduct item in listOfOrderProductsForDispose)
            {
                item.RaiseBasePriceLabelAndValueChangedEvent();
                item.OnDeliveryDateWasChanged();
            }
        }

        /// <summary>
        /// Reads keys by position; endIndex clamps the page, e.g. 10 keys with startIndex 8 and
        /// length 5 give indexes 8 and 9.
        /// </summary>
        protected async Task<List<OrderProduct>> GetLoadedProducts(int startIndex, int length)
        {
            var result = new List<OrderProduct>();

            int endIndex = Math.Min(_availableProducts.Count, startIndex + length);
            for (int i = startIndex; i < endIndex; i++)
            {
                OrderProduct product;
                // A key not yet in the draft's shared cache is built here: the business product is
                // fetched by internal id inside CustomTaskScheduler.Schedule, converted by the
                // subclass, hooked, and cached for other presenters.
                if (!_editableOrderDraft.OrderProductsCache.ContainsProduct(_availableProducts[i]))
                {
                    BusinessLayer.Documents.Orders.OrderProduct blOrderProduct = null;
                    await CustomTaskScheduler.Schedule(() =>
                    {
                        blOrderProduct = _loadedProductCollection.GetProductByInternalId(GetProductInternalId(_availableProducts[i]));
                    });
                    product = await GetOrderProductAsync(blOrderProduct, _availableProducts[i]);
                    HookItemEvents(product);
                    _editableOrderDraft.OrderProductsCache.AddProduct(product);
                }
                else
                {
                    product = _editableOrderDraft.OrderProductsCache.GetProduct(_availableProducts[i]);
                    // Unhooking before hooking keeps the handler attached once when a cached row,
                    // possibly already hooked by this presenter, is served again.
                    UnhookItemEvents(product);
                    HookItemEvents(product);
                    await RefreshItemAsync(product);
                }

                // Only the first time a key is served does this presenter store the row and track
                // it for Dispose; later pages find the slot filled.
                if (_orderProducts[_availableProducts[i]] == null)
                {
                    await UpdateOrderProductsAsync(_availableProducts[i], product);
                    AddItemToDispose(product);
                }

                result.Add(product);
            }

            return result;
        }

        /// <summary>
        /// Walks from startIndex to the end of the ordered keys, skipping keys absent from
        /// _orderProducts, and stops once length rows are collected; e.g. with 10 keys, startIndex
        /// 2 and length 3 it collects the rows at 2, 3 and 4 when all keys are present.
        /// </summary>
        protected async Task<List<OrderProduct>> GetLoadedOrderedProducts(int startIndex, int length)
        {
            List<OrderProduct> result = new List<OrderProduct>();
            for (int i = startIndex; i < _orderedProducts.Count; i++)
            {
                if (_orderProducts.ContainsKey(_orderedProducts[i]))
                {
                    OrderProduct product;
                    if (!_editableOrderDraft.OrderProductsCache.ContainsProduct(_orderedProducts[i]))
                    {
                        BusinessLayer.Documents.Orders.OrderProduct blOrderProduct = null;
                        await CustomTaskScheduler.Schedule(() =>
                        {
                            blOrderProduct = _loadedProductCollection.GetProductByInternalId(GetProductInternalId(_orderedProducts[i]));
                        });
                        product = await GetOrderProductAsync(blOrderProduct, _orderedProducts[i]);
                        HookItemEvents(product);
                        _editableOrderDraft.OrderProductsCache.AddProduct(product);
                    }
                    else
                    {
                        product = _editableOrderDraft.OrderProductsCache.GetProduct(_orderedProducts[i]);
                        UnhookItemEvents(product);
                        HookItemEvents(product);
                        await RefreshItemAsync(product);
                    }

                    if (_orderProducts[_orderedProducts[i]] == null)
                    {
                        await UpdateOrderProductsAsync(_orderedProducts[i], product);
                        AddItemToDispose(product);
                    }

                    result.Add(product);
                }

                // The limit is checked against rows collected, not keys visited, so skipped keys
                // make the walk read further.
                if (result.Count == length)
                {
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Re-raises a row's IsOrderedChanged with this presenter as sender.
        /// </summary>
        protected void HandleOrderProductIsOrderedChanged(object sender, IsOrderedChangedEventArgs e)
        {
            OrderedProductsChanged?.Invoke(this, e);
        }

        /// <summary>
        /// withLock false is for callers already holding LockUpdateOrderProducts; SemaphoreSlim is
        /// not reentrant, so waiting again would block. The release in finally runs only if this
        /// call took the semaphore.
        /// </summary>
        protected async Task UpdateOrderProductsAsync(string key, OrderProduct product, bool withLock = true)
        {
            if (withLock)
            {
                await LockUpdateOrderProducts.WaitAsync();
            }

            try
            {
                _orderProducts[key] = product;
            }
            finally
            {
                if (withLock)
                {
                    LockUpdateOrderProducts.Release();
                }
            }
        }

        /// <summary>
        /// Adds a null slot for each key of the active list, in list order, before any row is
        /// loaded.
        /// </summary>
        private void InitProductsDictionary()
        {
            foreach (string key in _orderedProducts ?? _availableProducts)
            {
                _orderProducts.Add(key, null);
            }
        }
    }
}
