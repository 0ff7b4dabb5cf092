/*
 * Keeps one OrderProduct per UniqueIdentifier for a draft order, so presenters share rows instead
 * of building them again; it owns the rows, disposing them on removal and on its own Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixritec.ApplicationLayer.Documents.Orders
{
    /// <summary>
    /// <para>
    /// Cache for all products that are loaded.
    /// </para>
    /// <para>
    /// Record are added to the cache from all presenters which derived from OrderProductListPresenter.
    /// </para>
    /// </summary>
    internal class OrderProductsCache : IDisposable
    {
        private readonly Dictionary<string, OrderProduct> _orderProducts;

        internal OrderProductsCache()
        {
            _orderProducts = new Dictionary<string, OrderProduct>();
        }

        /// <summary>
        /// The first row stored for an identifier wins; later adds with the same identifier are
        /// ignored and the caller's object is not stored.
        /// </summary>
        internal void AddProduct(OrderProduct orderProduct)
        {
            if (!_orderProducts.ContainsKey(orderProduct.UniqueIdentifier))
                _orderProducts.Add(orderProduct.UniqueIdentifier, orderProduct);
        }

        /// <summary>
        /// Disposes the cached row itself, which may be a different object from the argument when
        /// only the identifier matches.
        /// </summary>
        internal void RemoveProduct(OrderProduct orderProduct)
        {
            if (_orderProducts.ContainsKey(orderProduct.UniqueIdentifier))
            {
                _orderProducts[orderProduct.UniqueIdentifier].Dispose();
                _orderProducts.Remove(orderProduct.UniqueIdentifier);
            }
        }

        /// <summary>
        /// Returns null when the id is not cached.
        /// </summary>
        internal OrderProduct GetProduct(string id)
        {
            OrderProduct orderProduct = null;
            if (_orderProducts.ContainsKey(id))
            {
                orderProduct = _orderProducts[id];
            }
            return orderProduct;
        }

        internal bool ContainsProduct(string id)
        {
            return _orderProducts.ContainsKey(id);
        }

        /// <summary>
        /// Re-keys the entry without changing the row's UniqueIdentifier; a missing oldId does
        /// nothing, and Dictionary.Add throws ArgumentException if newId is already a key.
        /// </summary>
        internal void UpdateProductIdentifier(string oldId, string newId)
        {
            if (ContainsProduct(oldId))
            {
                var orderProduct = _orderProducts[oldId];
                _orderProducts.Remove(oldId);

                _orderProducts.Add(newId, orderProduct);
            }
        }

        /// <summary>
        /// Releases the Product Cache and clear cached products
        /// </summary>
        public void Dispose()
        {
            // Disposes every cached row before clearing, including rows that presenters still
            // hold.
            foreach (var orderProduct in _orderProducts.Values)
            {
                orderProduct.Dispose();
            }

            _orderProducts.Clear();
        }
    }
}
