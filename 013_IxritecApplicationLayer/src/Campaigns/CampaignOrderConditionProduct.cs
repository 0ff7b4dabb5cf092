/*
 * Abstract base for campaign condition products inside an order draft; it forwards every
 * constructor argument unchanged and leaves subclasses to decide whether the item is read-only.
 */
using Ixritec.ApplicationLayer.Documents.Orders;

namespace Ixritec.ApplicationLayer.Campaigns
{
    public abstract class CampaignOrderConditionProduct : CampaignConditionProduct
    {
        public abstract bool IsReadOnly { get; }

        internal CampaignOrderConditionProduct(EditableOrderDraft editableOrderDraft, Ixritec.BusinessLayer.Campaigns.CampaignConditionProduct campaignConditionProduct, string unitName, CampaignType campaignType) : base (editableOrderDraft, campaignConditionProduct, unitName, campaignType) { }
    }
}
