/*
 * Defines a one-from-many product filter whose choices are product brands. Selecting a brand
 * restricts the product filter builder to that brand's business-layer brand, and the filter is
 * active only while a brand is selected.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Products;
using Ixritec.BusinessLayer.Documents.Orders;
using Ixritec.BusinessLayer.Products;
using ProductBrand = Ixritec.ApplicationLayer.Products.ProductBrand;

namespace Ixritec.ApplicationLayer.Documents.Orders.Filters
{
    using Order = Ixritec.BusinessLayer.Documents.Orders.Order;

    public class BrandHierarchyProductFilter : OrderProductOneFromManyFilter<ProductBrand>
    {
        internal BrandHierarchyProductFilter(IEnumerable<ProductBrand> availableValues)
            : base(OrderProductFilterType.BrandHierarchy, availableValues, GetIsActive, ExecuteSetFilter) { }

        internal override bool HasAvailableItems
        {
            get { return AvailableValues.Any(); }
        }

        /// <summary>
        /// Passed to the base as the apply step; the order argument plays no part in the
        /// restriction.
        /// </summary>
        private static Task ExecuteSetFilter(ProductCollectionFilterBuilder filter, Order order, ProductBrand productBrand)
        {
            filter.FilterProductsWhereBrandIs(productBrand.BlProductBrand);
            // The builder call is synchronous, so an already completed task fills the
            // Task-returning delegate the base expects.
            return Task.FromResult(0);
        }

        /// <summary>
        /// Passed to the base as its activity test: a null brand, meaning no selection, gives
        /// false.
        /// </summary>
        private static bool GetIsActive(ProductBrand productBrand)
        {
            return productBrand != null;
        }
    }
}
