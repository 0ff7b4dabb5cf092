/*
 * Payment product filter for choosing one product category from the categories it is given. When a
 * category is picked, its callback limits the product collection builder to that category's
 * hierarchy through the category's business-layer object.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Ixritec.ApplicationLayer.Products;
using Ixritec.ApplicationLayer.Payments;
using Ixritec.BusinessLayer.Payments;

namespace Ixritec.ApplicationLayer.Payments.Configuration.ProductFilters
{
    public class CategoryHierarchyPaymentProductFilter : PaymentProductOneFromManyFilter<ProductCategory>
    {
        internal CategoryHierarchyPaymentProductFilter(IEnumerable<ProductCategory> availableValues)
            : base(PaymentProductFilterType.CategoryHierarchy, availableValues, GetIsActive, ExecuteSetFilter) { }

        /// <summary>
        /// True only when at least one category was supplied.
        /// </summary>
        internal override bool HasAvailableItems
        {
            get { return AvailableValues.Any(); }
        }

        /// <summary>
        /// Adds the hierarchy restriction synchronously and returns an already completed task to
        /// match the asynchronous callback the base class takes.
        /// </summary>
        private static Task ExecuteSetFilter(IPaymentProductCollectionFilterBuilder filter, ProductCategory productCategory)
        {
            filter.FilterProductCategoryHierarchy(productCategory.BlProductCategory);

            return Task.FromResult(0);
        }

        /// <summary>
        /// A null category marks the filter inactive; any non-null category marks it active.
        /// </summary>
        private static bool GetIsActive(ProductCategory productCategory)
        {
            return productCategory != null;
        }
    }
}
