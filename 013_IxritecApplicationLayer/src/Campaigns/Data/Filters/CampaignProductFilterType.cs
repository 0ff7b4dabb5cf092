/*
 * Product filter kinds for campaigns: orderable products or orderable condition products.
 */
namespace Ixritec.ApplicationLayer.Campaigns.Data.Filters
{
    public enum CampaignProductFilterType
    {
        OrderableProducts,
        OrderableConditionProducts
    }
}
