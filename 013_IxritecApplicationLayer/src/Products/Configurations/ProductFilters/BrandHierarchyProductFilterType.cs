/*
 * Turns the "BrandHierarchy" configuration entry into a brand hierarchy filter built from a
 * freshly loaded ProductBrandCollection. GetFilter ignores its filter parameter, customer and
 * sales teams.
 */
using Ixritec.ApplicationLayer.Products.Filters;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Products;
using Ixritec.BusinessLayer.SalesTeams;
using System.Collections.Generic;
using System.Linq;

namespace Ixritec.ApplicationLayer.Products.Configurations.ProductFilters
{
    internal class BrandHierarchyProductFilterType : ConfigurationProductFilterType
    {
        internal BrandHierarchyProductFilterType()
            : base("BrandHierarchy")
        {
        }

        internal override ProductFilter GetFilter(string filterParameter, Customer customer, IEnumerable<SalesTeam> salesTeams)
        {
            // LoadItems runs before the Select so the collection is filled first. A new collection
            // is loaded on every call, so nothing is shared between filters.
            var blBrandCollection = new ProductBrandCollection(true, false);
            blBrandCollection.LoadItems();

            return new BrandHierarchyProductFilter(blBrandCollection.Select(x => new ProductBrand(x)).ToList());
        }
    }
}
