/*
 * Represents a one-from-many warehouse product filter over application-layer product categories.
 * The filter counts as active once a category is chosen. Applying it narrows the product query
 * builder to that category's business-layer counterpart.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Products;
using Ixritec.BusinessLayer.Products;
using ProductCategory = Ixritec.ApplicationLayer.Products.ProductCategory;

namespace Ixritec.ApplicationLayer.Warehouses.Filters
{
    public class CategoryHierarchyWarehouseProductFilter : WarehouseProductOneFromManyFilter<ProductCategory>
    {
        internal CategoryHierarchyWarehouseProductFilter(IEnumerable<ProductCategory> availableValues)
            : base(WarehouseProductFilterType.CategoryHierarchy,
                availableValues,
                GetIsActive,
                ExecuteSetFilter)
        { }

        private static Task ExecuteSetFilter(ProductCollectionFilterBuilder filter, ProductCategory productCategory)
        {
            filter.FilterProductsWhereCategoryIs(productCategory.BlProductCategory);
            return Task.FromResult(0);
        }

        private static bool GetIsActive(ProductCategory productCategory)
        {
            // A null category is the cleared state, so the base SetFilter skips this filter and
            // adds no condition.
            return productCategory != null;
        }
    }
}
