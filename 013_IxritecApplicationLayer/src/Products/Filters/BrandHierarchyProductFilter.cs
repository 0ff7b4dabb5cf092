/*
 * A one-from-many product filter over product brands. The base class receives the brand choices,
 * an activity test and the action that applies a chosen brand to a product filter builder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.ApplicationLayer.Products.Filters
{
        public class BrandHierarchyProductFilter : ProductOneFromManyFilter<ProductBrand>
        {
                #region C''tor

                internal BrandHierarchyProductFilter(IEnumerable<ProductBrand> availableValues)
                        : base(ProductFilterType.BrandHierarchy, availableValues, GetIsActive, ExecuteSetFilter)
                {
                }

                #endregion

                #region Properties

                internal override Boolean HasAvailableItems
                {
                        // This is true as soon as at least one brand can be chosen. An empty
                        // sequence hides the filter.
                        get { return AvailableValues.Any(); }
                }

                #endregion

                #region Private methods

                private static Task ExecuteSetFilter(
                    global::Ixritec.BusinessLayer.Products.ProductCollectionFilterBuilder filter,
                    ProductBrand productBrand)
                {
                        // The filtering work is synchronous, so a completed task is returned to
                        // match the delegate's Task signature.
                        filter.FilterProductsWhereBrandIs(productBrand.BlProductBrand);
                        return Task.FromResult(0);
                }

                private static Boolean GetIsActive(ProductBrand productBrand)
                {
                        // A null brand means nothing is selected, and the filter then counts as
                        // inactive.
                        return (productBrand != null);
                }

                #endregion
        }
}
