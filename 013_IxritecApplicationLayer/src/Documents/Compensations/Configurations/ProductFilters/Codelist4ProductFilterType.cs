/*
 * Turns the fourth product codelist into a compensated-product filter. It loads the codelist's
 * possible values and wraps each in a CodelistItem. It passes them, the label and ExecuteSetFilter
 * to a CompensatedProductCodelistFilter, which uses that callback to narrow a
 * ProductCollectionFilterBuilder by the chosen item.
 */
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Documents.Compensations.ProductFilters;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.ApplicationLayer.Documents.Compensations.Configurations.ProductFilters
{
	internal class Codelist4ProductFilterType : ConfigurationProductFilterType
	{
		internal Codelist4ProductFilterType()
			: base("ProductCodelist4")
		{
		}

		internal override CompensatedProductFilter GetCompensatedFilter(string filterParameter, BusinessLayer.Customers.Customer customer, BusinessLayer.SalesTeams.SalesTeam salesTeam)
		{
			var possibleCodelist1Values = Product.Codelist4PossibleValues;
			// LoadItems runs before the projection, and ToList materializes the choices
			// immediately rather than deferring the query.
			possibleCodelist1Values.LoadItems();
			var possibleValues = possibleCodelist1Values.Select(x => new CodelistItem(x)).ToList();
			return new CompensatedProductCodelistFilter(CompensatedProductFilterType.Codelist4, Product.Codelist4Label, possibleValues, ExecuteSetFilter);
		}

		internal override CompensationProductFilter GetCompensationFilter(string filterParameter, BusinessLayer.Customers.Customer customer, BusinessLayer.SalesTeams.SalesTeam salesTeam)
		{
			// Always null: no compensation filter exists for this codelist.
			return null;
		}

		private Task ExecuteSetFilter(ProductCollectionFilterBuilder filter, CodelistItem codelistItem)
		{
			filter.FilterProductsWhereCodelist4ValueIs(codelistItem.BlCodelistItem);
			// Completes synchronously; the builder is already changed by then.
			return Task.FromResult(0);
		}
	}
}
