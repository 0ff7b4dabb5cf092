using Ixritec.ApplicationLayer.Documents.Orders.Configurations;
using BlReadOnlyOrderItem = Ixritec.BusinessLayer.Documents.Orders.ReadOnlyOrderItem;

namespace Ixritec.ApplicationLayer.Documents.Orders
{
    /// <summary>
    /// A stored order item whose quantity was rejected; the stored quantity is the rejected one.
    /// </summary>
    public class ReadOnlyRejectedOrderItem : ReadOnlyOrderItem
    {
        internal ReadOnlyRejectedOrderItem(BlReadOnlyOrderItem readOnlyOrderItem, OrderConfiguration orderConfiguration)
            : base(readOnlyOrderItem, orderConfiguration)
        {
        }

        public decimal RejectedQuantity => BlIReadOnlyOrderItem.Quantity;
    }
}
