/*
 * Registers the name ComboProduct. GetFilter returns a new ComboProductProductFilter on every call
 * and ignores the parameter, customer and sales teams.
 */
using Ixritec.ApplicationLayer.Products.Filters;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Products;
using Ixritec.BusinessLayer.SalesTeams;
using System.Collections.Generic;

namespace Ixritec.ApplicationLayer.Products.Configurations.ProductFilters
{
    internal class ComboProductProductFilterType : ConfigurationProductFilterType
    {
        internal ComboProductProductFilterType() : base("ComboProduct") { }

        internal override ProductFilter GetFilter(string filterParameter, Customer customer,
            IEnumerable<SalesTeam> salesTeams)
        {
            return new ComboProductProductFilter();
        }
    }
}
