/*
 * Defines a one-from-many product filter whose choices are product categories. A selected category
 * restricts the product filter builder to its business-layer category, and the filter counts as
 * active only while a category is selected.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Products;
using Ixritec.BusinessLayer.Documents.Orders;
using Ixritec.BusinessLayer.Products;
using ProductCategory = Ixritec.ApplicationLayer.Products.ProductCategory;

namespace Ixritec.ApplicationLayer.Documents.Orders.Filters
{
    using Order = Ixritec.BusinessLayer.Documents.Orders.Order;

    public class CategoryHierarchyProductFilter : OrderProductOneFromManyFilter<ProductCategory>
    {
        internal CategoryHierarchyProductFilter(IEnumerable<ProductCategory> availableValues)
            : base(OrderProductFilterType.CategoryHierarchy, availableValues, GetIsActive, ExecuteSetFilter) { }

        internal override bool HasAvailableItems
        {
            get { return AvailableValues.Any(); }
        }

        /// <summary>
        /// Passed to the base as the apply step; only the category decides the restriction, not the
        /// order.
        /// </summary>
        private static Task ExecuteSetFilter(ProductCollectionFilterBuilder filter, Order order, ProductCategory productCategory)
        {
            filter.FilterProductsWhereCategoryIs(productCategory.BlProductCategory);
            // The builder call is synchronous, so a completed task is returned to match the
            // Task-returning delegate.
            return Task.FromResult(0);
        }

        /// <summary>
        /// Passed to the base as the activity test; a null category, meaning no selection, gives
        /// false.
        /// </summary>
        private static bool GetIsActive(ProductCategory productCategory)
        {
            return productCategory != null;
        }
    }
}
