/*
 * Builds a flag that is active when the product is in a valid campaign for the customer in any
 * period. The check is made for the session's current user, and the colour comes from the flag
 * entry.
 */
using Ixritec.ApplicationLayer.Monitorings.Configurations.Xml;
using Ixritec.BusinessLayer.Campaigns;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.SalesTeams;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.ApplicationLayer.Monitorings.Configurations.ProductFlags
{
    internal class CampaignProductAnyPeriod : ProductFlagsType
    {
        internal CampaignProductAnyPeriod()
            : base("CampaignProduct-AnyPeriod")
        { }

        internal override MonitoringProductBuiltInFlag GetProductFlag(
            HistoricalMonitoringProduct monitoringProduct,
            Customer customer,
            SalesTeam salesTeam,
            ProductFlagsXmlData productFlagsXmlData)
        {
            // The current user is read from the session singleton, so a user must be set before
            // flags are built.
            return new MonitoringProductBuiltInFlag(
                BuiltInProductFlagType.CampaignProductAnyPeriod,
                monitoringProduct.BlProduct.CheckIfIsInValidCampaignForCustomer(CampaignPeriod.Any, customer, ApplicationSessionContext.Instance.CurrentUser.BlUser),
                productFlagsXmlData.Color);
        }
    }
}
