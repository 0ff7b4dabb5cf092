/*
 * Supplies the product filter for codelist 2: its possible values are loaded, wrapped and passed
 * with the codelist label to a generic codelist filter. That filter calls back into
 * ExecuteSetFilter to restrict the product query to the chosen value.
 */
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Documents.Compensations.ProductFilters;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Products;
using Ixritec.BusinessLayer.SalesTeams;

namespace Ixritec.ApplicationLayer.Documents.Compensations.Configurations.ProductFilters
{
    internal class Codelist2ProductFilterType : ConfigurationProductFilterType
    {
        internal Codelist2ProductFilterType() : base("ProductCodelist2")
        {

        }

        internal override CompensatedProductFilter GetCompensatedFilter(string filterParameter, Customer customer, SalesTeam salesTeam)
        {
            // LoadItems must run before the Select so the wrapped list holds the loaded values.
            CodelistItemCollection codelistItemCollection = Product.Codelist2PossibleValues;
            codelistItemCollection.LoadItems();
            var mappedValues = codelistItemCollection.Select(x => new Codelists.CodelistItem(x)).ToList();
            return new CompensatedProductCodelistFilter(CompensatedProductFilterType.Codelist2, Product.Codelist2Label, mappedValues, ExecuteSetFilter);
        }

        internal override CompensationProductFilter GetCompensationFilter(string filterParameter, Customer customer, SalesTeam salesTeam)
        {
            // Null means this type contributes no compensation filter.
            return null;
        }

        /// <summary>
        /// Callback handed to the codelist filter: narrows the builder to products whose codelist 2
        /// value equals the chosen item's business-layer item, done synchronously and returned as
        /// an already completed task.
        /// </summary>
        private Task ExecuteSetFilter(ProductCollectionFilterBuilder filter, Codelists.CodelistItem codelistItem)
        {
            filter.FilterProductsWhereCodelist2ValueIs(codelistItem.BlCodelistItem);
            return Task.FromResult(0);
        }
    }
}
