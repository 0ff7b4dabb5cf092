/*
 * Turns a business-layer order item type into a display category and a label for an editable order
 * draft. The constructor keeps the subtype that matches the item's kind. Later calls read from
 * that subtype: StandardType from the standard one, and GetCampaignAsync from a campaign one.
 * GetCampaignAsync builds the Campaign once, assigns its colour type, and reuses it on later
 * calls.
 */
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Campaigns;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.ColorPalettes;
using Ixritec.BusinessLayer.Documents.Orders;

namespace Ixritec.ApplicationLayer.Documents.Orders
{
    public class OrderItemTypeValue
    {
        private readonly EditableOrderDraft _editableOrderDraft;
        private readonly OrderStandardItemType _orderItemType;
        private readonly OrderCampaignConditionItemType _orderCampaignConditionItemType;
        private readonly OrderCampaignItemType _orderCampaignItemType;
        /// <summary>
        /// Stays null until GetCampaignAsync finds a campaign.
        /// </summary>
        private Campaign _campaign;

        internal OrderItemTypeValue(BusinessLayer.Documents.Orders.OrderItemType orderItemType, EditableOrderDraft editableOrderDraft, bool isRejected)
        {
            _editableOrderDraft = editableOrderDraft;

            // A missing item type counts as standard. No subtype is kept and Value stays null.
            if (orderItemType == null)
            {
                Type = isRejected ? OrderItemType.Rejected : OrderItemType.Standard;
                return;
            }

            // Rejection only overrides the reported Type. The subtype and Value are still taken
            // from the item, so a rejected campaign item can still reach its campaign. A kind not
            // listed here leaves Type at its default and Value null.
            switch (orderItemType.Type)
            {
                case OrderItemTypeType.Standard:
                    Type = isRejected ? OrderItemType.Rejected : OrderItemType.Standard;
                    _orderItemType = (OrderStandardItemType)orderItemType;
                    BusinessLayer.Codelists.CodelistItem bl = _orderItemType.Value;
                    // A standard item without a codelist value gets a null Value.
                    Value = bl?.Value;
                    break;
                case OrderItemTypeType.CampaignProduct:
                    Type = isRejected ? OrderItemType.Rejected : OrderItemType.Campaign;
                    _orderCampaignItemType = (OrderCampaignItemType)orderItemType;
                    Value = _orderCampaignItemType.CampaignName;
                    break;
                case OrderItemTypeType.CampaignConditionProduct:
                    Type = isRejected ? OrderItemType.Rejected : OrderItemType.CampaignCondition;
                    _orderCampaignConditionItemType = (OrderCampaignConditionItemType)orderItemType;
                    Value = _orderCampaignConditionItemType.CampaignName;
                    break;
            }
        }

        public OrderItemType Type { get; }
        
        public string Value { get; }

        internal CodelistItem StandardType
        {
            get
            {
                // Returns null for any non-standard or missing item type, and for a standard type
                // with no value. Otherwise it builds a new CodelistItem on each access.
                if(_orderItemType == null) return null;
                if (_orderItemType.Value == null) return null;
                return new CodelistItem(_orderItemType.Value);
            }
        }

        internal async Task<Campaign> GetCampaignAsync()
        {
            // A campaign that was looked up and found null is not remembered, so a later call
            // searches again.
            if (_campaign == null)
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    // The condition subtype is checked first. Only campaign and campaign-condition
                    // items have a subtype here, so this precondition matters: for other items the
                    // second branch dereferences a null field.
                    var orderItemType = _orderCampaignConditionItemType != null  ? _orderCampaignConditionItemType.Campaign  : _orderCampaignItemType.Campaign;

                    if (orderItemType != null)
                    {
                        // The draft may be null. The customer is then passed as null, and so is
                        // the draft itself.
                        _campaign = new Campaign(orderItemType, _editableOrderDraft, _editableOrderDraft?.GetCustomer());
                        _campaign.ColorType = CampaignColorManager.Instance.GetCampaignColorType(_campaign);
                    }
                });
            }

            return _campaign;
        }
    }
}
