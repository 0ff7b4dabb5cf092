/*
 * Builds a flag that is active when the product counts as new in listing for the customer. The
 * check is confined to the caller's sales team through a one-element array, and the colour is
 * taken from the flag entry.
 */
using Ixritec.ApplicationLayer.Monitorings.Configurations.Xml;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.SalesTeams;

namespace Ixritec.ApplicationLayer.Monitorings.Configurations.ProductFlags
{
    internal class NewInListingType : ProductFlagsType
    {
        internal NewInListingType()
            : base("NewInListing")
        { }

        internal override MonitoringProductBuiltInFlag GetProductFlag(
            HistoricalMonitoringProduct monitoringProduct,
            Customer customer, 
            SalesTeam salesTeam, 
            ProductFlagsXmlData productFlagsXmlData)
        {
            return new MonitoringProductBuiltInFlag(
                BuiltInProductFlagType.NewInListing,
                monitoringProduct.BlProduct.CheckIfIsNewInListing(customer, new SalesTeam[] { salesTeam }),
                productFlagsXmlData.Color);
        }
    }
}
