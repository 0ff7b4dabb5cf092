/*
 * Immutable pair of a product's internal id and an optional order item id, which is null when the
 * constructor argument is omitted.
 */
using Ixritec.ApplicationLayer.Core;

namespace Ixritec.ApplicationLayer.Documents.Orders
{
    /// <summary>
    /// Get the internal OrderProduct key
    /// </summary>
    internal struct OrderProductsKey
    {
        internal OrderProductsKey(int productInternalId, int? orderItemInternalId = null)
        {
            ProductInternalId = productInternalId;
            OrderItemInternalId = orderItemInternalId;
        }
        public int ProductInternalId { get; }
        public int? OrderItemInternalId { get; }
    }
}
