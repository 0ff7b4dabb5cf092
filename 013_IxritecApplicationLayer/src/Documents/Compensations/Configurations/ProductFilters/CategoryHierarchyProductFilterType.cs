/*
 * Supplies the category-hierarchy product filter for compensations: it loads the product category
 * codelist and wraps every category for the compensated-filter side, with no compensation-side
 * filter.
 */
using System.Linq;
using Ixritec.ApplicationLayer.Documents.Compensations.ProductFilters;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Products;
using Ixritec.BusinessLayer.SalesTeams;
using ProductCategory = Ixritec.ApplicationLayer.Products.ProductCategory;

namespace Ixritec.ApplicationLayer.Documents.Compensations.Configurations.ProductFilters
{
    internal class CategoryHierarchyProductFilterType : ConfigurationProductFilterType
    {
        internal CategoryHierarchyProductFilterType() : base("CategoryHierarchy")
        {

        }

        /// <summary>
        /// Builds the filter from the items that LoadItems brings into a fresh
        /// ProductCategoryCollection, each converted to the application-layer ProductCategory
        /// before the list is handed over.
        /// </summary>
        internal override CompensatedProductFilter GetCompensatedFilter(string filterParameter, Customer customer, SalesTeam salesTeam)
        {
            ProductCategoryCollection productCategoryCollection = new ProductCategoryCollection(true, false);
            productCategoryCollection.LoadItems();
            return new CategoryHierarchyCompensatedProductFilter(productCategoryCollection.Select(x => new ProductCategory(x)).ToList());
        }

        internal override CompensationProductFilter GetCompensationFilter(string filterParameter, Customer customer, SalesTeam salesTeam)
        {
            // Null means this type contributes no compensation filter, so callers must expect it.
            return null;
        }
    }
}
