/*
 * Internal product sources for initializing a monitoring; digital merchandising, group, campaign
 * and power sources each also have a listed variant, plus plain ListedProducts.
 */
namespace Ixritec.BusinessLayer.Monitorings
{
    internal enum MonitoringInitProductType
    {
        DigitalMerchandisingProducts,
        GroupProducts,
        CampaignProducts,
        DigitalMerchandisingListedProducts,
        GroupListedProducts,
        CampaignListedProducts,
        ListedProducts,
        PowerProducts,
        PowerListedProducts
    }
}
