/*
 * Builds a flag straight from the product's IsNewProduct property. The result is independent of
 * customer and sales team and depends only on the business product, and the colour string comes
 * from the configured flag entry.
 */
using Ixritec.ApplicationLayer.Monitorings.Configurations.Xml;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.SalesTeams;

namespace Ixritec.ApplicationLayer.Monitorings.Configurations.ProductFlags
{
    internal class NewProductType : ProductFlagsType
    {
        internal NewProductType()
            : base("NewProduct")
        { }

        internal override MonitoringProductBuiltInFlag GetProductFlag(
            HistoricalMonitoringProduct monitoringProduct,
            Customer customer, 
            SalesTeam salesTeam, 
            ProductFlagsXmlData productFlagsXmlData)
        {
            return new MonitoringProductBuiltInFlag(
                BuiltInProductFlagType.NewProduct,
                monitoringProduct.BlProduct.IsNewProduct,
                productFlagsXmlData.Color);
        }
    }
}
