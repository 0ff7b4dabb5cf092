/*
 * Supplies the brand-hierarchy product filter for compensations: it loads the product brand
 * codelist and wraps every brand for the compensated-filter side, with no compensation-side
 * filter.
 */
using System.Linq;
using Ixritec.ApplicationLayer.Documents.Compensations.ProductFilters;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Products;
using Ixritec.BusinessLayer.SalesTeams;
using ProductBrand = Ixritec.ApplicationLayer.Products.ProductBrand;

namespace Ixritec.ApplicationLayer.Documents.Compensations.Configurations.ProductFilters
{
    internal class BrandHierarchyProductFilterType : ConfigurationProductFilterType
    {
        internal BrandHierarchyProductFilterType() : base("BrandHierarchy")
        {

        }

        /// <summary>
        /// Builds the filter from the items that LoadItems brings into a fresh
        /// ProductBrandCollection, each converted to the application-layer ProductBrand before the
        /// list is handed over.
        /// </summary>
        internal override CompensatedProductFilter GetCompensatedFilter(string filterParameter, Customer customer, SalesTeam salesTeam)
        {
            ProductBrandCollection productBrandCollection = new ProductBrandCollection(true, false);
            productBrandCollection.LoadItems();
            return new BrandHierarchyCompensatedProductFilter(productBrandCollection.Select(x => new ProductBrand(x)).ToList());
        }

        internal override CompensationProductFilter GetCompensationFilter(string filterParameter, Customer customer, SalesTeam salesTeam)
        {
            // Null means this type contributes no compensation filter, so callers must expect it.
            return null;
        }
    }
}
