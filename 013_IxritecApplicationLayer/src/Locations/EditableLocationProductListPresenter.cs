/*
 * Serves pages of editable location products for a product list, building each wrapper only when
 * its index is first requested. The constructor takes the catalog products, the location's
 * existing product records and a list of product ids in display order, and it seeds a dictionary
 * with a null entry for each id. Paging and barcode scans both go through AddProductToPresenter.
 * That method turns a list position into a wrapper, linked to the location record with the same
 * product id when one exists, and stores it under that id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.BusinessLayer.Locations;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.ApplicationLayer.Locations
{
    public class EditableLocationProductListPresenter
    {
        #region [Field]
        /// <summary>
        /// Catalog products, indexed by the same positions as _productIds.
        /// </summary>
        private readonly ProductCollection _productCollection;
        private readonly LocationProductCollection _locationProductCollection;
        private readonly bool _isAnyFilterActive;
        private readonly int _count;
        /// <summary>
        /// Product ids in display order; position i must name the product at position i of
        /// _productCollection.
        /// </summary>
        private List<int> _productIds;
        /// <summary>
        /// Map from product id to its wrapper; a null value means no wrapper has been built for
        /// that product yet.
        /// </summary>
        private Dictionary<int, EditableLocationProduct> _products;
        #endregion

        #region [Constructors]
        internal EditableLocationProductListPresenter(ProductCollection productCollection, LocationProductCollection locationProductCollection, bool isAnyFilterActive, List<int> productIds)
        {
            this._productCollection = productCollection;
            // Counted once here, so Count does not change with later changes to the collection.
            this._count = productCollection.Count();
            this._productIds = productIds;
            this._locationProductCollection = locationProductCollection;
            this._isAnyFilterActive = isAnyFilterActive;
            this._products = new Dictionary<int, EditableLocationProduct>();
            // Seeds every id with null; the paging code relies on each id being present as a key.
            this.InitProductsDictionary();
        }
        #endregion

        #region Properties
        public int Count
        {
            get
            {
                return this._count;
            }
        }

        public bool IsAnyFilterActive
        {
            get
            {
                return _isAnyFilterActive;
            }
        }

        internal Dictionary<int, EditableLocationProduct> LocationProducts
        {
            get
            {
                return this._products;
            }
        }
        #endregion

        #region [Methods]
        /// <summary>
        /// Gets a collection of <see cref="EditableLocationProduct"/> instances for the requested range of products.
        /// </summary>
        /// <param name="startIndex">Specifies the new first product index to collect</param>
        /// <param name="length">Specifies the maximum length of the collected product collection</param>
        /// <returns>A <see cref="CollectionPresenter{T}"/> of <see cref="EditableLocationProduct"/> instances</returns>
        public async Task<CollectionPresenter<EditableLocationProduct>> GetProductCollectionAsync(int startIndex, int length)
        {
            // Only a negative start is rejected; a start past the end simply yields an empty page.
            if (startIndex < 0)
            {
                throw new ArgumentOutOfRangeException("startIndex");
            }
            List<EditableLocationProduct> products = new List<EditableLocationProduct>();
            await CustomTaskScheduler.Schedule(
                delegate()
                {
                    // Clamps the page to the collection: with 25 products, startIndex 20 and
                    // length 10 give limit 25, so indices 20 through 24 are returned.
                    int limit = Math.Min(this._productCollection.Count(), startIndex + length);
                    for (int i = startIndex; i < limit; i++)
                    {
                        // Builds the wrapper only on first request; later pages reuse the stored
                        // instance, so edits made on it are kept.
                        if (this._products[this._productIds[i]] == null)
                        {
                            this.AddProductToPresenter(i);
                        }
                        products.Add(this._products[this._productIds[i]]);
                    }
                }
            );
            return new CollectionPresenter<EditableLocationProduct>(products);
        }

        /// <summary>
        /// Returns the display position of the product, or -1 when its id is not in the list.
        /// </summary>
        public int GetIndexPerProduct(Products.Product product)
        {
            return this._productIds.IndexOf(product.BlProduct.ProductInternalId);
        }

        internal async Task AddProductByBarcodeScannerAsync(Ixritec.BusinessLayer.Products.Product product)
        {
            await CustomTaskScheduler.Schedule(
                delegate
                {
                    // Rebuilds the wrapper at the scanned product's position and replaces any
                    // wrapper already stored for that id.
                    this.AddProductToPresenter(this._productIds.IndexOf(product.ProductInternalId));
                }
            );
        }

        private void AddProductToPresenter(int i)
        {
            Ixritec.BusinessLayer.Products.Product product = this._productCollection.GetProduct(i);
            // Links to the first location record for the same product id; when there is none, the
            // wrapper starts unlinked.
            var locationProduct = this._locationProductCollection.FirstOrDefault(x => x.ProductInternalId == product.ProductInternalId);
            EditableLocationProduct editableLocationProduct = locationProduct != null
                ? new EditableLocationProduct(locationProduct, product)
                : new EditableLocationProduct(product);
            this._products[this._productIds[i]] = editableLocationProduct;
        }

        private void InitProductsDictionary()
        {
            foreach (int productId in this._productIds)
            {
                _products.Add(productId, null);
            }
        }
        #endregion
    }
}
