/*
 * A one-from-many product filter over product categories. The base class receives the category
 * choices, a null-means-inactive test and the action that limits a product filter builder to the
 * chosen category.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.ApplicationLayer.Products.Filters
{
        public class CategoryHierarchyProductFilter : ProductOneFromManyFilter<ProductCategory>
        {
                #region C''tor

                internal CategoryHierarchyProductFilter(IEnumerable<ProductCategory> availableValues)
                        : base(ProductFilterType.CategoryHierarchy, availableValues, GetIsActive, ExecuteSetFilter)
                {
                }

                #endregion

                #region Properties

                internal override Boolean HasAvailableItems
                {
                        // The filter has something to offer only when at least one category was
                        // supplied.
                        get { return AvailableValues.Any(); }
                }

                #endregion

                #region Private methods

                private static Task ExecuteSetFilter(
                    global::Ixritec.BusinessLayer.Products.ProductCollectionFilterBuilder filter,
                    ProductCategory productCategory)
                {
                        // The application-layer category is unwrapped to its business-layer object
                        // before it is handed to the builder.
                        filter.FilterProductsWhereCategoryIs(productCategory.BlProductCategory);
                        // The work finishes synchronously, so an already completed task satisfies
                        // the asynchronous delegate.
                        return Task.FromResult(0);
                }

                private static Boolean GetIsActive(ProductCategory productCategory)
                {
                        // A null category is treated as "no selection", so the filter is inactive.
                        return (productCategory != null);
                }
                #endregion
        }
}
