/*
 * Builds a flag that is active when the product is listed at a default wholesaler resolved for the
 * customer and sales team. That wholesaler is the customer's preferred one for the team if set,
 * otherwise the first global wholesaler loaded through CustomerCollection. With neither, the flag
 * stays inactive.
 */
using Ixritec.ApplicationLayer.Monitorings.Configurations.Xml;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.SalesTeams;

namespace Ixritec.ApplicationLayer.Monitorings.Configurations.ProductFlags
{
    internal class ListedAtWholesalerType : ProductFlagsType
    {
        internal ListedAtWholesalerType()
            : base("ListedAtWholesaler")
        { }

        internal override MonitoringProductBuiltInFlag GetProductFlag(
            HistoricalMonitoringProduct monitoringProduct, 
            Customer customer, 
            SalesTeam salesTeam, 
            ProductFlagsXmlData productFlagsXmlData)
        {
            // Starts inactive so that a customer with no resolvable wholesaler still gets a flag
            // rather than null.
            var monitoringProductBuiltInFlag = new MonitoringProductBuiltInFlag(
                BuiltInProductFlagType.ListedAtWholesaler, 
                false, 
                productFlagsXmlData.Color);

            var defaultWholesaler = this.GetDefaultWholesaler(customer, salesTeam);

            if (defaultWholesaler != null)
            {
                // The listing check is limited to the caller's sales team through a one-element
                // array.
                monitoringProductBuiltInFlag = new MonitoringProductBuiltInFlag(
                    BuiltInProductFlagType.ListedAtWholesaler, 
                    monitoringProduct.BlProduct.CheckIfIsListedAtWholesaler(defaultWholesaler, new SalesTeam[] { salesTeam }), 
                    productFlagsXmlData.Color);
            }

            return monitoringProductBuiltInFlag;
        }

        internal Customer GetDefaultWholesaler(Customer customer, SalesTeam salesTeam)
        {
            var defaultWholesaler = this.GetPreferredWholesalerForCustomerST(customer, salesTeam);

            // This fallback runs when no preferred wholesaler exists. Each such call reloads the
            // global wholesaler list, and the first loaded entry wins.
            if (defaultWholesaler == null)
            {
                CustomerCollection globalWholesalerList = new CustomerCollection();
                CustomerCollectionFilterBuilder builder = new CustomerCollectionFilterBuilder();
                builder.FilterCustomersWhereCustomerIsGlobalWholesaler();
                globalWholesalerList.LoadItems(builder);
                if (globalWholesalerList.Count > 0)
                {
                    defaultWholesaler = globalWholesalerList.GetCustomer(0);
                }
            }

            return defaultWholesaler;
        }

        /// <summary>
        /// Returns null when the customer's sales-team data has no preferred wholesaler, which
        /// sends GetDefaultWholesaler to the global fallback.
        /// </summary>
        private Customer GetPreferredWholesalerForCustomerST(Customer customer, SalesTeam salesTeam)
        {
            var customerTemplateST = customer.GetSTData(salesTeam);
            return customerTemplateST.PreferredWholesaler;
        }
    }
}
