/*
 * A single-select filter over product categories supplied by the caller. Picking a category passes
 * its business-layer category to FilterProductsWhereCategoryIs.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Products;
using Ixritec.BusinessLayer.Monitorings;

namespace Ixritec.ApplicationLayer.Monitorings.Filters
{
	public class HistoricalMonitoringCategoryHierarchyProductFilter : HistoricalMonitoringProductOneFromManyFilter<ProductCategory>
	{
		internal HistoricalMonitoringCategoryHierarchyProductFilter(IEnumerable<ProductCategory> availableValues)
			: base(HistoricalMonitoringProductFilterType.CategoryHierarchy, availableValues, GetIsActive, ExecuteSetFilter)
		{
		}

		internal override bool HasAvailableItems => AvailableValues.Any();

		private static Task ExecuteSetFilter(MonitoringProductCollectionFilterBuilder filter, ProductCategory productCategory)
		{
			filter.FilterProductsWhereCategoryIs(productCategory.BlProductCategory);
			return Task.FromResult(0);
		}

		/// <summary>
		/// Null is the cleared state, so ExecuteSetFilter only ever receives a non-null category
		/// and can read BlProductCategory.
		/// </summary>
		private static bool GetIsActive(ProductCategory productCategory)
		{
			return productCategory != null;
		}
	}
}
