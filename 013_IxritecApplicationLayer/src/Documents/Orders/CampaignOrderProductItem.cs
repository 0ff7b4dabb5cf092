/*
 * Campaign form of an order product item whose ItemType is always Campaign. Its two constructors
 * differ only in what they pass to the base class: an update callback, an inventory check and
 * true, true in one, and nulls with false, false in the other.
 */
using System;
using System.Threading.Tasks;

namespace Ixritec.ApplicationLayer.Documents.Orders
{
    public class CampaignOrderProductItem : OrderProductItemBase
    {
        /// <summary>
        /// Takes a campaign order item and passes both callbacks and true for both flags.
        /// </summary>
        internal CampaignOrderProductItem(BusinessLayer.Documents.Orders.OrderProduct orderProduct, EditableOrderDraft editableOrderDraft, EditableCampaignOrderItem editableOrderItem, Func<Func<(string, string)>, Task> updateIdentifier, Func<OrderProductItemBase, bool> checkIsInventoryEditingEnabledAction)
            : base(orderProduct, editableOrderDraft, editableOrderItem, updateIdentifier, checkIsInventoryEditingEnabledAction, true, true)
        { }

        /// <summary>
        /// Accepts any EditableOrderItem but supplies no callbacks and false for both flags.
        /// </summary>
        internal CampaignOrderProductItem(BusinessLayer.Documents.Orders.OrderProduct orderProduct, EditableOrderDraft editableOrderDraft, EditableOrderItem editableOrderItem)
            : base(orderProduct, editableOrderDraft, editableOrderItem, null, null, false, false)
        { }

        public override OrderProductItemType ItemType
        {
            get { return OrderProductItemType.Campaign; }
        }
    }
}
