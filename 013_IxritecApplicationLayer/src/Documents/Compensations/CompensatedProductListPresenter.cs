using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Activities;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Products;
using Ixritec.BusinessLayer.Products;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using System;
using System.Threading;

namespace Ixritec.ApplicationLayer.Documents.Compensations
{
    /// <summary>
    /// The presenter contains a collection of products to be compensated.
    /// </summary>
    public class CompensatedProductListPresenter
    {
        /// <summary>
        /// The compensation draft into which products will be added
        /// </summary>
        private readonly EditableCompensationDraft _editableCompensationDraft;

        /// <summary>
        /// The complete loaded product collection. All products to be compensated are in it.
        /// </summary>
        private Ixritec.BusinessLayer.Products.ProductCollection _loadedProductCollection;

        /// <summary>
        /// Count of product collection
        /// </summary>
        private readonly int _count;

        /// <summary>
        /// Current activity
        /// </summary>
        private readonly CustomerActivity _activity;

        /// <summary>
        /// Flag which defines whether a filter is set.
        /// </summary>
        private readonly bool _isAnyFilterActive;

        /// <summary>
        /// A list that allows control of the arrangement of the compensated products.
        /// </summary>
        private List<int> _compensatedProductIds;

        /// <summary>
        /// List with ids of products to be compensated
        /// </summary>
        private List<int> _availableProductIds;

        /// <summary>
        /// The collection of loaded compensated products.
        /// </summary>
        private Dictionary<int, CompensatedProduct> _compensatedProducts;

        /// <summary>
        /// A list of the compensated products created in the collection.
        /// </summary>
        private List<CompensatedProduct> _createdProductsForDispose;

        /// <summary>
        /// Flag which indicates whether the instance is being disposed.
        /// </summary>
        private bool _isDispose;

        /// <summary>
        /// The semaphore limiting one instance to check the dispose flag in time.
        /// </summary>
        private readonly SemaphoreSlim _semaphoreForCheckDispose;

        /// <summary>
        /// Initialize instance of <see cref="CompensatedProductListPresenter"/> with the collection of loaded products to be compensated and other parameters.
        /// </summary>
        /// <param name="loadedProductCollection">
        /// All loaded products to be compensated.
        /// </param>
        /// <param name="activity">
        /// Customer activity
        /// </param>
        /// <param name="editableCompensationDraft">
        /// Editable compensation draft
        /// </param>
        /// <param name="isAnyFilterActive">
        /// Flag which defines whether a filter is set
        /// </param>
        /// <param name="compensatedProductIds">
        /// List with compensated products ids
        /// </param>
        /// <param name="availableProductIds">
        /// List with products to be compensated
        /// </param>
        internal CompensatedProductListPresenter(Ixritec.BusinessLayer.Products.ProductCollection loadedProductCollection, CustomerActivity activity, EditableCompensationDraft editableCompensationDraft, bool isAnyFilterActive, List<int> compensatedProductIds, List<int> availableProductIds)
        {
            _editableCompensationDraft = editableCompensationDraft;
            _loadedProductCollection = loadedProductCollection;
            _activity = activity;
            _availableProductIds = availableProductIds;
            _isAnyFilterActive = isAnyFilterActive;
            // Get a list of compensated products contained in availableProducts
            _compensatedProductIds = compensatedProductIds != null ? availableProductIds.Intersect(compensatedProductIds).ToList() : null;

            // Count follows whichever list drives paging, so callers page through the intersection
            // or through the full available list.
            if (_compensatedProductIds != null)
            {
                _count = _compensatedProductIds.Count;
            }
            else
            {
                _count = _availableProductIds.Count;
            }

            _compensatedProducts = new Dictionary<int, CompensatedProduct>();
            _createdProductsForDispose = new List<CompensatedProduct>();
            // Seeds one null entry per id so later lookups can tell "known but not yet loaded"
            // from "unknown". Duplicate ids would make Dictionary.Add throw.
            InitProductsDictionary();
            // This runs after InitProductsDictionary, so an exception during seeding leaves the
            // semaphore uncreated.
            _semaphoreForCheckDispose = new SemaphoreSlim(1);
        }

        /// <summary>
        /// Gets count of collection.
        /// </summary>
        public int Count
        {
            get
            {
                return _count;
            }
        }

        /// <summary>
        /// Gets whether a filter is set.
        /// </summary>
        public bool IsAnyFilterActive
        {
            get
            {
                return _isAnyFilterActive;
            }
        }

        /// <summary>
        /// Gets the dictionary which contains loaded compensated products
        /// </summary>
        internal Dictionary<int, CompensatedProduct> CompensatedProducts { get { return _compensatedProducts; } }

        /// <summary>
        /// Gets compensated products collection
        /// </summary>
        /// <param name="startIndex">Zero-based index of first product to get</param>
        /// <param name="length">Count of products</param>
        /// <returns>Collection of compensated products</returns>
        public async Task<CollectionPresenter<CompensatedProduct>> GetProductCollectionAsync(
           int startIndex,
           int length)
        {            
            if (startIndex < 0)
            {
                throw new ArgumentOutOfRangeException("startIndex");
            }

            var compensatedProductsRange = new List<CompensatedProduct>();
            // The semaphore serializes this read with Dispose. The dispose check and the page
            // build both happen while it is held, so the lists cannot be cleared mid-iteration.
            await _semaphoreForCheckDispose.WaitAsync();
            try
            {
                // After disposal an empty page is returned instead of throwing.
                if (!_isDispose)
                {
                    // Task which iterates over collection
                    await CustomTaskScheduler.Schedule(() =>
                    {
                        //If compensated product ids are null, relates following processing to loaded products 
                        compensatedProductsRange = (_compensatedProductIds) != null ? GetLoadedCompensatedProducts(startIndex, length) : GetLoadedProducts(startIndex, length);                       
                    });
                }
            }
            finally
            {
                _semaphoreForCheckDispose.Release();
            }

            // This is reached even when nothing was loaded, so callers always get a collection,
            // possibly an empty one.
            return new CollectionPresenter<CompensatedProduct>(compensatedProductsRange);
        }

        /// <summary>
        /// Gets index of product in availableProducts.
        /// </summary>
        /// <param name="product">
        /// Product which should be find in availableProducts.
        /// </param>
        /// <returns>
        /// The index.
        /// </returns>
        public int GetIndexPerProduct(Ixritec.ApplicationLayer.Products.Product product)
        {
            //If compensated product ids are null, relates following processing to loaded products 
            if (_compensatedProductIds == null)
            {
                // First throws InvalidOperationException when the product's id is not in the list,
                // so the product must belong to this presenter's current set.
                return _availableProductIds.IndexOf(_availableProductIds.First(x => x.Equals(product.BlProduct.ProductInternalId)));
            }
            return _compensatedProductIds.IndexOf(_compensatedProductIds.First(x => x.Equals(product.BlProduct.ProductInternalId)));
        }

        /// <summary>
        /// Disposing of object.
        /// </summary>
        internal async void Dispose()
        {
            // Waits for any page build in progress before clearing the lists it iterates.
            await _semaphoreForCheckDispose.WaitAsync();
            try
            {
                // The flag is set first, so any later page request under the semaphore sees the
                // presenter as disposed.
                _isDispose = true;

                _compensatedProducts.Clear();
                _compensatedProducts = null;

                _createdProductsForDispose.Clear();
                _createdProductsForDispose = null;

                //If compensated product ids are null, relates following processing to loaded products 
                if (_compensatedProductIds != null)
                {
                    _compensatedProductIds.Clear();
                    _compensatedProductIds = null;
                }

                // _availableProductIds is cleared in place, which also empties the caller's list
                // because the constructor stores the reference it was given.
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

        /// <summary>
        /// This function is used when changing the wholesaler, since changes in one instance provoke events in the others. Therefore events should be 
        /// removed from the instances created and the wholesaler's field changed directly.
        /// </summary>
        internal void UpdateProductsAfterWholesalerChangedUnHookEvents()
        {
            if (_createdProductsForDispose != null)
            {
                foreach (var product in _createdProductsForDispose)
                {
                    // Only products tracked by this presenter are notified, and nothing happens
                    // once it has been disposed.
                    product.RaiseWholesalerChangedEvent();
                }
            }
        }

        /// <summary>
        /// Adds a product to the compensation possibilities
        /// </summary>
        /// <param name="product">Complete product instance to be added</param>
        internal void AddProduct(Ixritec.BusinessLayer.Products.Product product)
        {
            if (!_editableCompensationDraft.CompensationProductsCache.ContainsCompensatedProduct(product.ProductInternalId))
            {
                // The current dispose flag is passed into the new product. Cached products keep
                // whatever flag they were created with.
                var newCompensatedProduct = new CompensatedProduct(product, _editableCompensationDraft, _activity, _isDispose);
                _editableCompensationDraft.CompensationProductsCache.AddCompensatedProduct(newCompensatedProduct);
            }

            // The dictionary indexer throws KeyNotFoundException when the product id is not among
            // the ids this presenter was built with.
            if (_compensatedProducts[product.ProductInternalId] == null)
            {
                _compensatedProducts[product.ProductInternalId] = _editableCompensationDraft.CompensationProductsCache.GetCompensatedProduct(product.ProductInternalId);

                if (!_isDispose)
                {
                    _createdProductsForDispose.Add(_editableCompensationDraft.CompensationProductsCache.GetCompensatedProduct(product.ProductInternalId));
                }
            }
        }

        #region Private Methods

        /// <summary>
        /// Gets products to be compensated
        /// </summary>
        /// <param name="startIndex">start of productsRange</param>
        /// <param name="length">length of collection</param>
        /// <returns>Collection for display in each case.</returns>
        private List<CompensatedProduct> GetLoadedProducts(int startIndex, int length)
        {
            var productsRange = new List<CompensatedProduct>();

            if (_loadedProductCollection != null)
            {
                // Counts of products which could be added to collection
                var endIndex = System.Math.Min(_loadedProductCollection.Count, startIndex + length);

                for (int index = startIndex; index < endIndex; index++)
                {
                    CompensatedProduct compensatedProduct;

                    // The draft's cache is shared across presenters, so a product already built
                    // elsewhere is reused instead of being created twice.
                    if (!_editableCompensationDraft.CompensationProductsCache.ContainsCompensatedProduct(_availableProductIds[index]))
                    {
                        // Here the product is fetched by position, whereas the compensated branch
                        // fetches by internal id. The index must therefore address the same
                        // product in both lists.
                        compensatedProduct = new CompensatedProduct(_loadedProductCollection.GetProduct(index), _editableCompensationDraft, _activity, _isDispose);
                        _editableCompensationDraft.CompensationProductsCache.AddCompensatedProduct(compensatedProduct);
                    }
                    else
                    {
                        compensatedProduct = _editableCompensationDraft.CompensationProductsCache.GetCompensatedProduct(_availableProductIds[index]);
                    }

                    // Indexing throws KeyNotFoundException when the id was not seeded by
                    // InitProductsDictionary.
                    if (_compensatedProducts[_availableProductIds[index]] == null)
                    {
                        _compensatedProducts[_availableProductIds[index]] = compensatedProduct;

                        if (!_isDispose)
                        {
                            _createdProductsForDispose.Add(compensatedProduct);
                        }
                    }

                    productsRange.Add(compensatedProduct);
                }
            }

            return productsRange;
        }

        /// <summary>
        /// Gets compensated products
        /// </summary>
        /// <param name="startIndex">start of productsRange</param>
        /// <param name="length">length of collection</param>
        private List<CompensatedProduct> GetLoadedCompensatedProducts(int startIndex, int length)
        {
            var compensatedProducts = new List<CompensatedProduct>();

            if (_loadedProductCollection != null)
            {
                // Counts of products which could be added to collection
                var endIndex = System.Math.Min(_compensatedProductIds.Count, startIndex + length);
                for (int i = startIndex; i < endIndex; i++)
                {
                    // Ids missing from the dictionary are skipped without being added, so a page
                    // may end up holding fewer than length products even when more ids follow.
                    if (_compensatedProducts.ContainsKey(_compensatedProductIds[i]))
                    {
                        CompensatedProduct compensatedProduct;

                        if (!_editableCompensationDraft.CompensationProductsCache.ContainsCompensatedProduct(_compensatedProductIds[i]))
                        {
                            compensatedProduct = new CompensatedProduct(_loadedProductCollection.GetProductByInternalId(_compensatedProductIds[i]), _editableCompensationDraft, _activity, _isDispose);
                            _editableCompensationDraft.CompensationProductsCache.AddCompensatedProduct(compensatedProduct);
                        }
                        else
                        {
                            compensatedProduct = _editableCompensationDraft.CompensationProductsCache.GetCompensatedProduct(_compensatedProductIds[i]);
                        }

                        if (_compensatedProducts[_compensatedProductIds[i]] == null)
                        {
                            _compensatedProducts[_compensatedProductIds[i]] = compensatedProduct;
                            if (!_isDispose)
                            {
                                _createdProductsForDispose.Add(compensatedProduct);
                            }
                        }
                        compensatedProducts.Add(compensatedProduct);
                    }

                    // Stops the loop as soon as a full page is collected, even when endIndex would
                    // allow further iterations.
                    if (compensatedProducts.Count == length)
                    {
                        break;
                    }
                }
            }

            return compensatedProducts;
        }

        /// <summary>
        /// Initialize the dictionary of loaded products
        /// </summary>
        private void InitProductsDictionary()
        {
            // Keys come from the same list that Count and paging use, so the dictionary always
            // matches the paged ids.
            foreach (var productId in _compensatedProductIds ?? _availableProductIds)
            {
                _compensatedProducts.Add(productId, null);
            }
        }
        #endregion
    }
}
