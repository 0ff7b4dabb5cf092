/*
 * Turns the seventh product codelist into a compensated-product filter. GetCompensatedFilter
 * offers the codelist's possible values, loaded and wrapped in CodelistItems. The
 * CompensatedProductCodelistFilter it returns calls ExecuteSetFilter with the chosen item to
 * restrict a ProductCollectionFilterBuilder.
 */
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Documents.Compensations.ProductFilters;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.ApplicationLayer.Documents.Compensations.Configurations.ProductFilters
{
	internal class Codelist7ProductFilterType : ConfigurationProductFilterType
	{
		internal Codelist7ProductFilterType()
			: base("ProductCodelist7")
		{
		}

		internal override CompensatedProductFilter GetCompensatedFilter(string filterParameter, BusinessLayer.Customers.Customer customer, BusinessLayer.SalesTeams.SalesTeam salesTeam)
		{
			var possibleCodelist1Values = Product.Codelist7PossibleValues;
			// The load happens before projection; ToList forces enumeration here instead of when
			// the filter reads the list.
			possibleCodelist1Values.LoadItems();
			var possibleValues = possibleCodelist1Values.Select(x => new CodelistItem(x)).ToList();
			return new CompensatedProductCodelistFilter(CompensatedProductFilterType.Codelist7, Product.Codelist7Label, possibleValues, ExecuteSetFilter);
		}

		internal override CompensationProductFilter GetCompensationFilter(string filterParameter, BusinessLayer.Customers.Customer customer, BusinessLayer.SalesTeams.SalesTeam salesTeam)
		{
			// Always null, so no compensation filter is produced.
			return null;
		}

		private Task ExecuteSetFilter(ProductCollectionFilterBuilder filter, CodelistItem codelistItem)
		{
			filter.FilterProductsWhereCodelist7ValueIs(codelistItem.BlCodelistItem);
			// Synchronous work wrapped in a completed task to fit the callback signature.
			return Task.FromResult(0);
		}
	}
}
