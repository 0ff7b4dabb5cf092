/*
 * Provides one brand-hierarchy product filter. It loads the brand collection with hierarchy
 * enabled and wraps each business brand in the application-layer ProductBrand. The editable and
 * historical methods load the same data and differ only in the filter class they build. Their
 * parameter, customer, sales team and questions are not used.
 */
using System.Collections.Generic;
using System.Linq;
using Ixritec.ApplicationLayer.Monitorings.Filters;
using Ixritec.ApplicationLayer.Monitorings.Questions;
using Ixritec.ApplicationLayer.Products;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.SalesTeams;

namespace Ixritec.ApplicationLayer.Monitorings.Configurations.ProductFilters
{
    using BusinessProducts = BusinessLayer.Products;

    internal class BrandHierarchyProductFilterType : ConfigurationProductFilterType
    {
        internal BrandHierarchyProductFilterType() : base("BrandHierarchy")
        {
        }

        internal override IEnumerable<EditableMonitoringProductFilter> GetEditableFilters(string filterParameter, Customer customer, SalesTeam salesTeam,
            IEnumerable<MonitoringQuestion> questions)
        {
            BusinessProducts.ProductBrandCollection productBrands =
                new BusinessProducts.ProductBrandCollection(hierarchy: true);
            // Loaded again on every call; this class keeps no copy between calls. ToList below
            // fixes the projected brands as a list before they reach the filter.
            productBrands.LoadItems();


            EditableMonitoringProductFilter filter =
                new EditableMonitoringBrandHierarchyProductFilter(productBrands.Select(x => new ProductBrand(x)).ToList());

            // The result always holds exactly one filter, even when no brands load.
            return new List<EditableMonitoringProductFilter> { filter };
        }

        internal override IEnumerable<HistoricalMonitoringProductFilter> GetHistoricalFilters(string filterParameter, Customer customer,
            SalesTeam salesTeam, IEnumerable<MonitoringQuestion> questions)
        {
            BusinessProducts.ProductBrandCollection productBrands =
                new BusinessProducts.ProductBrandCollection(hierarchy: true);
            productBrands.LoadItems();

            HistoricalMonitoringProductFilter filter = new HistoricalMonitoringBrandHierarchyProductFilter(
                productBrands.Select(x => new ProductBrand(x)).ToList());

            return new List<HistoricalMonitoringProductFilter> { filter };
        }
    }
}
