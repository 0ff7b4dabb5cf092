/*
 * Builds a flag that is active when the product's data for the given sales team marks it
 * highlighted. The same product can therefore be flagged for one team and not for another, and the
 * colour comes from the flag entry.
 */
using Ixritec.ApplicationLayer.Monitorings.Configurations.Xml;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.SalesTeams;

namespace Ixritec.ApplicationLayer.Monitorings.Configurations.ProductFlags
{
    internal class HighlightedType : ProductFlagsType
    {
        internal HighlightedType()
            : base("Highlighted")
        { }

        internal override MonitoringProductBuiltInFlag GetProductFlag(
            HistoricalMonitoringProduct monitoringProduct, 
            Customer customer, 
            SalesTeam salesTeam, 
            ProductFlagsXmlData productFlagsXmlData)
        {
            var productSTData = monitoringProduct.BlProduct.GetSTData(salesTeam);
            return new MonitoringProductBuiltInFlag(
                BuiltInProductFlagType.Highlighted,
                productSTData.IsHighlighted,
                productFlagsXmlData.Color);

        }
    }
}
