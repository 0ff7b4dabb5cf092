/*
 * Presents one business-layer product brand to callers. Id, name and hierarchy path are read
 * straight from the wrapped record. Children, the has-children check and the parent are fetched
 * inside CustomTaskScheduler.Schedule and come back as new ProductBrand wrappers. Every call
 * builds fresh wrapper objects, so two results can only be matched through Equals, which compares
 * internal brand ids.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;

namespace Ixritec.ApplicationLayer.Products
{
    public class ProductBrand
    {
        private readonly Ixritec.BusinessLayer.Products.ProductBrand _productBrand;

        internal ProductBrand(Ixritec.BusinessLayer.Products.ProductBrand productBrand)
        {
            _productBrand = productBrand;
        }

        public int ProductBrandInternalId
        {
            get { return _productBrand.ProductBrandInternalId; }
        }

        public string Name
        {
            get { return _productBrand.Name; }
        }

        public List<int> HierarchyPath
        {
            get { return _productBrand.HierarchyPath; }
        }

        internal Ixritec.BusinessLayer.Products.ProductBrand BlProductBrand
        {
            get { return _productBrand; }
        }

        /// <summary>
        /// The result is assigned inside the scheduled delegate, so it holds a value only after the
        /// await. When Childrend is null, the presenter wraps an empty list.
        /// </summary>
        public async Task<CollectionPresenter<ProductBrand>> GetChildrenAsync()
        {
            CollectionPresenter<ProductBrand> result = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                var children = new List<ProductBrand>();
                if (_productBrand.Childrend != null)
                {
                    // LoadItems is called first so the child brands are loaded before Select wraps
                    // them.
                    _productBrand.Childrend.LoadItems();
                    children = _productBrand.Childrend.Select(x => new ProductBrand(x)).ToList();
                }
                result = new CollectionPresenter<ProductBrand>(children);
            });

            return result;
        }

        public async Task<bool> HasChildrenAsync()
        {
            var result = false;
            await CustomTaskScheduler.Schedule(() =>
            {
                if (_productBrand.Childrend != null)
                {
                    // Any is run on what LoadItems returns, so the brand has children only if at
                    // least one child item is loaded.
                    result = _productBrand.Childrend.LoadItems().Any();
                }
            });

            return result;
        }

        public override bool Equals(object obj)
        {
            var equals = false;
            var brand = obj as ProductBrand;
            // Any object that is not a ProductBrand, including null, compares unequal.
            if ((brand) != null)
            {
                equals = (BlProductBrand.ProductBrandInternalId == brand.BlProductBrand.ProductBrandInternalId);
            }

            return equals;
        }

        public async Task<ProductBrand> GetParentAsync()
        {
            ProductBrand result = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                // When Parent is null the task yields null, not an empty wrapper.
                if (_productBrand.Parent != null)
                {
                    result = new ProductBrand(_productBrand.Parent);
                }
            });

            return result;
        }
    }
}
