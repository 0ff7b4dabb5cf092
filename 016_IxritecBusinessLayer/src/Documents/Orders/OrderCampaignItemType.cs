/*
 * Order item type for products that belong to a campaign product group. It always reports
 * CampaignProduct and is read-only. It exposes the campaign, a campaign name and the product group
 * passed in.
 */
using System;
using Ixritec.BusinessLayer.Campaigns;

namespace Ixritec.BusinessLayer.Documents.Orders
{
    public class OrderCampaignItemType : OrderItemType
    {
        private readonly Campaign _campaign;
        private readonly CampaignProductGroup _campaignProductGroup;

        /// <summary>
        /// All three values are stored unchanged, and the name is not taken from the campaign.
        /// </summary>
        internal OrderCampaignItemType(Campaign campaign, string campaignName, CampaignProductGroup campaignProductGroup )
        {
            _campaign = campaign;
            CampaignName = campaignName;
            _campaignProductGroup = campaignProductGroup;
        }

        public override OrderItemTypeType Type => OrderItemTypeType.CampaignProduct;

        public override bool IsReadOnly => true;

        public string CampaignName { get; }

        public Campaign Campaign
        {
            get { return _campaign; }
        }

        public CampaignProductGroup CampaignProductGroup
        {
            get { return _campaignProductGroup; }
        }
    }
}
