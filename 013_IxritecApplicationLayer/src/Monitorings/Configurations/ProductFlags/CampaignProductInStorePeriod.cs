/*
 * Builds a flag that is active when the product is in a valid campaign for the customer during the
 * in-store period. The check is made for the session's current user, with the colour from the
 * configured entry.
 */
using Ixritec.ApplicationLayer.Monitorings.Configurations.Xml;
using Ixritec.BusinessLayer.Campaigns;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.SalesTeams;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.ApplicationLayer.Monitorings.Configurations.ProductFlags
{
    internal class CampaignProductInStorePeriod : ProductFlagsType
    {
        internal CampaignProductInStorePeriod()
            : base("CampaignProduct-InStorePeriod")
        { }

        internal override MonitoringProductBuiltInFlag GetProductFlag(
            HistoricalMonitoringProduct monitoringProduct,
            Customer customer, 
            SalesTeam salesTeam, 
            ProductFlagsXmlData productFlagsXmlData)
        {
            // Only the period and the flag type differ from the other campaign flags, and a
            // session user must already exist.
            return new MonitoringProductBuiltInFlag(
                BuiltInProductFlagType.CampaignProductInStorePeriod,
                monitoringProduct.BlProduct.CheckIfIsInValidCampaignForCustomer(CampaignPeriod.InStore, customer, ApplicationSessionContext.Instance.CurrentUser.BlUser),
                productFlagsXmlData.Color);
        }
    }
}
