/*
 * Single-choice filter over product brands. The base class receives the filter type, the brands to
 * choose from, an activity check and a callback. The callback narrows the builder to the chosen
 * brand's business-layer brand.
 */
#region

using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Products;
using Ixritec.BusinessLayer.Products;
using ProductBrand = Ixritec.ApplicationLayer.Products.ProductBrand;

#endregion

namespace Ixritec.ApplicationLayer.Documents.Compensations.ProductFilters
{
	public class BrandHierarchyCompensatedProductFilter : CompensatedProductOneFromManyFilter<ProductBrand>
	{
		internal BrandHierarchyCompensatedProductFilter(IEnumerable<ProductBrand> availableValues) :
			base(CompensatedProductFilterType.BrandHierarchy, availableValues, GetIsActive, ExecuteSetFilter)
		{
		}

		/// <summary>
		/// This is true as soon as at least one brand is supplied, and false for an empty sequence.
		/// </summary>
		internal override bool HasAvailableItems => AvailableValues.Any();

		private static Task ExecuteSetFilter(ProductCollectionFilterBuilder filter, ProductBrand productBrand)
		{
			filter.FilterProductsWhereBrandIs(productBrand.BlProductBrand);
		    // The builder call is synchronous, so a completed task is returned to fit the callback
		    // signature the base expects.
		    return Task.FromResult(0);
		}

		private static bool GetIsActive(ProductBrand productBrand)
		{
			// Any non-null brand counts as an active selection, and null means nothing is
			// selected.
			return productBrand != null;
		}
	}
}
