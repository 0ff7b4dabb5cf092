using System;
using System.Threading.Tasks;

namespace Ixritec.ApplicationLayer.Documents.Orders
{
    public class RejectedOrderProductItem : OrderProductItemBase
    {
        /// <summary>
        /// Editable rejected line: passes the identifier updater and inventory check, and both
        /// flags as true.
        /// </summary>
        internal RejectedOrderProductItem(BusinessLayer.Documents.Orders.OrderProduct orderProduct, EditableOrderDraft editableOrderDraft, EditableRejectedOrderItem editableOrderItem, Func<Func<(string, string)>, Task> updateIdentifier, Func<OrderProductItemBase, bool> checkIsInventoryEditingEnabledAction)
            : base(orderProduct, editableOrderDraft, editableOrderItem, updateIdentifier, checkIsInventoryEditingEnabledAction, true, true)
        { }

        public override OrderProductItemType ItemType
        {
            get { return OrderProductItemType.Rejected; }
        }

        /// <summary>
        /// The quantity rejected on the line, shown instead of the ordered quantity.
        /// </summary>
        public decimal? RejectedQuantity
        {
            get { return ((EditableRejectedOrderItem)EditableOrderItem).RejectedQuantity; }
        }
    }
}
