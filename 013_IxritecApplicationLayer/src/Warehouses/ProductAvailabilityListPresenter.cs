/*
 * Serves pages of product availabilities for one warehouse out of a collection already loaded by
 * the business layer, building each application-layer wrapper only when its row is first
 * requested. The id list passed in must line up by position with the loaded collection: the id at
 * index i keys the cache slot for the record at index i. The constructor seeds the cache with an
 * empty slot per id. Each page request then fills missing slots through ProductAvailability.Create
 * on the custom scheduler and reuses filled slots on later requests.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.BusinessLayer.Warehouses;

namespace Ixritec.ApplicationLayer.Warehouses
{
    public class ProductAvailabilityListPresenter
    {
        private readonly ProductAvailabilityCollection _loadedProductAvailabilitiesCollection;
        private readonly bool _isAnyFilterActive;
        /// <summary>
        /// Fixed at construction, so Count does not follow later changes to the collection.
        /// </summary>
        private readonly int _count;

        /// <summary>
        /// Cache from id to wrapper; a null value means the wrapper for that id has not been built
        /// yet.
        /// </summary>
        private readonly Dictionary<int, ProductAvailability> _productAvailabilities;
        private readonly BusinessLayer.Warehouses.Warehouse _warehouse;
        readonly List<int> _productAvailabilitiesIds;

        internal ProductAvailabilityListPresenter(ProductAvailabilityCollection loadedProductAvailabilitiesCollection, bool isAnyFilterActive, BusinessLayer.Warehouses.Warehouse warehouse, List<int> productAvailabilityIds)
        {
            _loadedProductAvailabilitiesCollection = loadedProductAvailabilitiesCollection;
            _count = _loadedProductAvailabilitiesCollection.Count;
            _isAnyFilterActive = isAnyFilterActive;
            _productAvailabilitiesIds = productAvailabilityIds;
            _warehouse = warehouse;
            _productAvailabilities = new Dictionary<int, ProductAvailability>();
            
            InitProductAvailabilitiesDictionary();
        }

        /// <summary>
        /// indicates if any filter is active
        /// </summary>
        public bool IsAnyFilterActive => _isAnyFilterActive;

        /// <summary>
        /// Returns the number of presented product availabilities
        /// </summary>
        public int Count => _count;

        /// <summary>
        /// Returns a page of product availabilities starting at the given index
        /// </summary>
        public async Task<CollectionPresenter<ProductAvailability>> GetProductAvailabilitiesCollectionAsync(int startIndex, int length)
        {
            // Only a negative start is rejected; a start past the end yields an empty page, as
            // does a length of zero or less.
            if (startIndex < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(startIndex));
            }

            List<ProductAvailability> productAvailabilities = null;
            // The wrappers are built inside the scheduled delegate because Create is marked as
            // needing the scheduler; the list is assigned there and read only after the await.
            await CustomTaskScheduler.Schedule(() =>
            {
                productAvailabilities = GetLoadedProductAvailabilities(startIndex, length);
            });

            return new CollectionPresenter<ProductAvailability>(productAvailabilities);
        }

        private List<ProductAvailability> GetLoadedProductAvailabilities(int startIndex, int length)
        {
            List<ProductAvailability> resultCollection = new List<ProductAvailability>();

            // Example: with 50 loaded records, start 40 and length 20 give indexes 40 to 49, which
            // is ten rows.
            for (var i = startIndex; i < Math.Min(_loadedProductAvailabilitiesCollection.Count, startIndex + length); ++i)
            {
                // A filled slot is reused, so each wrapper is built at most once per presenter.
                if (_productAvailabilities[_productAvailabilitiesIds[i]] == null)
                {
                    _productAvailabilities[_productAvailabilitiesIds[i]] = ProductAvailability.Create(_loadedProductAvailabilitiesCollection.GetProductAvailabilityAtIndex(i), _warehouse);
                }

                resultCollection.Add(_productAvailabilities[_productAvailabilitiesIds[i]]);
            }

            return resultCollection;
        }

        private void InitProductAvailabilitiesDictionary()
        {
            foreach (var productId in _productAvailabilitiesIds)
            {
                // Dictionary.Add throws if the id list holds the same id twice.
                _productAvailabilities.Add(productId,null);
            }
        }
    }

}
