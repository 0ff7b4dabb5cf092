/*
 * A single-select filter on how a product takes part in the monitoring. All means no restriction,
 * and each other option calls one builder method.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.BusinessLayer.Monitorings;

namespace Ixritec.ApplicationLayer.Monitorings.Filters
{
    public class EditableMonitoringProductStatusFilter : EditableMonitoringProductOneFromManyFilter<FilterProductStatus>
    {
        internal EditableMonitoringProductStatusFilter() 
            : base(EditableMonitoringProductFilterType.ProductStatus, FilterProductStatusValues, GetIsActive, ExecuteSetFilter)
        {
        }

        internal override bool HasAvailableItems => AvailableValues.Any();

        /// <summary>
        /// The list order sets the order of AvailableValues, with All first.
        /// </summary>
        private static IEnumerable<FilterProductStatus> FilterProductStatusValues
            => new List<FilterProductStatus>
            {
                FilterProductStatus.All,
                FilterProductStatus.InMonitoring,
                FilterProductStatus.ProductList,
                FilterProductStatus.Added,
                FilterProductStatus.Additional
            };

        /// <summary>
        /// All is the only inactive choice, so the base never invokes ExecuteSetFilter with it.
        /// </summary>
        private static bool GetIsActive(FilterProductStatus filterProductStatus)
            => filterProductStatus != FilterProductStatus.All;

        private static Task ExecuteSetFilter(MonitoringProductCollectionFilterBuilder filter, FilterProductStatus filterProductStatus)
        {
            // Added and Additional both go to FilterAdditionalMonitoringProducts and differ only
            // in the Added versus NotAdded state. Values without a case, including All, add
            // nothing.
            switch (filterProductStatus)
            {
                case FilterProductStatus.InMonitoring:
                    filter.FilterMonitoringProductsInMonitoring();
                    break;
                case FilterProductStatus.ProductList:
                    filter.FilterProductListMonitoringProducts();
                    break;
                case FilterProductStatus.Added:
                    filter.FilterAdditionalMonitoringProducts(AdditionalMonitoringProductState.Added);
                    break;
                case FilterProductStatus.Additional:
                    filter.FilterAdditionalMonitoringProducts(AdditionalMonitoringProductState.NotAdded);
                    break;
            }

            return Task.FromResult(0);
        }
    }
}
