/*
 * Filters monitoring products by one selected product category, chosen from the supplied
 * categories. The activity test and the apply step are passed to the base one-from-many filter as
 * static delegates.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Products;
using Ixritec.BusinessLayer.Monitorings;

namespace Ixritec.ApplicationLayer.Monitorings.Filters
{
    public class EditableMonitoringCategoryHierarchyProductFilter : EditableMonitoringProductOneFromManyFilter<ProductCategory>
    {
        internal EditableMonitoringCategoryHierarchyProductFilter(IEnumerable<ProductCategory> availableValues) 
            : base(EditableMonitoringProductFilterType.CategoryHierarchy, availableValues, GetIsActive, ExecuteSetFilter)
        {
        }

        /// <summary>
        /// True when at least one category was supplied.
        /// </summary>
        internal override bool HasAvailableItems => AvailableValues.Any();

        private static Task ExecuteSetFilter(MonitoringProductCollectionFilterBuilder filter, ProductCategory productCategory)
        {
            filter.FilterProductsWhereCategoryIs(productCategory.BlProductCategory);
            // Nothing is awaited here, so a completed task is returned.
            return Task.FromResult(0);
        }

        /// <summary>
        /// A null category means nothing is selected, and the filter is then inactive.
        /// </summary>
        private static bool GetIsActive(ProductCategory productCategory)
        {
            return productCategory != null;
        }
    }
}
