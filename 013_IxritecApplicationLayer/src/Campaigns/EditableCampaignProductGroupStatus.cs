/*
 * Editability of a campaign product group, including total or group limit exceeded.
 */
namespace Ixritec.ApplicationLayer.Campaigns
{
    public enum EditableCampaignProductGroupStatus
    {
        Available,
        Unavailable,
        TotalLimitExceeded,
        GroupLimitExceeded
    }
}
