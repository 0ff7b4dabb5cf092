/*
 * Registers the name PowerProducts and builds a PowerProductsFilter from the customer and sales
 * teams; the filter parameter is not used.
 */
using Ixritec.ApplicationLayer.Products.Filters;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.SalesTeams;
using System.Collections.Generic;

namespace Ixritec.ApplicationLayer.Products.Configurations.ProductFilters
{
    internal class PowerProductFilterType : ConfigurationProductFilterType
    {
        internal PowerProductFilterType() : base("PowerProducts") { }

        internal override ProductFilter GetFilter(string filterParameter, Customer customer,
            IEnumerable<SalesTeam> salesTeams)
        {
            ProductFilter filter = null;

            // A null customer skips construction, so this kind yields null instead of a filter.
            if (customer != null)
            {
                filter = new PowerProductsFilter(customer, salesTeams);
            }

            return filter;
        }
    }
}
