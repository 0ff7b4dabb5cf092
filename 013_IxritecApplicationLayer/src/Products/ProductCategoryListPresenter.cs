/*
 * Resolves product categories by internal id and caches each one it resolves in a list, so a
 * repeated request is answered without reloading. On a miss it loads the full category collection
 * inside the scheduler and asks that collection for the id.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;

namespace Ixritec.ApplicationLayer.Products
{
    public class ProductCategoryListPresenter
    {
        private readonly List<ProductCategory> _categories;
        private readonly Ixritec.BusinessLayer.Products.ProductCategoryCollection _categoriesCollection;

        public ProductCategoryListPresenter()
        {
            _categories = new List<ProductCategory>();
            _categoriesCollection = new Ixritec.BusinessLayer.Products.ProductCategoryCollection(false, false);
        }

        public async Task<ProductCategory> GetProductCategoryAsync(int id)
        {
            var category = _categories.FirstOrDefault(x => x.ProductCategoryInternalId == id);
            // The cache is searched first; the collection is loaded only when no cached category
            // has this id.
            if (category == null)
            {
                Ixritec.BusinessLayer.Products.ProductCategory blCategory = null;
                await CustomTaskScheduler.Schedule(() =>
                {
                    _categoriesCollection.LoadItems();
                    blCategory = _categoriesCollection.GetProductCategory(id);
                });

                // A category missing from the collection yields null and is not cached, so a later
                // call for the same id loads the collection again.
                if (blCategory != null)
                {
                    category = new ProductCategory(blCategory);
                    _categories.Add(category);
                }
            }

            return category;
        }
    }
}
