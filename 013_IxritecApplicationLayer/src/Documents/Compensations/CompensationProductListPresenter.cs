/*
 * Serves pages of CompensationProduct objects for a product list. Pages cover either all available
 * product ids or, when a compensation id list is given, only those ids that are also available.
 * Each id gets a dictionary slot that starts empty at construction and is filled on first load.
 * The objects themselves come from, or are added to, the draft's CompensationProductsCache, so
 * they are shared with other users of that cache. Objects filled in while not disposed are also
 * kept in a list that forwards wholesaler changes. A semaphore orders page loading against
 * Dispose, which clears and nulls the collections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Activities;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.ApplicationLayer.Documents.Compensations
{
    public class CompensationProductListPresenter
    {
        private readonly EditableCompensationDraft _editableCompensationDraft;
        private readonly CustomerActivity _activity;
        private readonly bool _isAnyFilterActive;
        private readonly int _count;

        /// <summary>
        /// Null when no compensation filter was passed; every index-based method then works on
        /// _availableProductIds instead.
        /// </summary>
        private List<int> _compensationProductIds;

        private List<int> _availableProductIds;

        private Dictionary<int, CompensationProduct> _compensationProducts;

        private ProductCollection _loadedProductCollection;

        /// <summary>
        /// Products whose dictionary slot this presenter filled, in first-load order; only these
        /// receive the wholesaler-changed call.
        /// </summary>
        private List<CompensationProduct> _createdProductsForDispose;

        private bool _isDispose;

        /// <summary>
        /// Held by both GetProductCollectionAsync and Dispose, so a page is never built while the
        /// collections are being cleared.
        /// </summary>
        private readonly SemaphoreSlim _semaphoreForCheckDispose;

        internal CompensationProductListPresenter(ProductCollection loadedProductCollection,  CustomerActivity activity, EditableCompensationDraft editableCompensationDraft, bool isAnyFilterActive, List<int> compensationProductIds, List<int> availableProductIds)
        {
            _editableCompensationDraft = editableCompensationDraft;

            _loadedProductCollection = loadedProductCollection;

            _activity = activity;

            _availableProductIds = availableProductIds;

            // Intersect keeps the order of availableProductIds and drops duplicates: available ids
            // 5, 3, 8 and compensation ids 8, 5 give 5, 8.
            _compensationProductIds = compensationProductIds != null ? availableProductIds.Intersect(compensationProductIds).ToList() : null;

            _isAnyFilterActive = isAnyFilterActive;
            // Fixed at construction: the filtered count when a compensation list was given,
            // otherwise the number of available ids.
            _count = _compensationProductIds?.Count ?? _availableProductIds.Count;
            
            _compensationProducts = new Dictionary<int, CompensationProduct>();

            _createdProductsForDispose = new List<CompensationProduct>();

            // Must run after both id lists are set, because it reads whichever list is in use.
            InitProductsDictionary();

            _semaphoreForCheckDispose = new SemaphoreSlim(1);
        }

        public int Count => _count;

        public bool IsAnyFilterActive => _isAnyFilterActive;

        internal Dictionary<int, CompensationProduct> CompensationProducts => _compensationProducts;

        public async Task<CollectionPresenter<CompensationProduct>> GetProductCollectionAsync(int startIndex, int length)
        {
            // Only a negative start is rejected. A start past the end, or a length of zero or
            // less, yields an empty page.
            if (startIndex < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(startIndex));
            }

            var compensationProducts = new List<CompensationProduct>();

            await _semaphoreForCheckDispose.WaitAsync();

            try
            {
                // After Dispose the page is returned empty instead of reading cleared collections.
                if (!_isDispose)
                {
                    await CustomTaskScheduler.Schedule(
                        () =>
                        {
                            compensationProducts = _compensationProductIds != null
                                ? GetLoadedCompensationProducts(startIndex, length)
                                : GetLoadedProducts(startIndex, length);
                        });
                }
            }
            finally
            {
                _semaphoreForCheckDispose.Release();
            }

            return new CollectionPresenter<CompensationProduct>(compensationProducts);
        }

        public int GetIndexPerProduct(Products.Product product)
        {
            if (_compensationProductIds == null)
            {
                // Returns the position of the product's internal id in the list in use. First
                // throws InvalidOperationException when the id is not in that list, for example
                // when a product was filtered out of the compensation ids.
                return _availableProductIds.IndexOf(_availableProductIds.First(x => x.Equals(product.BlProduct.ProductInternalId)));
            }
            else
            {
                return _compensationProductIds.IndexOf(_compensationProductIds.First(x => x.Equals(product.BlProduct.ProductInternalId)));
            }
        }

        /// <summary>
        /// Because this is async void, the caller continues at once; clearing happens only after
        /// any page load holding the semaphore has released it.
        /// </summary>
        internal async void Dispose()
        {
            await _semaphoreForCheckDispose.WaitAsync();

            try
            {
                _isDispose = true;

                _compensationProducts.Clear();

                _compensationProducts = null;

                _createdProductsForDispose.Clear();

                _createdProductsForDispose = null;

                // Compensation ids are already null when no filter was given.
                if (_compensationProductIds != null)
                {
                    _compensationProductIds.Clear();

                    _compensationProductIds = null;
                }

                if (_availableProductIds != null)
                {
                    _availableProductIds.Clear();

                    _availableProductIds = null;
                }

                _loadedProductCollection = null;
            }
            finally
            {
                _semaphoreForCheckDispose.Release();
            }
        }
        internal void UpdateProductsAfterWholesalerChangedUnHookEvents()
        {
            // After Dispose this list is null and nothing is raised.
            if (_createdProductsForDispose != null)
            {
                foreach (var createdProduct in _createdProductsForDispose)
                {
                    createdProduct.RaiseWholesalerChangedEvent();
                }
            }
        }

        internal void AddProduct(Product product)
        {
            // The draft-wide cache is checked first, so an existing CompensationProduct is reused
            // instead of a second one being created for the same id.
            if (!_editableCompensationDraft.CompensationProductsCache.ContainsCompensationProduct(product.ProductInternalId))
            {
                var compensationProduct = new CompensationProduct(product, _editableCompensationDraft, _activity, _isDispose);
                _editableCompensationDraft.CompensationProductsCache.AddCompensationProduct(compensationProduct);
            }

            // Indexing the dictionary throws KeyNotFoundException when the product's id was not in
            // the list used to build it.
            if (_compensationProducts[product.ProductInternalId] == null)
            {
                _compensationProducts[product.ProductInternalId] = _editableCompensationDraft.CompensationProductsCache.GetCompensationProduct(product.ProductInternalId);

                if (!_isDispose)
                {
                    _createdProductsForDispose.Add(_editableCompensationDraft.CompensationProductsCache.GetCompensationProduct(product.ProductInternalId));
                }
            }
        }

        private List<CompensationProduct> GetLoadedProducts(int startIndex, int length)
        {
            var products = new List<CompensationProduct>();

            var productCollection = _loadedProductCollection;

            if (productCollection != null)
            {
                // The page runs from startIndex up to the end of the loaded collection: with 25
                // products, a start of 20 and a length of 10 give indices 20 to 24.
                for (int productIndex = startIndex, r = Math.Min(productCollection.Count, startIndex + length);
                     productIndex < r;
                     productIndex++)
                {
                    CompensationProduct compensationProduct;

                    // The same position productIndex is read from both the loaded collection and
                    // _availableProductIds, so both are taken to list the same products in the
                    // same order.
                    if (!_editableCompensationDraft.CompensationProductsCache.ContainsCompensationProduct(_availableProductIds[productIndex]))
                    {
                        compensationProduct = new CompensationProduct(productCollection.GetProduct(productIndex), _editableCompensationDraft, _activity, _isDispose);

                        _editableCompensationDraft.CompensationProductsCache.AddCompensationProduct(compensationProduct);
                    }
                    else
                    {
                        compensationProduct = _editableCompensationDraft.CompensationProductsCache.GetCompensationProduct(_availableProductIds[productIndex]);
                    }

                    // A slot is filled only once, so an already tracked product is not added to
                    // _createdProductsForDispose a second time.
                    if (_compensationProducts[_availableProductIds[productIndex]] == null)
                    {
                        _compensationProducts[_availableProductIds[productIndex]] = compensationProduct;

                        if (!_isDispose)
                        {
                            _createdProductsForDispose.Add(compensationProduct);
                        }
                    }

                    products.Add(compensationProduct);
                }
            }

            return products;
        }

        private List<CompensationProduct> GetLoadedCompensationProducts(int startIndex, int length)
        {
            var result = new List<CompensationProduct>();

            var productCollection = _loadedProductCollection;

            if (productCollection != null)
            {
                // The loop is bounded by the filtered id list, and products are fetched from the
                // loaded collection by internal id rather than by position.
                for (int productIndex = startIndex, r = Math.Min(_compensationProductIds.Count, startIndex + length);
                     productIndex < r;
                     productIndex++)
                {
                    if (_compensationProducts.ContainsKey(_compensationProductIds[productIndex]))
                    {
                        CompensationProduct compensationProduct;

                        if (!_editableCompensationDraft.CompensationProductsCache.ContainsCompensationProduct(_compensationProductIds[productIndex]))
                        {
                            compensationProduct = new CompensationProduct(productCollection.GetProductByInternalId(_compensationProductIds[productIndex]), _editableCompensationDraft, _activity, _isDispose);
                            _editableCompensationDraft.CompensationProductsCache.AddCompensationProduct(compensationProduct);
                        }
                        else
                        {
                            compensationProduct = _editableCompensationDraft.CompensationProductsCache.GetCompensationProduct(_compensationProductIds[productIndex]);

                        }

                        if (_compensationProducts[_compensationProductIds[productIndex]] == null)
                        {
                            _compensationProducts[_compensationProductIds[productIndex]] = compensationProduct;

                            if (!_isDispose)
                            {
                                _createdProductsForDispose.Add(compensationProduct);
                            }
                        }

                        result.Add(compensationProduct);
                    }

                    // Stops as soon as length products have been collected.
                    if (result.Count == length)
                    {
                        break;
                    }
                }
            }

            return result;
        }

        private void InitProductsDictionary()
        {
            // Each id starts as an empty slot. A repeated id would make Dictionary.Add throw
            // ArgumentException; compensation ids are distinct after Intersect, so only repeats in
            // the available list can cause this.
            foreach (var productId in _compensationProductIds ?? _availableProductIds)
            {
                _compensationProducts.Add(productId, null);
            }
        }
    };
}
