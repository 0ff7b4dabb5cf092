/*
 * Pairs an order item id with an optional product id; the Equals overload matches on product only.
 */
namespace Ixritec.BusinessLayer.Infrastructure.Database.PrimaryKeys
{
    public struct EditableOrderItemPrimaryKey
    {
        internal EditableOrderItemPrimaryKey(int orderItemInternalId, int productInternalId) : this() { OrderItemInternalId = orderItemInternalId; ProductInternalId = productInternalId; }

        public int OrderItemInternalId { get; set; }
        internal int? ProductInternalId { get; set; }

        /// <summary>
        /// Compares only ProductInternalId; a null product never equals any int, and this does not
        /// override object.Equals.
        /// </summary>
        public bool Equals(int productInternalId) { return productInternalId.Equals(ProductInternalId); }
    }
}
