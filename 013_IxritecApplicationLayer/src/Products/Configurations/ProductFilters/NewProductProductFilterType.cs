/*
 * Registers the name NewProduct. GetFilter returns a fresh NewProductProductFilter on each call,
 * whatever parameter, customer or sales teams are passed.
 */
using Ixritec.ApplicationLayer.Products.Filters;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Products;
using Ixritec.BusinessLayer.SalesTeams;
using System.Collections.Generic;

namespace Ixritec.ApplicationLayer.Products.Configurations.ProductFilters
{
    internal class NewProductProductFilterType : ConfigurationProductFilterType
    {
        internal NewProductProductFilterType() : base("NewProduct") { }

        internal override ProductFilter GetFilter(string filterParameter, Customer customer,
            IEnumerable<SalesTeam> salesTeams)
        {
            return new NewProductProductFilter();
        }
    }
}
