/*
 * Serves pages from an already loaded business-layer product collection. The total count and the
 * filter flag are fixed at construction. GetProductCollectionAsync wraps a slice of the products
 * in application-layer Product objects on the custom task scheduler and returns them as a
 * collection presenter.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BusinessLayerProduct = Ixritec.BusinessLayer.Products;
using Presenter = Ixritec.ApplicationLayer.Core.Presenters;
using AyncSupport = Ixritec.ApplicationLayer.Core.AyncSupport;

namespace Ixritec.ApplicationLayer.Products
{
    public class ListedProductListPresenter
    {
        private readonly BusinessLayerProduct.ProductCollection _loadedProductCollection;
		private readonly bool _isAnyFilterActive;
        private readonly int _count;

        internal ListedProductListPresenter(BusinessLayerProduct.ProductCollection loadedProductCollection, bool isAnyFilterActive)
        {
            _loadedProductCollection = loadedProductCollection;
            // Count is captured once, while paging reads the collection's live Count, so the two
            // can differ if the collection changes later.
            _count = _loadedProductCollection.Count; 
			_isAnyFilterActive = isAnyFilterActive;
        }

		public bool IsAnyFilterActive
		{
			get
			{
				return _isAnyFilterActive;
			}
		}
        
		public int Count
        {
            get
            {
                return _count;
            }
        }

        public async Task<Presenter.CollectionPresenter<Product>> GetProductCollectionAsync(int startIndex, int length)
        {
    		// Only a negative start is rejected. A start at or past the end, or a length of zero
    		// or less, yields an empty page.
    		if(startIndex < 0)
    		{
    			throw new ArgumentOutOfRangeException($"{nameof(startIndex)}");
            }

            List<Product> listedProducts = null;
            await AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                listedProducts = GetLoadedProducts(startIndex, length);
            });

            return new Presenter.CollectionPresenter<Product>(listedProducts);
        }

        private List<Product> GetLoadedProducts(int startIndex, int length)
        {
            var result = new List<Product>();
            // With 25 loaded products, start 20 and length 10 give endIndex 25, so the page holds
            // 5 products. If start plus length overflows int, the result is negative and the page
            // is empty.
            var endIndex = Math.Min(_loadedProductCollection.Count, startIndex + length);
            for (var i = startIndex; i < endIndex; i++)
            {
                // Each call builds new Product wrappers, so separate pages never share instances.
                result.Add(new Product(_loadedProductCollection.GetProduct(i)));
            }
            return result;
        }
    }
}
