/*
 * Specializes the order product list for the quick order screen, where one product can take
 * several rows, one for each of its order items. Row keys join the product internal id and an
 * optional order item internal id, and the key helpers split them back apart. The ordered and
 * available key lists decide which rows exist and in what order. Rows whose entry in
 * _orderProducts is still null are filled by AddOrderProductToAsync: it reuses the draft's cached
 * item or builds a new one wired to this presenter's rename and first-row callbacks. A row's key
 * is renamed under LockUpdateOrderProducts when its order item changes, and new rows come through
 * Copy, which makes the draft switch to the new presenter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Documents.Orders.Configurations.Fields;
using Ixritec.ApplicationLayer.Documents.Orders.Data;
using Ixritec.BusinessLayer.Documents.Orders;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.ApplicationLayer.Documents.Orders
{
    /// <summary>
    /// Product list of the quick order screen: one row per order item, keyed
    /// "{ProductInternalId}_{OrderItemInternalId}", or "{ProductInternalId}" for a product without
    /// an order item.
    /// </summary>
    public class QuickOrderProductListPresenter : OrderProductListPresenter
    {
        /// <summary>
        /// Keys are split at the first occurrence of this character.
        /// </summary>
        private const char KeySeparator = '_';

        private readonly OrderProductListPresenterType _type;

        internal QuickOrderProductListPresenter(OrderProductCollection loadedProductCollection, EditableOrderDraft editableOrderDraft, bool isAnyFilterActive, List<string> orderedProducts, List<string> availableProducts, OrderProductListPresenterType type)
            : base(loadedProductCollection, editableOrderDraft, isAnyFilterActive, orderedProducts, availableProducts)
        {
            _type = type;
        }

        internal override OrderProductListPresenterType Type => _type;

        /// <summary>
        /// Bulk edit of this list's rows; each bulk change returns a copy of the list with the rows
        /// it created.
        /// </summary>
        public OrderProductItemBulkEditPresenter CreateOrderProductItemBulkEditPresenter(IOrderItemFieldLabelFormatter formatter)
        {
            // Uses the ordered key list when there is one, otherwise the available keys.
            // CheckIsOrderProductItemFirst makes the same choice.
            return new OrderProductItemBulkEditPresenter(this, _editableOrderDraft, _orderedProducts ?? _availableProducts, _loadedProductCollection, formatter);
        }

        internal int? GetItemInternalIdFromUniqueIdentifier(string uniqueIdentifier)
        {
            var separatorIndex = uniqueIdentifier.IndexOf(KeySeparator);
            // Example: "15_7" gives 7 and "15" gives null. Text after the separator that is not an
            // integer makes int.Parse throw.
            return separatorIndex < 0 ? (int?)null : int.Parse(uniqueIdentifier.Substring(separatorIndex + 1));
        }

        internal int GetProductInternalIdFromUniqueIdentifier(string uniqueIdentifier)
        {
            return GetProductInternalId(uniqueIdentifier);
        }

        internal void RaiseOrderProductIsOrderedChangedEvent(IsOrderedChangedEventArgs e)
        {
            HandleOrderProductIsOrderedChanged(this, e);
        }

        /// <summary>
        /// A new presenter over the same products with the created rows added, each right after the
        /// last row of its product (or at the end when the product has no row yet). The draft takes
        /// it in place of this one.
        /// </summary>
        internal QuickOrderProductListPresenter Copy(List<string> createdOrderProductItemIds)
        {
            // The ordered list is copied only when it exists, so a null ordered list stays null in
            // the copy.
            var orderedProducts = _orderedProducts != null ? InsertKeys(_orderedProducts, createdOrderProductItemIds) : null;
            var availableProducts = InsertKeys(_availableProducts, createdOrderProductItemIds);
            var copy = new QuickOrderProductListPresenter(_loadedProductCollection, _editableOrderDraft, IsAnyFilterActive, orderedProducts, availableProducts, _type);
            // The copy is registered with the draft before it is returned, so later draft calls go
            // to the new presenter.
            _editableOrderDraft.ChangeCurrentProductsPresenter(copy);
            return copy;
        }

        /// <summary>
        /// Inventory is edited only on the first row of a product.
        /// </summary>
        internal bool CheckIsOrderProductItemFirst(OrderProductItemBase orderProductItem)
        {
            var productInternalId = GetProductInternalId(orderProductItem.UniqueIdentifier);
            // Example: with keys "15_3" and "15_8" in that order, only the row keyed "15_3" counts
            // as first for product 15.
            var firstKey = (_orderedProducts ?? _availableProducts).FirstOrDefault(x => GetProductInternalId(x) == productInternalId);
            return firstKey == orderProductItem.UniqueIdentifier;
        }

        /// <summary>
        /// Recomputes a row's identifier (it changes when the row's order item is created or
        /// removed) and moves the row to the new key at the same position.
        /// </summary>
        internal async Task UpdateProductIdentifierAsync(Func<(string OldValue, string NewValue)> updateIdentifier)
        {
            // The lock keeps the rename from interleaving with other holders of
            // LockUpdateOrderProducts, such as callers of AddOrderProductToAsync.
            await LockUpdateOrderProducts.WaitAsync();
            try
            {
                // The callback runs inside the lock, so both identifiers are worked out against a
                // key set that cannot change in the meantime.
                var (oldValue, newValue) = updateIdentifier();
                // Nothing changes when the key is the same or the old key is not in
                // _orderProducts; in that case the key lists are left untouched as well.
                if (oldValue != newValue && _orderProducts.ContainsKey(oldValue))
                {
                    // A key missing from a list is left alone there; the other list is still
                    // updated.
                    ReplaceKey(_availableProducts, oldValue, newValue);
                    if (_orderedProducts != null)
                    {
                        ReplaceKey(_orderedProducts, oldValue, newValue);
                    }

                    // The index is taken before the removal, so Insert puts the row back at the
                    // same position under its new key and the screen order is kept.
                    var index = _orderProducts.Keys.ToList().IndexOf(oldValue);
                    var product = _orderProducts[oldValue];
                    _orderProducts.Remove(oldValue);
                    _orderProducts.Insert(index, newValue, product);
                }
            }
            finally
            {
                LockUpdateOrderProducts.Release();
            }
        }

        protected override async Task<OrderProduct> GetOrderProductAsync(BusinessLayer.Documents.Orders.OrderProduct product, string key)
        {
            EditableOrderItem editableOrderItem = null;
            // A key without an order item part gives a row with no editable order item.
            var orderItemInternalId = GetItemInternalIdFromUniqueIdentifier(key);
            if (orderItemInternalId.HasValue)
            {
                // When the id is not among the product's current order items, editableOrderItem
                // stays null here as well.
                var orderItems = await _editableOrderDraft.GetActualOrderItemsForProductAsync(product);
                editableOrderItem = orderItems.FirstOrDefault(x => x.OrderItemInternalId == orderItemInternalId.Value);
            }

            // UpdateProductIdentifierAsync and CheckIsOrderProductItemFirst are handed to the item
            // so that it can rename its own key and ask whether it is the product's first row.
            return OrderProductItemBase.Create(product, _editableOrderDraft, editableOrderItem, UpdateProductIdentifierAsync, CheckIsOrderProductItemFirst);
        }

        protected override int GetProductInternalId(string primaryKey)
        {
            var separatorIndex = primaryKey.IndexOf(KeySeparator);
            // Example: both "15_7" and "15" give 15. A non-numeric product part makes int.Parse
            // throw.
            return int.Parse(separatorIndex < 0 ? primaryKey : primaryKey.Substring(0, separatorIndex));
        }

        protected override Task RefreshItemAsync(OrderProduct orderProduct)
        {
            return ((OrderProductItemBase)orderProduct).RefreshAsync(this);
        }

        protected override async Task AddProductToAsync(Product product)
        {
            BusinessLayer.Documents.Orders.OrderProduct orderProduct = null;
            // The lookup runs through CustomTaskScheduler and is awaited before its result is
            // passed on.
            await CustomTaskScheduler.Schedule(() => { orderProduct = _loadedProductCollection.GetProductByInternalId(product.ProductInternalId); });
            await AddOrderProductToAsync(orderProduct);
        }

        /// <summary>
        /// Fills every not yet loaded row of the product. The caller holds LockUpdateOrderProducts.
        /// </summary>
        protected override async Task AddOrderProductToAsync(BusinessLayer.Documents.Orders.OrderProduct orderProduct)
        {
            // Selects every key of this product whose entry is still null. ToList takes a snapshot
            // before the loop updates those entries.
            var keys = _orderProducts.Keys.Where(x => GetProductInternalId(x) == orderProduct.ProductInternalId && _orderProducts[x] == null).ToList();
            foreach (var key in keys)
            {
                // Items are cached in the draft by key, so presenters that share the draft reuse
                // the same item for a row.
                var product = _editableOrderDraft.OrderProductsCache.ContainsProduct(key) ? _editableOrderDraft.OrderProductsCache.GetProduct(key) : null;
                if (product == null)
                {
                    product = await GetOrderProductAsync(orderProduct, key);
                    _editableOrderDraft.OrderProductsCache.AddProduct(product);
                }

                // Unhooking first keeps a reused item from receiving this presenter's event
                // handlers twice.
                UnhookItemEvents(product);
                HookItemEvents(product);
                await UpdateOrderProductsAsync(key, product, false);
                // The item is handed to the presenter's dispose tracking only after it has been
                // put into the list.
                AddItemToDispose(product);
            }
        }

        private List<string> InsertKeys(List<string> keys, List<string> insertedKeys)
        {
            var result = keys.ToList();
            // Keys already in the original list are skipped, so a created id that is already shown
            // is not added again.
            foreach (var insertedKey in insertedKeys.Where(x => !keys.Contains(x)))
            {
                var productInternalId = GetProductInternalId(insertedKey);
                var lastIndex = result.FindLastIndex(x => GetProductInternalId(x) == productInternalId);
                // Example: for the keys "15_3", "20", "15_8", an inserted "15_9" goes to index 3,
                // right after "15_8", while an inserted "30_1" goes to the end.
                result.Insert(lastIndex < 0 ? result.Count : lastIndex + 1, insertedKey);
            }

            return result;
        }

        private static void ReplaceKey(List<string> keys, string oldValue, string newValue)
        {
            // A key that is not in the list is ignored.
            var index = keys.IndexOf(oldValue);
            if (index >= 0)
            {
                keys[index] = newValue;
            }
        }
    }
}
