/*
 * Registers the name Highlighted. GetFilter builds a HighlightedProductFilter from the sales teams
 * alone, so it is created even without a customer; the parameter is ignored.
 */
using Ixritec.ApplicationLayer.Products.Filters;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.SalesTeams;
using System.Collections.Generic;

namespace Ixritec.ApplicationLayer.Products.Configurations.ProductFilters
{
    internal class HighlightedProductFilterType : ConfigurationProductFilterType
    {
        internal HighlightedProductFilterType() : base("Highlighted") { }

        internal override ProductFilter GetFilter(string filterParameter, Customer customer,
            IEnumerable<SalesTeam> salesTeams)
        {
            return new HighlightedProductFilter(salesTeams);
        }
    }
}
