/*
 * Campaign fulfillment usage across all groups (0) or one group (1).
 */
namespace Ixritec.BusinessLayer.Campaigns
{
    public enum CampaignFulfillmentUsageType
    {
        AllGroups = 0,
        OneGroup = 1
    }
}
