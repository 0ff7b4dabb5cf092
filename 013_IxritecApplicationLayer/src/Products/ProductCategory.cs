/*
 * Presents one business-layer product category to callers. Id, name and hierarchy path are read
 * straight from the wrapped record. Children, the has-children check and the parent are loaded
 * inside CustomTaskScheduler.Schedule and returned as new ProductCategory wrappers. Every call
 * creates fresh wrappers, so results can only be matched through Equals, which compares internal
 * category ids.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;

namespace Ixritec.ApplicationLayer.Products
{
    public class ProductCategory
    {
        private readonly Ixritec.BusinessLayer.Products.ProductCategory _productCategory;

        internal ProductCategory(Ixritec.BusinessLayer.Products.ProductCategory productCategory)
        {
            _productCategory = productCategory;
        }

        public int ProductCategoryInternalId
        {
            get { return _productCategory.ProductCategoryInternalId; }
        }

        public string Name
        {
            get { return _productCategory.Name; }
        }

        public List<int> HierarchyPath
        {
            get { return _productCategory.HierarchyPath; }
        }

        internal Ixritec.BusinessLayer.Products.ProductCategory BlProductCategory
        {
            get { return _productCategory; }
        }

        /// <summary>
        /// The child list starts empty and is replaced inside the scheduled delegate. The presenter
        /// is built only after the await, so a null Children gives an empty presenter.
        /// </summary>
        public async Task<CollectionPresenter<ProductCategory>> GetChildrenAsync()
        {
            var children = new List<ProductCategory>();
            await CustomTaskScheduler.Schedule(() =>
            {
                if (_productCategory.Children != null)
                {
                    // LoadItems runs before Select so the wrapped child categories come from
                    // loaded data.
                    _productCategory.Children.LoadItems();
                    children = _productCategory.Children.Select(x => new ProductCategory(x)).ToList();
                }
            });

            return new CollectionPresenter<ProductCategory>(children);
        }

        public async Task<bool> HasChildrenAsync()
        {
            var result = false;
            await CustomTaskScheduler.Schedule(() =>
            {
                if (_productCategory.Children != null)
                {
                    // The category has children only when the items returned by LoadItems contain
                    // at least one entry; a null Children leaves the result false.
                    result = _productCategory.Children.LoadItems().Any();
                }
            });

            return result;
        }

        public override bool Equals(object obj)
        {
            var equals = false;
            var category = obj as ProductCategory;
            // Non-category objects and null compare unequal; two wrappers of the same category id
            // are equal even if they wrap different record instances.
            if ((category) != null)
            {
                equals = (BlProductCategory.ProductCategoryInternalId == category.BlProductCategory.ProductCategoryInternalId);
            }

            return equals;
        }

        public async Task<ProductCategory> GetParentAsync()
        {
            ProductCategory result = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                // When Parent is null the awaited result stays null.
                if (_productCategory.Parent != null)
                {
                    result = new ProductCategory(_productCategory.Parent);
                }
            });

            return result;
        }
    }
}
