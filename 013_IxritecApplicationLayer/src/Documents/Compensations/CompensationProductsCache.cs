/*
 * Keeps two lookups, one of compensation products and one of compensated products, each keyed by
 * the internal id of the item's business-layer product. Adding an item whose id is already present
 * leaves the stored one in place. Lookups by an unknown id return null rather than throwing.
 * Dispose disposes every stored item and empties both lookups, after which new items can be added
 * again.
 */
using System.Collections.Generic;

namespace Ixritec.ApplicationLayer.Documents.Compensations
{
    internal class CompensationProductsCache
    {
        #region Variables

        /// <summary>
        /// Both maps use BlProduct.ProductInternalId of the stored item as the key, so lookups must
        /// pass that same product id.
        /// </summary>
        private readonly Dictionary<int /*ProductInternalId*/, CompensationProduct> _compensationProducts;
        private readonly Dictionary<int /*ProductInternalId*/, CompensatedProduct> _compensatedProducts;

        #endregion

        #region Constructor

        internal CompensationProductsCache()
        {
            _compensatedProducts = new Dictionary<int, CompensatedProduct>();
            _compensationProducts = new Dictionary<int, CompensationProduct>();
        }

        #endregion

        #region Methods
        internal void AddCompensationProduct(CompensationProduct compensationProduct)
        {
            // A second product with an id already present is dropped without being stored or
            // disposed here, so only the first instance for that id is disposed by Dispose.
            if (!_compensationProducts.ContainsKey(compensationProduct.BlProduct.ProductInternalId))
            {
                _compensationProducts.Add(compensationProduct.BlProduct.ProductInternalId, compensationProduct);
            }
        }

        internal void AddCompensatedProduct(CompensatedProduct compensatedProduct)
        {
            if (!_compensatedProducts.ContainsKey(compensatedProduct.BlProduct.ProductInternalId))
            {
                _compensatedProducts.Add(compensatedProduct.BlProduct.ProductInternalId, compensatedProduct);
            }
        }

        /// <summary>
        /// Returns null when the id is not cached; callers must check for null or call
        /// ContainsCompensationProduct first.
        /// </summary>
        internal CompensationProduct GetCompensationProduct(int id)
        {
            CompensationProduct compensationProduct = null;
            if (_compensationProducts.ContainsKey(id))
            {
                compensationProduct = _compensationProducts[id];
            }

            return compensationProduct;
        }
        internal CompensatedProduct GetCompensatedProduct(int id)
        {
            CompensatedProduct compensatedProduct = null;
            if (_compensatedProducts.ContainsKey(id))
            {
                compensatedProduct = _compensatedProducts[id];
            }

            return compensatedProduct;
        }
        internal bool ContainsCompensationProduct(int id)
        {
            return _compensationProducts.ContainsKey(id);
        }
        internal bool ContainsCompensatedProduct(int id)
        {
            return _compensatedProducts.ContainsKey(id);
        }
        /// <summary>
        /// Each stored item is disposed before its map is cleared, so nothing the cache holds is
        /// left undisposed.
        /// </summary>
        internal void Dispose()
        {
            foreach (var _compensationProduct in _compensationProducts.Values)
            {
                _compensationProduct.Dispose();
            }
            _compensationProducts.Clear();

            foreach (var compensatedProduct in _compensatedProducts.Values)
            {
                compensatedProduct.Dispose();
            }
            _compensatedProducts.Clear();

        }
        #endregion
    }
}
