/*
 * Keeps one process-wide basket of product items for a customer activity, persists them through a
 * repository, and can link them to an order draft. SetActivityContextAsync must run before the
 * add, remove, commit and revert methods, which throw until items are loaded. It prunes
 * unavailable products, updates stored packages, loads the items and hooks their change events.
 * Adds and deletes hook or unhook those handlers, write through the repository and raise the Added
 * or Removed events. Item changes are forwarded as BasketItemDataChanged on the UI context. An
 * incoming batch can be split into good, conflicting and error items for an
 * AddingProductBasketsProcessor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.BookingSheets.Order;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Documents.Orders;
using Ixritec.ApplicationLayer.Products;
using Product = Ixritec.ApplicationLayer.Products.Product;

namespace Ixritec.ApplicationLayer.Core.ProductBasket
{
    /// <summary>Encapsulates product basket.</summary>
    public class ProductBasket
    {
        /// <summary>The singleton instance.</summary>
        private static ProductBasket _instance;
        /// <summary>The repository which stores the items.</summary>
        private readonly ProductBasketRepository _repository;
        /// <summary>The activity context of the basket.</summary>
        private Activities.CustomerActivity _currentActivityContext;
        /// <summary>The internal list which contains the items.</summary>
        private List<ProductBasketItem> _items;
        /// <summary>The order draft context.</summary>
        private EditableOrderDraft _orderDraftContext;
        /// <summary>this object will be used to lock on the products while commit changing</summary>
        private object _syncKey;

        /// <summary>
        /// Reached only through Instance. _items stays null until an activity context is loaded,
        /// and that null is what marks the basket as not loaded.
        /// </summary>
        private ProductBasket()
        {
            _syncKey = new object();
            _repository = new ProductBasketRepository();
            Summary = new ProductBasketSummary(this);
        }
        /// <summary>Occurs when an item is added.</summary>
        public event EventHandler<CollectionItemAddEventArgs<ProductBasketItem>> ProductBasketItemAdded;
        /// <summary>Occurs when an item is removed.</summary>
        public event EventHandler<ProductBasketItem> ProductBasketItemRemoved;
        /// <summary>Occurs when basket item has changed.</summary>
        public event EventHandler BasketItemDataChanged;
        /// <summary>Gets  the singleton instance.</summary>
        public static ProductBasket Instance
        {
            get
            {
                // Created lazily on first access, with no lock around the creation.
                if (_instance == null)
                {
                    _instance = new ProductBasket();
                }

                return _instance;
            }
        }

        /// <summary>Gets the items.</summary>
        public IEnumerable<ProductBasketItem> Items
        {
            get
            {
                lock (_syncKey)
                {
                    IEnumerable<ProductBasketItem> items = _items;
                    // With an order draft, items are sorted by StatusToInt, so NotApplicable items
                    // (key 1) follow all others (key 0). OrderBy is stable, so equal keys keep
                    // insertion order. Without a draft, the list itself is returned.
                    if (_orderDraftContext != null)
                        items = _items.OrderBy(x => StatusToInt(x.OrderedStatus));

                    return items;
                }
            }
        }

        /// <summary>Gets the summary.</summary>
        public ProductBasketSummary Summary { get; }

        internal IEnumerable<int> ProductInternalIds
        {
            get
            {
                lock (_syncKey)
                {
                    // Yields the business-layer internal id of each item in list order. Select on
                    // an unloaded (null) list throws ArgumentNullException.
                    return _items.Select(x => x.Product.BlProduct.ProductInternalId);
                }
            }
        }

        // ========================================================================
        // public methods
        // ========================================================================
        /// <summary>Adds a <see cref="Product" /> to the the basket. Only valid after SetActivityContextAsync was called.</summary>
        /// <param name="product">The product.</param>
        public async Task<ProductBasketItem> AddProductAsync(Product product)
        {
            // Throws InvalidOperationException when no activity context is loaded.
            CheckIfIsLoadedAlready();

            // An item with an equal product is returned unchanged, so adding the same product
            // twice yields one item, no write and no event.
            var result = _items.FirstOrDefault(x => x.Product.Equals(product));
            if (result == null)
            {
                result = new ProductBasketItem(product, _currentActivityContext);
                // Handlers are hooked before the order context is set below, so changes raised
                // during that setup reach BasketItemDataChanged.
                result.OrderDataChanged += HandleOnOrderDataChanged;
                result.OrderStatusChanged += HandleOnOrderStatusChanged;
                _items.Add(result);

                if (_orderDraftContext != null)
                {
                    var isProduct = false;
                    // The availability check runs through CustomTaskScheduler. The item then gets
                    // the draft context with the flag set to true when the draft reports the
                    // product as unavailable.
                    await CustomTaskScheduler.Schedule(() => { isProduct = _orderDraftContext.BlOrderDraft.CheckProductIfAvailable(product.BlProduct); });
                    await result.SetOrderContextAsync(_orderDraftContext, !isProduct);
                }

                // Persisted before the Added event fires. The event index is the new last
                // position, e.g. 3 when this is the fourth item.
                await CommitChangesAsync();
                OnProductBasketItemAdded(new CollectionItemAddEventArgs<ProductBasketItem>(result, _items.Count - 1));
            }

            return result;
        }

        public AddingProductBasketsProcessor GetAddingProductBasketsProcessor(IEnumerable<IProductBasketItem> items)
        {
            // First stage moves items that cannot be added, or that lack a product, unit or
            // package, into the error group. The second stage splits the rest into free and
            // conflicting items. Nothing is added to the basket here.
            var splitedItems = GetGoodAndErrorItems(items);
            var splitedGoodItems = GetGoodAndConflictingItemsAsync(splitedItems.Item1);
            return new AddingProductBasketsProcessor(splitedGoodItems.Item1, splitedGoodItems.Item2, splitedItems.Item2);
        }

        /// <summary>Removes the product from the basket if existing.</summary>
        /// <param name="item">The product.</param>
        public async Task RemoveProductAsync(ProductBasketItem item)
        {
            ProductBasketItem itemToRemove;
            lock (_syncKey)
            {
                // Matched by product equality, so the argument may be a different instance from
                // the stored item.
                itemToRemove = _items.FirstOrDefault(x => x.Product.Equals(item.Product));
            }

            if (itemToRemove != null)
            {
                itemToRemove.OrderDataChanged -= HandleOnOrderDataChanged;
                itemToRemove.OrderStatusChanged -= HandleOnOrderStatusChanged;

                var needToDelete = new List<ProductBasketItem> { itemToRemove };
                await CommitOnlyDeleteChangesAsync(needToDelete);
                // Raised only after the repository deletion completes. An item whose product is
                // not in the basket is ignored without an event.
                OnProductBasketItemRemoved(itemToRemove);
            }
        }

        // ========================================================================
        // internal methods
        // ========================================================================
        internal async Task<ProductBasketItem> AddProductAsync(IProductBasketItem productItem)
        {
            CheckIfIsLoadedAlready();

            // Throws InvalidOperationException when the item reports CanAddToBasket as false.
            ChceckIfProductCanBeAddToBasket(productItem);

            ProductBasketItem result = null;
            var toDelete = new List<ProductBasketItem>();
            // Example: the basket holds P without a quantity and the incoming P has quantity 2 and
            // a package, so the old entry is queued for deletion and replaced. If the incoming P
            // lacks a quantity or package while P is present, null is returned and nothing
            // changes.
            foreach (var item in _items)
            {
                if (item.Product.Equals(productItem.Product))
                {
                    if (!item.Quantity.HasValue || item.Package == null)
                    {
                        if (productItem.ProductBasketItemQuantity.HasValue && productItem.ProductBasketItemPackage != null)
                        {
                            item.OrderDataChanged -= HandleOnOrderDataChanged;
                            item.OrderStatusChanged -= HandleOnOrderStatusChanged;
                            toDelete.Add(item);
                            continue;
                        }
                    }
                }

                if (item.Product.Equals(productItem.Product) && (!productItem.ProductBasketItemQuantity.HasValue || productItem.ProductBasketItemPackage == null))
                {
                    // result is still null here, so callers receive null and no event is raised.
                    return result;
                }
            }

            if (toDelete.Count > 0)
            {
                // The deletion is committed before the duplicate check below, so replaced entries
                // no longer count as present.
                await CommitOnlyDeleteChangesAsync(toDelete);
            }

            // Throws when the basket still holds the product with both a quantity and a package,
            // and the incoming item has both as well.
            CheckIfContainsProductAlready(productItem.Product);

            result = new ProductBasketItem(productItem.Product, productItem.ProductBasketItemPackage, productItem.ProductBasketItemQuantity, _currentActivityContext);
            result.OrderDataChanged += HandleOnOrderDataChanged;
            result.OrderStatusChanged += HandleOnOrderStatusChanged;
            _items.Add(result);

            if (_orderDraftContext != null)
            {
                var isProduct = false;
                await CustomTaskScheduler.Schedule(() => { isProduct = _orderDraftContext.BlOrderDraft.CheckProductIfAvailable(productItem.Product.BlProduct); });
                await result.SetOrderContextAsync(_orderDraftContext, !isProduct);
            }

            // Unlike the public overload, the Added event fires here before CommitChangesAsync
            // runs.
            OnProductBasketItemAdded(new CollectionItemAddEventArgs<ProductBasketItem>(result, _items.Count - 1));
            await CommitChangesAsync();
            return result;
        }

        internal async Task<ProductBasketItem> AddProductsAndRemoveExistingDuplicatesIfNeededAsync(IProductBasketItem item)
        {
            // Every entry for the product is removed, whatever its quantity or package.
            // AddProductAsync then finds no match and creates a fresh item.
            ChceckIfProductCanBeAddToBasket(item);

            var toDelete = new List<ProductBasketItem>();
            foreach (var basketItem in _items)
            {
                if (basketItem.Product.Equals(item.Product))
                {
                    basketItem.OrderDataChanged -= HandleOnOrderDataChanged;
                    basketItem.OrderStatusChanged -= HandleOnOrderStatusChanged;
                    toDelete.Add(basketItem);
                }
            }

            // Deletion waits until the loop ends, because removing from _items during the foreach
            // would break the enumerator.
            if (toDelete.Count > 0)
            {
                await CommitOnlyDeleteChangesAsync(toDelete);
            }

            return await AddProductAsync(item);
        }

        private Tuple<List<IProductBasketItem>, IEnumerable<IProductBasketItem>> GetGoodAndErrorItems(IEnumerable<IProductBasketItem> productBasketItems)
        {
            var goodItems = new List<IProductBasketItem>();
            var errorItems = new List<IProductBasketItem>();

            foreach (var item in productBasketItems)
            {
                // An item with CanAddToBasket false goes straight to errors. Incentive and
                // suggested booking sheet types are validated on Product and Unit. Any other item
                // is validated on Product and package. The first matching type test wins via
                // continue.
                if (item.CanAddToBasket)
                {
                    if (item is EditableIncentiveProduct editableIncentiveProduct)
                    {
                        if (editableIncentiveProduct.Product == null || editableIncentiveProduct.Unit == null)
                            errorItems.Add(editableIncentiveProduct);
                        else
                            goodItems.Add(editableIncentiveProduct);

                        continue;
                    }

                    if (item is ConfirmedSuggestedBookingSheetOrderProduct confirmedSuggestedBookingSheetOrderProduct)
                    {
                        if (confirmedSuggestedBookingSheetOrderProduct.Product == null || confirmedSuggestedBookingSheetOrderProduct.Unit == null)
                            errorItems.Add(confirmedSuggestedBookingSheetOrderProduct);
                        else
                            goodItems.Add(confirmedSuggestedBookingSheetOrderProduct);

                        continue;
                    }

                    if (item is SuggestedBookingSheetOrderProduct suggestedBookingSheetOrderProduct)
                    {
                        if (suggestedBookingSheetOrderProduct.Product == null || suggestedBookingSheetOrderProduct.Unit == null)
                            errorItems.Add(suggestedBookingSheetOrderProduct);
                        else
                            goodItems.Add(suggestedBookingSheetOrderProduct);

                        continue;
                    }

                    if (item.Product == null || item.ProductBasketItemPackage == null)
                        errorItems.Add(item);
                    else
                        goodItems.Add(item);
                }
                else
                {
                    errorItems.Add(item);
                }
            }

            // The good items are returned as a List because the conflict stage takes a List.
            return new Tuple<List<IProductBasketItem>, IEnumerable<IProductBasketItem>>(goodItems, errorItems);
        }

        private Tuple<IEnumerable<IProductBasketItem>, IEnumerable<ConflictingProductBasket>> GetGoodAndConflictingItemsAsync(List<IProductBasketItem> productsToAdd)
        {
            var goodProductBasketItems = new List<IProductBasketItem>();
            var conflictingProducts = new List<ConflictingProductBasket>();
            var checkedProducts = new List<Product>();

            foreach (var productBasketItem in productsToAdd)
            {
                // Each distinct product is handled once, at its first occurrence; List.Contains
                // compares with Equals.
                if (checkedProducts.Contains(productBasketItem.Product))
                    continue;

                var samePresalesProductsToAdd = productsToAdd.Where(x => productBasketItem.Product.Equals(x.Product)).ToList();
                // Example: the incoming items are P(1), P(2) and Q(3), and the basket holds Q with
                // quantity 5. The two P items form one conflict, whose existing item is null when
                // the basket has no P with a package and quantity. Q conflicts with the stored Q,
                // and no item is good.
                if (samePresalesProductsToAdd.Count > 1)
                {
                    var existingProduct = _items.FirstOrDefault(x => x.Product.Equals(productBasketItem.Product) && x.Package != null && x.Quantity.HasValue);
                    conflictingProducts.Add(new ConflictingProductBasket(samePresalesProductsToAdd, existingProduct));
                }
                else
                {
                    // A single incoming item conflicts only when both it and the stored item for
                    // that product carry a package and a quantity. Otherwise it is good.
                    var existingProduct = _items.FirstOrDefault(x =>
                        x.Product.Equals(productBasketItem.Product) && x.Package != null && x.Quantity.HasValue && productBasketItem.ProductBasketItemPackage != null &&
                        productBasketItem.ProductBasketItemQuantity.HasValue);
                    if (existingProduct != null)
                        conflictingProducts.Add(new ConflictingProductBasket(new List<IProductBasketItem> { productBasketItem }, existingProduct));
                    else
                        goodProductBasketItems.Add(productBasketItem);
                }

                checkedProducts.Add(productBasketItem.Product);
            }

            return new Tuple<IEnumerable<IProductBasketItem>, IEnumerable<ConflictingProductBasket>>(goodProductBasketItems, conflictingProducts);
        }

        internal async Task InitProductBasketAsync()
        {
            // Delegates table creation to the repository.
            await _repository.CreateTableAsync();
        }

        internal async Task SetOrderContext(EditableOrderDraft orderDraft)
        {
            // Skipped when an equal draft is already set. Each item gets the new draft context
            // before _orderDraftContext is replaced.
            if (_orderDraftContext == null || !_orderDraftContext.Equals(orderDraft))
            {
                foreach (var productBasketItem in Items)
                {
                    var isProduct = false;
                    await CustomTaskScheduler.Schedule(() => { isProduct = orderDraft.BlOrderDraft.CheckProductIfAvailable(productBasketItem.Product.BlProduct); });
                    await productBasketItem.SetOrderContextAsync(orderDraft, !isProduct);
                }

                _orderDraftContext = orderDraft;
                // Lets later changes to draft order items refresh the matching basket item.
                _orderDraftContext.OrderItemChanged += OrderDraftContextOnOrderItemChanged;
            }
        }

        internal async Task ClearActivityContextAsync(ClearActivityStatus status)
        {
            CheckIfIsLoadedAlready();

            // Only Finished deletes the activity's stored rows. Any other status keeps them, so a
            // later SetActivityContextAsync for that activity reloads them.
            if (status == ClearActivityStatus.Finished)
            {
                await _repository.DeleteAllProductBasketItemsFromActivity(_currentActivityContext);
            }

            DisposeItems();
            Dispose();
            // Nulling the list returns the basket to the unloaded state, so CheckIfIsLoadedAlready
            // throws until an activity is set again.
            _items = null;
            _currentActivityContext = null;
        }

        internal async Task CommitChangesAsync()
        {
            CheckIfIsLoadedAlready();

            // The full list is stored first. After that, items whose order context reports Ordered
            // are dropped from memory only.
            await _repository.StoreChangesAsync(Items);

            // Copied into a separate list, because removing from _items while enumerating the
            // Where query would throw.
            List<ProductBasketItem> needToDeleteItems = new List<ProductBasketItem>();
            needToDeleteItems.AddRange(_items.Where(x => x.HasOrderContext && x.OrderedStatus == OrderedStatus.Ordered));

            foreach (var item in needToDeleteItems)
            {
                item.OrderDataChanged -= HandleOnOrderDataChanged;
                item.OrderStatusChanged -= HandleOnOrderStatusChanged;
                item.InternalDispose();
                _items.Remove(item);
            }

            // Clears the draft context, so Items stops sorting and new adds skip order setup until
            // SetOrderContext is called again.
            Dispose();
        }

        internal async Task CommitOnlyDeleteChangesAsync(List<ProductBasketItem> needToDelete)
        {
            CheckIfIsLoadedAlready();

            var itemsToDelete = needToDelete;
            if (needToDelete != null && needToDelete.Count > 0)
            {
                List<ProductBasketItem> itemsToRemove;
                lock (_syncKey)
                {
                    // Only passed items that are still in the basket reach the repository delete.
                    // Every passed item is still unhooked, disposed and removed from the list
                    // below.
                    itemsToRemove = Items.Where(needToDelete.Contains).ToList();
                }
                await _repository.StoreOnlyDeleteChangesAsync(itemsToRemove);
            }

            foreach (var item in itemsToDelete)
            {
                item.OrderDataChanged -= HandleOnOrderDataChanged;
                item.OrderStatusChanged -= HandleOnOrderStatusChanged;
                item.InternalDispose();
                lock (_syncKey)
                {
                    _items.Remove(item);
                }
            }
        }

        internal async Task RevertChangesAsync()
        {
            CheckIfIsLoadedAlready();

            // In-memory items and the draft context are discarded, and the activity's stored items
            // are reloaded with fresh handlers. Edits that were never committed are lost.
            DisposeItems();
            Dispose();

            _items = await _repository.GetProductBasketItemsAsync(_currentActivityContext);
            foreach (var productBasketItem in _items)
            {
                productBasketItem.OrderDataChanged += HandleOnOrderDataChanged;
                productBasketItem.OrderStatusChanged += HandleOnOrderStatusChanged;
            }
        }

        internal async Task InitProductBasket(Activities.CustomerActivity customerActivity)
        {
            // Delegates per-activity initialisation to the repository.
            await _repository.InitProductBasket(customerActivity);
        }

        internal async Task SetActivityContextAsync(Activities.CustomerActivity activity)
        {
            // Reloads only when the activity differs by Equals; setting the same activity keeps
            // the current items and draft.
            if (_currentActivityContext == null || !_currentActivityContext.Equals(activity))
            {
                DisposeItems();
                Dispose();

                _currentActivityContext = activity;
                // Storage is pruned and package data updated before loading, so the loaded list
                // already reflects both.
                await DeleteUnavailableProductsIfNecessaryAsync();
                await UpdateProductWithoutProductPackageAsync();
                _items = await _repository.GetProductBasketItemsAsync(activity);

                foreach (var productBasketItem in _items)
                {
                    productBasketItem.OrderDataChanged += HandleOnOrderDataChanged;
                    productBasketItem.OrderStatusChanged += HandleOnOrderStatusChanged;
                }
            }
        }

        private async Task DeleteUnavailableProductsIfNecessaryAsync()
        {
            var productIdsFromBasket = await _repository.GetProductBasketItemIdsAsync();
            if (productIdsFromBasket != null && productIdsFromBasket.Any())
            {
                IEnumerable<int> productIds = null;
                await CustomTaskScheduler.Schedule(() =>
                {
                    var products = new BusinessLayer.Products.ProductCollection();
                    // LoadItems runs through CustomTaskScheduler and supplies the ids of the
                    // products currently available.
                    productIds = products.LoadItems();
                });

                // Example: stored ids {1,2,5} and loaded ids {1,2,3} delete only 5. Nothing is
                // loaded or deleted when the basket has no stored ids.
                await _repository.DeleteMultiple(productIdsFromBasket.Except(productIds));
            }
        }

        private async Task UpdateProductWithoutProductPackageAsync()
        {
            await _repository.UpdateProductPackagesAsync();
        }
        // ========================================================================
        // protected methods
        // ========================================================================

        protected virtual void OnProductBasketItemAdded(CollectionItemAddEventArgs<ProductBasketItem> e)
        {
            // Copying to a local keeps an unsubscribe between the null check and the call from
            // causing a null invocation.
            var handler = ProductBasketItemAdded;
            if (handler != null)
                handler(this, e);
        }

        protected virtual void OnProductBasketItemRemoved(ProductBasketItem itemRemoved)
        {
            var handler = ProductBasketItemRemoved;
            if (handler != null)
                handler(this, itemRemoved);
        }

        // ========================================================================
        // private methods
        // ========================================================================

        private async void OrderDraftContextOnOrderItemChanged(object sender, EditableOrderItem e)
        {
            // Ignored while the basket is unloaded. The item is matched by internal product id
            // rather than product equality, and its draft context is reset with the flag false.
            if (_items != null)
            {
                var orderItemProduct = await e.GetProductAsync();
                var productBasketItem = _items.FirstOrDefault(x => x.Product.BlProduct.ProductInternalId == orderItemProduct.BlProduct.ProductInternalId);
                if (productBasketItem != null)
                    await productBasketItem.SetOrderContextAsync(_orderDraftContext, false);
            }
        }

        private void CheckIfContainsProductAlready(Product product)
        {
            // Compares with Product.Equals, the same rule every add and remove path uses.
            if (_items.Any(x => x.Product.Equals(product)))
            {
                throw new System.InvalidOperationException("Basket already contains product.");
            }
        }

        /// <summary>Checks whether the product basket is loaded already and throw an exception if not.</summary>
        private void CheckIfIsLoadedAlready()
        {
            if (_items == null)
                throw new System.InvalidOperationException("Activity context must be set first");
        }

        private void Dispose()
        {
            // Detaches only the draft handler and forgets the draft; items and storage are
            // untouched.
            if (_orderDraftContext != null)
            {
                _orderDraftContext.OrderItemChanged -= OrderDraftContextOnOrderItemChanged;
            }

            _orderDraftContext = null;
        }

        private void DisposeItems()
        {
            // Unhooks and disposes each item but leaves the list in place, so callers must null or
            // replace _items afterwards.
            if (_items != null)
            {
                foreach (var item in _items)
                {
                    item.OrderDataChanged -= HandleOnOrderDataChanged;
                    item.OrderStatusChanged -= HandleOnOrderStatusChanged;
                    item.InternalDispose();
                }
            }
        }

        private void HandleOnOrderStatusChanged(object sender, EventArgs e)
        {
            // Status and data changes both raise BasketItemDataChanged, posted to the UI context
            // with the basket as sender and empty arguments, not the item.
            var handler = BasketItemDataChanged;
            if (handler != null)
                ApplicationSessionContext.Instance.PostInUiContext(() => handler(this, EventArgs.Empty));
        }

        private void HandleOnOrderDataChanged(object sender, EventArgs e)
        {
            var handler = BasketItemDataChanged;
            if (handler != null)
                ApplicationSessionContext.Instance.PostInUiContext(() => handler(this, EventArgs.Empty));
        }

        private int StatusToInt(OrderedStatus orderedStatus)
        {
            // Sort key for Items: NotApplicable maps to 1 and every other status to 0.
            return orderedStatus == OrderedStatus.NotApplicable ? 1 : 0;
        }

        private void ChceckIfProductCanBeAddToBasket(IProductBasketItem basketItem)
        {
            if (!basketItem.CanAddToBasket)
            {
                // Thrown without a message, and it guards both internal add paths.
                throw new InvalidOperationException();
            }
        }
    }
}
