/*
 * Builds a flag that is active when the product's data for the given sales team marks it as a
 * promo, so promo status can differ between teams. The colour comes from the configured flag
 * entry.
 */
using Ixritec.ApplicationLayer.Monitorings.Configurations.Xml;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.SalesTeams;

namespace Ixritec.ApplicationLayer.Monitorings.Configurations.ProductFlags
{
    internal class PromoProductType : ProductFlagsType
    {
        internal PromoProductType()
            : base("PromoProduct")
        { }

        internal override MonitoringProductBuiltInFlag GetProductFlag(
            HistoricalMonitoringProduct monitoringProduct,
            Customer customer, 
            SalesTeam salesTeam,
            ProductFlagsXmlData productFlagsXmlData)
        {
            var productSTData = monitoringProduct.BlProduct.GetSTData(salesTeam);
            return new MonitoringProductBuiltInFlag(
                BuiltInProductFlagType.PromoProduct,
                productSTData.IsPromo,
                productFlagsXmlData.Color);
        }
    }
}
