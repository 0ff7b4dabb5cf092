/*
 * Builds a flag that is active when the product belongs to a campaign valid for the customer in
 * its planning period. It is evaluated for the session's current user and coloured from the flag
 * entry.
 */
using Ixritec.ApplicationLayer.Monitorings.Configurations.Xml;
using Ixritec.BusinessLayer.Campaigns;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.SalesTeams;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.ApplicationLayer.Monitorings.Configurations.ProductFlags
{
    internal class CampaignProductPlanningPeriod : ProductFlagsType
    {
        internal CampaignProductPlanningPeriod()
            : base("CampaignProduct-PlanningPeriod")
        { }

        internal override MonitoringProductBuiltInFlag GetProductFlag(
            HistoricalMonitoringProduct monitoringProduct,
            Customer customer, 
            SalesTeam salesTeam, 
            ProductFlagsXmlData productFlagsXmlData)
        {
            // The campaign check depends on ApplicationSessionContext having a current user, so
            // this cannot run before the session user is set.
            return new MonitoringProductBuiltInFlag(
                BuiltInProductFlagType.CampaignProductPlanningPeriod,
                monitoringProduct.BlProduct.CheckIfIsInValidCampaignForCustomer(CampaignPeriod.Planning, customer, ApplicationSessionContext.Instance.CurrentUser.BlUser),
                productFlagsXmlData.Color);
        }
    }
}
