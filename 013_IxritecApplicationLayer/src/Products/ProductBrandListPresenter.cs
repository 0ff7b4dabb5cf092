/*
 * Looks up product brands by internal id and keeps each brand it finds in a list, so a repeated id
 * is answered without reloading. On a cache miss it loads the whole brand collection inside the
 * scheduler and asks that collection for the id.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;

namespace Ixritec.ApplicationLayer.Products
{
    public class ProductBrandListPresenter
    {
        private readonly List<ProductBrand> _brands;
        private readonly Ixritec.BusinessLayer.Products.ProductBrandCollection _categoriesCollection;

        public ProductBrandListPresenter()
        {
            _brands = new List<ProductBrand>();
            _categoriesCollection = new Ixritec.BusinessLayer.Products.ProductBrandCollection(false, false);
        }

        public async Task<ProductBrand> GetProductBrandAsync(int id)
        {
            var brand = _brands.FirstOrDefault(x => x.ProductBrandInternalId == id);
            // An id found neither in the list nor in the collection yields null and is not cached,
            // so asking for it again reloads the collection.
            if (brand == null)
            {
                Ixritec.BusinessLayer.Products.ProductBrand blBrand = null;
                await CustomTaskScheduler.Schedule(() =>
                {
                    _categoriesCollection.LoadItems();
                    blBrand = _categoriesCollection.GetProductBrand(id);
                });

                if (blBrand != null)
                {
                    brand = new ProductBrand(blBrand);
                    // Only brands that were found are added, so the list never holds a null entry.
                    _brands.Add(brand);
                }
            }

            return brand;
        }
    }
}
