/*
 * Single-choice filter over product categories, built like the brand filter. The base class gets
 * the filter type, the categories to choose from, a null check as the activity test, and a
 * callback that narrows the builder to the chosen category's business-layer category.
 */
#region

using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Products;
using Ixritec.BusinessLayer.Products;
using ProductCategory = Ixritec.ApplicationLayer.Products.ProductCategory;

#endregion

namespace Ixritec.ApplicationLayer.Documents.Compensations.ProductFilters
{
	public class CategoryHierarchyCompensatedProductFilter : CompensatedProductOneFromManyFilter<ProductCategory>
	{
		internal CategoryHierarchyCompensatedProductFilter(IEnumerable<ProductCategory> availableValues) :
			base(CompensatedProductFilterType.CategoryHierarchy, availableValues, GetIsActive, ExecuteSetFilter)
		{
		}

        /// <summary>
        /// This is true when at least one category is supplied, and false for an empty sequence.
        /// </summary>
        internal override bool HasAvailableItems => AvailableValues.Any();

		private static Task ExecuteSetFilter(ProductCollectionFilterBuilder filter, ProductCategory productCategory)
		{
			filter.FilterProductsWhereCategoryIs(productCategory.BlProductCategory);
            // The filter call finishes before this line, and the completed task only satisfies the
            // asynchronous callback shape.
            return Task.FromResult(0);
		}

		private static bool GetIsActive(ProductCategory productCategory)
		{
			// A null category means no selection, and any other value makes the filter active.
			return productCategory != null;
		}
	}
}
