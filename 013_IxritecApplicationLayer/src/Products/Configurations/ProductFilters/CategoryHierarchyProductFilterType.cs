/*
 * Turns the "CategoryHierarchy" configuration entry into a category hierarchy filter built from a
 * freshly loaded ProductCategoryCollection. GetFilter ignores its filter parameter, customer and
 * sales teams.
 */
using System.Collections.Generic;
using System.Linq;
using Ixritec.ApplicationLayer.Products.Filters;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Products;
using Ixritec.BusinessLayer.SalesTeams;

namespace Ixritec.ApplicationLayer.Products.Configurations.ProductFilters
{
    internal class CategoryHierarchyProductFilterType : ConfigurationProductFilterType
    {
        internal CategoryHierarchyProductFilterType()
            : base("CategoryHierarchy")
        {
        }

        internal override ProductFilter GetFilter(string filterParameter, Customer customer, IEnumerable<SalesTeam> salesTeams)
        {
            // LoadItems must fill the collection before the Select wraps each item as an
            // application-layer ProductCategory. Loading happens anew on every call.
            var blCategoryCollection = new ProductCategoryCollection(true, false);
            blCategoryCollection.LoadItems();

            return new CategoryHierarchyProductFilter(blCategoryCollection.Select(x => new ProductCategory(x)).ToList());
        }
    }
}
