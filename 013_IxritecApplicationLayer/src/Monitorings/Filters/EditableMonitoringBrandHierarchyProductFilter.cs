/*
 * Filters monitoring products by one selected product brand, chosen from the supplied brands. The
 * base one-from-many filter receives the activity test and the apply step as static delegates.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Products;
using Ixritec.BusinessLayer.Monitorings;

namespace Ixritec.ApplicationLayer.Monitorings.Filters
{
    public class EditableMonitoringBrandHierarchyProductFilter : EditableMonitoringProductOneFromManyFilter<ProductBrand>
    {
        internal EditableMonitoringBrandHierarchyProductFilter(IEnumerable<ProductBrand> availableValues) 
            : base(EditableMonitoringProductFilterType.BrandHierarchy, availableValues, GetIsActive, ExecuteSetFilter)
        {
        }

        /// <summary>
        /// True when at least one brand was supplied.
        /// </summary>
        internal override bool HasAvailableItems => AvailableValues.Any();

        private static Task ExecuteSetFilter(MonitoringProductCollectionFilterBuilder filter, ProductBrand productBrand)
        {
            filter.FilterProductsWhereBrandIs(productBrand.BlProductBrand);
            // The work is synchronous, so a completed task is returned.
            return Task.FromResult(0);
        }

        /// <summary>
        /// A null brand means no brand is selected, so the filter counts as inactive.
        /// </summary>
        private static bool GetIsActive(ProductBrand productBrand)
        {
            return productBrand != null;
        }
    }
}
