/*
 * Registers the name CustomerListing and builds a CustomerListingProductFilter from the customer
 * and sales teams; the filter parameter is ignored.
 */
using Ixritec.ApplicationLayer.Products.Filters;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.SalesTeams;
using System.Collections.Generic;

namespace Ixritec.ApplicationLayer.Products.Configurations.ProductFilters
{
    internal class ListingProductFilterType : ConfigurationProductFilterType
    {
        internal ListingProductFilterType() : base("CustomerListing") { }

        internal override ProductFilter GetFilter(string filterParameter, Customer customer,
            IEnumerable<SalesTeam> salesTeams)
        {
            ProductFilter filter = null;

            // With a null customer no filter is built, and GetFilter returns null.
            if (customer != null)
            {
                filter = new CustomerListingProductFilter(customer, salesTeams);
            }

            return filter;
        }
    }
}
