/*
 * Builds a flag that is active when the product is in a campaign valid for the customer during the
 * wholesaler buying period. It is judged for the session's current user and uses the configured
 * colour.
 */
using Ixritec.ApplicationLayer.Monitorings.Configurations.Xml;
using Ixritec.BusinessLayer.Campaigns;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.SalesTeams;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.ApplicationLayer.Monitorings.Configurations.ProductFlags
{
    internal class CampaignProductWholesalerBuyingPeriod : ProductFlagsType
    {
        internal CampaignProductWholesalerBuyingPeriod()
            : base("CampaignProduct-WholesalerBuyingPeriod")
        { }

        internal override MonitoringProductBuiltInFlag GetProductFlag(
            HistoricalMonitoringProduct monitoringProduct,
            Customer customer,
            SalesTeam salesTeam,
            ProductFlagsXmlData productFlagsXmlData)
        {
            // The active state is a plain boolean from the business product. A null session user
            // throws here, before any flag is created.
            return new MonitoringProductBuiltInFlag(
                BuiltInProductFlagType.CampaignProductWholesalerBuyingPeriod,
                monitoringProduct.BlProduct.CheckIfIsInValidCampaignForCustomer(CampaignPeriod.WholesalerBuying, customer, ApplicationSessionContext.Instance.CurrentUser.BlUser),
                productFlagsXmlData.Color);
        }
    }
}
