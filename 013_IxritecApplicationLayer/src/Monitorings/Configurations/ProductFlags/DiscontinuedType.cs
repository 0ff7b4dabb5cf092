/*
 * Builds a flag that mirrors the product's IsDiscontinued property. Customer and sales team play
 * no part, so one product yields the same active state for every customer, and the colour comes
 * from the configured flag entry.
 */
using Ixritec.ApplicationLayer.Monitorings.Configurations.Xml;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.SalesTeams;

namespace Ixritec.ApplicationLayer.Monitorings.Configurations.ProductFlags
{
    internal class DiscontinuedType : ProductFlagsType
    {
        internal DiscontinuedType()
            : base("Discontinued")
        { }

        internal override MonitoringProductBuiltInFlag GetProductFlag(
            HistoricalMonitoringProduct monitoringProduct,
            Customer customer,
            SalesTeam salesTeam,
            ProductFlagsXmlData productFlagsXmlData)
        {
            return new MonitoringProductBuiltInFlag(
                BuiltInProductFlagType.Discontinued,
                monitoringProduct.BlProduct.IsDiscontinued,
                productFlagsXmlData.Color);
        }
    }
}
