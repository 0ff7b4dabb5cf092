/*
 * A product filter that lets one category be picked from a list and, once a category is picked,
 * restricts a product filter builder to that category.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Products;
using Ixritec.BusinessLayer.Products;
using ProductCategory = Ixritec.ApplicationLayer.Products.ProductCategory;

namespace Ixritec.ApplicationLayer.Locations.Filters
{
    public class CategoryHierarchyEditableLocationProductFilter :
        EditableLocationProductOneFromManyFilter<ProductCategory>
    {
        internal CategoryHierarchyEditableLocationProductFilter(IEnumerable<ProductCategory> availableValues) :
            base(
                EditableLocationProductFilterType.CategoryHierarchy,
                availableValues,
                GetIsActive,
                ExecuteSetFilter)
        { }

        /// <summary>
        /// True when at least one category is offered.
        /// </summary>
        internal override bool HasAvailableItems => AvailableValues.Any();

        /// <summary>
        /// Adds the category condition synchronously and returns an already completed task to fit
        /// the base class's async delegate.
        /// </summary>
        private static Task ExecuteSetFilter(ProductCollectionFilterBuilder filter, ProductCategory productCategory)
        {
            filter.FilterProductsWhereCategoryIs(productCategory.BlProductCategory);

            return Task.FromResult(0);
        }

        /// <summary>
        /// Active exactly when a category is selected, so clearing the value to null turns the
        /// filter off.
        /// </summary>
        private static bool GetIsActive(ProductCategory productCategory) => productCategory != null;
    }
}
