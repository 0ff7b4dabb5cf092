/*
 * Provides the ProductCodelist5 filter kind and ignores the parameter, customer and sales teams.
 * GetFilter loads the possible Codelist5 values from the business-layer Product and wraps each as
 * a CodelistItem. It then returns a ProductCodelistFilter built from that list, the Codelist5
 * label and ExecuteSetFilter, the callback that restricts a ProductCollectionFilterBuilder to a
 * chosen item's value.
 */
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Products.Filters;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Products;
using Ixritec.BusinessLayer.SalesTeams;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Ixritec.ApplicationLayer.Products.Configurations.ProductFilters
{
    internal class Codelist5ProductFilterType : ConfigurationProductFilterType
    {
        internal Codelist5ProductFilterType() : base("ProductCodelist5") { }

        internal override ProductFilter GetFilter(string filterParameter, Customer customer,
            IEnumerable<SalesTeam> salesTeams)
        {
            var possibleValues = BusinessLayer.Products.Product.Codelist5PossibleValues;
            possibleValues.LoadItems();

            var convertedPossibleValues = possibleValues.Select(x => new CodelistItem(x)).ToList();
            
            return new ProductCodelistFilter(ProductFilterType.Codelist5, BusinessLayer.Products.Product.Codelist5Label,
                convertedPossibleValues, ExecuteSetFilter);
        }

        private Task ExecuteSetFilter(ProductCollectionFilterBuilder filter, CodelistItem codelistItem)
        {
            filter.FilterProductsWhereCodelist5ValueIs(codelistItem.BlCodelistItem);
            // Nothing is awaited; the completed task only satisfies the callback's Task return
            // type.
            return Task.FromResult(0);
        }
    }
}
