/*
 * Campaign filter kinds; CustomerGroup is value 0 and the default.
 */
namespace Ixritec.ApplicationLayer.Campaigns.Data.Filters
{
    public enum CampaignFilterType
    {
        CustomerGroup,
        TimePeriodAndCampaignPeriod,
        CampaignType
    }
}
