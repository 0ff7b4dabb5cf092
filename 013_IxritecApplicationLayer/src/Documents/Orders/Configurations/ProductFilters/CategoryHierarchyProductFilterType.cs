/*
 * Builds a category hierarchy product filter from the product categories loaded from the business
 * layer.
 */
using System.Linq;
using Ixritec.ApplicationLayer.Documents.Orders.Filters;
using Ixritec.BusinessLayer.Documents.Orders;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.ProductFilters
{
    internal class CategoryHierarchyProductFilterType : ConfigurationProductFilterType
    {
        internal CategoryHierarchyProductFilterType()
            : base("CategoryHierarchy")
        {
        }

        internal override OrderProductFilterBase GetFilter(string filterParameter, EditableOrderDraft editableOrderDraft)
        {
            // The collection is loaded before projection; each business-layer category is then
            // wrapped in an application-layer ProductCategory, and ToList materialises the list
            // before the filter receives it.
            ProductCategoryCollection productCategories = new ProductCategoryCollection(true, false);

            productCategories.LoadItems();

            return new CategoryHierarchyProductFilter(productCategories.Select(x => new Products.ProductCategory(x)).ToList());
        }
    }
}
