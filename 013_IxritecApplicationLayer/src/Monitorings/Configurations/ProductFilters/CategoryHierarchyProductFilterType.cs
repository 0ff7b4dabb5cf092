/*
 * Provides one category-hierarchy product filter. It loads product categories with hierarchy
 * enabled and wraps each one as an application-layer ProductCategory. The editable and historical
 * methods load the same data and differ only in the filter class they build. None of the four
 * parameters is used.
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

    internal class CategoryHierarchyProductFilterType : ConfigurationProductFilterType
    {
        internal CategoryHierarchyProductFilterType() : base("CategoryHierarchy")
        {
        }

        internal override IEnumerable<EditableMonitoringProductFilter> GetEditableFilters(string filterParameter, Customer customer, SalesTeam salesTeam,
            IEnumerable<MonitoringQuestion> questions)
        {
            BusinessProducts.ProductCategoryCollection productCategories =
                new BusinessProducts.ProductCategoryCollection(hierarchy: true);
            // Loaded again on every call. ToList below makes the filter hold a fixed list instead
            // of a lazy query over the business collection.
            productCategories.LoadItems();

            EditableMonitoringProductFilter filter;
            filter = new EditableMonitoringCategoryHierarchyProductFilter(productCategories.Select(x => new ProductCategory(x)).ToList());

            // Exactly one filter is returned, even when no categories load.
            return new List<EditableMonitoringProductFilter> { filter };
        }

        internal override IEnumerable<HistoricalMonitoringProductFilter> GetHistoricalFilters(string filterParameter, Customer customer,
            SalesTeam salesTeam, IEnumerable<MonitoringQuestion> questions)
        {
            BusinessProducts.ProductCategoryCollection productCategories =
                new BusinessProducts.ProductCategoryCollection(hierarchy: true);
            productCategories.LoadItems();

            HistoricalMonitoringProductFilter filter;
            // Built the same way as the editable filter, so both views offer the same category
            // list.
            filter = new HistoricalMonitoringCategoryHierarchyProductFilter(productCategories.Select(x => new ProductCategory(x)).ToList());

            return new List<HistoricalMonitoringProductFilter> { filter };
        }
    }
}
