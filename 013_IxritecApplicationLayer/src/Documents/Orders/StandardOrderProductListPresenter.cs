/*
 * Presents the standard order product list, where each row's key is the product internal id
 * written as a decimal string. Rows start as null placeholders in the base dictionary and are
 * filled on demand. AddProductToAsync looks the business product up on the task scheduler and then
 * fills its row. Filling reuses the draft's shared product cache when it can, so each product is
 * built at most once per draft.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.BusinessLayer.Documents.Orders;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.ApplicationLayer.Documents.Orders
{
    /// <summary>
    /// Product list of the standard order screen: one row per product, keyed by the product
    /// internal id, showing the product's order items aggregated.
    /// </summary>
    public class StandardOrderProductListPresenter : OrderProductListPresenter
    {
        /// <summary>
        /// The presenter type given at construction, reported unchanged by Type.
        /// </summary>
        private readonly OrderProductListPresenterType _type;

        internal StandardOrderProductListPresenter(OrderProductCollection loadedProductCollection, EditableOrderDraft editableOrderDraft, bool isAnyFilterActive, List<string> orderedProducts, List<string> availableProducts, OrderProductListPresenterType type)
            : base(loadedProductCollection, editableOrderDraft, isAnyFilterActive, orderedProducts, availableProducts)
        {
            _type = type;
        }

        internal override OrderProductListPresenterType Type => _type;

        /// <summary>
        /// Builds the row synchronously, so the returned task is already completed; the aggregated
        /// view merges all of the product's order items into one row.
        /// </summary>
        protected override Task<OrderProduct> GetOrderProductAsync(BusinessLayer.Documents.Orders.OrderProduct product, string key)
        {
            return Task.FromResult<OrderProduct>(new OrderProductAggregated(product, _editableOrderDraft));
        }

        /// <summary>
        /// Throws on a key that is not an integer. This holds because AddOrderProductToAsync only
        /// creates keys from ProductInternalId.ToString().
        /// </summary>
        protected override int GetProductInternalId(string primaryKey)
        {
            return int.Parse(primaryKey);
        }

        protected override async Task AddProductToAsync(Product product)
        {
            BusinessLayer.Documents.Orders.OrderProduct orderProduct = null;
            await CustomTaskScheduler.Schedule(() => { orderProduct = _loadedProductCollection.GetProductByInternalId(product.ProductInternalId); });
            await AddOrderProductToAsync(orderProduct);
        }

        /// <summary>
        /// Fills the not yet loaded row of the product. The caller holds LockUpdateOrderProducts.
        /// </summary>
        protected override async Task AddOrderProductToAsync(BusinessLayer.Documents.Orders.OrderProduct orderProduct)
        {
            var key = orderProduct.ProductInternalId.ToString();
            // Only a key that is present but still null is filled. A missing key or a loaded row
            // is left untouched, so repeated calls do no extra work.
            if (_orderProducts.ContainsKey(key) && _orderProducts[key] == null)
            {
                var product = _editableOrderDraft.OrderProductsCache.ContainsProduct(key) ? _editableOrderDraft.OrderProductsCache.GetProduct(key) : null;
                if (product == null)
                {
                    product = await GetOrderProductAsync(orderProduct, key);
                    _editableOrderDraft.OrderProductsCache.AddProduct(product);
                }

                // Unhooking before hooking attaches the handlers once, even when a cached product
                // already has them.
                UnhookItemEvents(product);
                HookItemEvents(product);
                await UpdateOrderProductsAsync(key, product, false);
                AddItemToDispose(product);
            }
        }
    }
}
