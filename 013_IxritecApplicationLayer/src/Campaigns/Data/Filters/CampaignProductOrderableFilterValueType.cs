/*
 * Orderable filter value: Orderable only or All; Orderable is the default.
 */
namespace Ixritec.ApplicationLayer.Campaigns.Data.Filters
{
    public enum CampaignProductOrderableFilterValueType
    {
        Orderable,
        All
    }
}
