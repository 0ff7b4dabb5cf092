/*
 * Builds a flag that is active when the product's sales-team data reports it on the customer's
 * minimum must list. The flag is coloured from the configured flag entry.
 */
using Ixritec.ApplicationLayer.Monitorings.Configurations.Xml;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.SalesTeams;

namespace Ixritec.ApplicationLayer.Monitorings.Configurations.ProductFlags
{
    internal class AssignedToMMLType : ProductFlagsType
    {
        internal AssignedToMMLType()
            : base("AssignedToMML")
        { }

        internal override MonitoringProductBuiltInFlag GetProductFlag(
            HistoricalMonitoringProduct monitoringProduct,
            Customer customer,
            SalesTeam salesTeam,
            ProductFlagsXmlData productFlagsXmlData)
        {
            // The must-list check runs on the sales-team view of the product, not on the product
            // itself.
            var productSTData = monitoringProduct.BlProduct.GetSTData(salesTeam);
            return new MonitoringProductBuiltInFlag(
                BuiltInProductFlagType.PowerProduct,
                productSTData.CheckIfIsOnCustomerMinimumMustList(customer),
                productFlagsXmlData.Color);
        }
    }
}
