/*
 * Builds a filter over codelist 10. It loads the possible codelist 10 values from the
 * business-layer Product and wraps each as an application-layer CodelistItem.
 * ProductCodelistFilter receives those values, the codelist label and a callback that narrows a
 * ProductCollectionFilterBuilder to products whose codelist 10 value is the chosen item.
 */
using Ixritec.ApplicationLayer.Products.Filters;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Products;
using Ixritec.BusinessLayer.SalesTeams;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Ixritec.ApplicationLayer.Products.Configurations.ProductFilters
{
    internal class Codelist10ProductFilterType : ConfigurationProductFilterType
    {
        internal Codelist10ProductFilterType()
            : base("ProductCodelist10")
        {
        }

        internal override ProductFilter GetFilter(string filterParameter, Customer customer, IEnumerable<SalesTeam> salesTeams)
        {
            var blPossibleValues = BusinessLayer.Products.Product.Codelist10PossibleValues;
            // The values are loaded on every GetFilter call, before the Select reads them.
            blPossibleValues.LoadItems();
            var possibleValues = blPossibleValues.Select(x => new ApplicationLayer.Codelists.CodelistItem(x)).ToList();

            return new ProductCodelistFilter(ProductFilterType.Codelist10, BusinessLayer.Products.Product.Codelist10Label, possibleValues, ExecuteSetFilter);
        }

        /// <summary>
        /// Works synchronously and returns an already completed task to match the callback shape
        /// ProductCodelistFilter takes. It passes the wrapped business-layer item to the builder.
        /// </summary>
        private Task ExecuteSetFilter(ProductCollectionFilterBuilder filter, ApplicationLayer.Codelists.CodelistItem codelistItem)
        {
            filter.FilterProductsWhereCodelist10ValueIs(codelistItem.BlCodelistItem);
            return Task.FromResult(0);
        }
    }
}
