/*
 * Campaign periods numbered 0 to 3, with Any as the last value.
 */
namespace Ixritec.BusinessLayer.Campaigns
{
    public enum CampaignPeriod
    {
        Planning = 0,
        WholesalerBuying = 1,
        InStore = 2,
        Any = 3
    }
}
