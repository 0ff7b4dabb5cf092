/*
 * Builds a flag that mirrors the product's IsOutOfStock property. Neither customer nor sales team
 * affects the result, and the configured entry supplies the colour text that the base flag parses.
 */
using Ixritec.ApplicationLayer.Monitorings.Configurations.Xml;
using Ixritec.BusinessLayer.SalesTeams;
using Ixritec.BusinessLayer.Customers;

namespace Ixritec.ApplicationLayer.Monitorings.Configurations.ProductFlags
{
    internal class OutOfStockType : ProductFlagsType
    {
        internal OutOfStockType()
            : base("OutOfStock")
        { }

        internal override MonitoringProductBuiltInFlag GetProductFlag(
            HistoricalMonitoringProduct monitoringProduct,
            Customer customer, 
            SalesTeam salesTeam,
            ProductFlagsXmlData productFlagsXmlData)
        {
            return new MonitoringProductBuiltInFlag(
                BuiltInProductFlagType.OutOfStock,
                monitoringProduct.BlProduct.IsOutOfStock,
                productFlagsXmlData.Color);
        }
    }
}
