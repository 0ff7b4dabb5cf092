/*
 * Order item type for products that belong to a campaign condition. It always reports
 * CampaignConditionProduct and is read-only. It carries the campaign, a campaign name and the
 * condition group given at construction.
 */
using Ixritec.BusinessLayer.Campaigns;

namespace Ixritec.BusinessLayer.Documents.Orders
{
    public class OrderCampaignConditionItemType : OrderItemType
    {
        private readonly Campaign _campaign;
        private readonly CampaignConditionGroup _campaignConditionGroup;

        /// <summary>
        /// The name is stored separately from the campaign and is not derived from it.
        /// </summary>
        internal OrderCampaignConditionItemType(Campaign campaign, string campaignName,
            CampaignConditionGroup campaignConditionGroup)
        {
            _campaign = campaign;
            CampaignName = campaignName;
            _campaignConditionGroup = campaignConditionGroup;
        }

        public override OrderItemTypeType Type => OrderItemTypeType.CampaignConditionProduct;

        public override bool IsReadOnly => true;

        public string CampaignName { get; }

        public Campaign Campaign
        {
            get { return _campaign; }
        }

        public CampaignConditionGroup CampaignConditionGroup
        {
            get { return _campaignConditionGroup; }
        }
    }
}
