/*
 * A product filter that lets one brand be picked from a list and, once a brand is picked,
 * restricts a product filter builder to that brand.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Products;
using Ixritec.BusinessLayer.Products;
using ProductBrand = Ixritec.ApplicationLayer.Products.ProductBrand;

namespace Ixritec.ApplicationLayer.Locations.Filters
{
    public class BrandHierarchyEditableLocationProductFilter :
        EditableLocationProductOneFromManyFilter<ProductBrand>
    {
        internal BrandHierarchyEditableLocationProductFilter(IEnumerable<ProductBrand> availableValues) :
            base(
                EditableLocationProductFilterType.BrandHierarchy,
                availableValues,
                GetIsActive,
                ExecuteSetFilter)
        { }

        /// <summary>
        /// True when at least one brand is offered.
        /// </summary>
        internal override bool HasAvailableItems => AvailableValues.Any();

        /// <summary>
        /// Adds the brand condition synchronously and returns an already completed task to fit the
        /// base class's async delegate.
        /// </summary>
        private static Task ExecuteSetFilter(ProductCollectionFilterBuilder filter, ProductBrand productBrand)
        {
            filter.FilterProductsWhereBrandIs(productBrand.BlProductBrand);

            return Task.FromResult(0);
        }

        /// <summary>
        /// Active exactly when a brand is selected, so clearing the value to null turns the filter
        /// off.
        /// </summary>
        private static bool GetIsActive(ProductBrand productBrand) => productBrand != null;
    }
}
