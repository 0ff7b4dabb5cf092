/*
 * A single-select filter over product brands supplied by the caller. Picking a brand passes its
 * business-layer brand to FilterProductsWhereBrandIs.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Products;
using Ixritec.BusinessLayer.Monitorings;

namespace Ixritec.ApplicationLayer.Monitorings.Filters
{
	public class HistoricalMonitoringBrandHierarchyProductFilter : HistoricalMonitoringProductOneFromManyFilter<ProductBrand>
	{
		internal HistoricalMonitoringBrandHierarchyProductFilter(IEnumerable<ProductBrand> availableValues)
			: base(HistoricalMonitoringProductFilterType.BrandHierarchy, availableValues, GetIsActive, ExecuteSetFilter)
		{
		}

		internal override bool HasAvailableItems => AvailableValues.Any();

		private static Task ExecuteSetFilter(MonitoringProductCollectionFilterBuilder filter, ProductBrand productBrand)
		{
			filter.FilterProductsWhereBrandIs(productBrand.BlProductBrand);
			return Task.FromResult(0);
		}

		/// <summary>
		/// A null brand is the cleared state, so ExecuteSetFilter is never reached with null and
		/// can dereference productBrand.
		/// </summary>
		private static bool GetIsActive(ProductBrand productBrand)
		{
			return productBrand != null;
		}
	}
}
