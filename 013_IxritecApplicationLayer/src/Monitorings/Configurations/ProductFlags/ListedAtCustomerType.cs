/*
 * Builds a flag that is active when the product is listed at the given customer. The check is made
 * against an array holding only the caller's sales team, and the colour comes from the entry.
 */
using Ixritec.ApplicationLayer.Monitorings.Configurations.Xml;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.SalesTeams;

namespace Ixritec.ApplicationLayer.Monitorings.Configurations.ProductFlags
{
    internal class ListedAtCustomerType : ProductFlagsType
    {
        internal ListedAtCustomerType()
            : base("ListedAtCustomer")
        { }

        internal override MonitoringProductBuiltInFlag GetProductFlag(
            HistoricalMonitoringProduct monitoringProduct,
            Customer customer, 
            SalesTeam salesTeam, 
            ProductFlagsXmlData productFlagsXmlData)
        {
            // Wrapping salesTeam in a one-element array restricts the listing check to that single
            // team.
            return new MonitoringProductBuiltInFlag(
                BuiltInProductFlagType.ListedAtCustomer,
                monitoringProduct.BlProduct.CheckIfIsListedAtCustomer(customer, new SalesTeam[] { salesTeam }),
                productFlagsXmlData.Color);
        }
    }
}
