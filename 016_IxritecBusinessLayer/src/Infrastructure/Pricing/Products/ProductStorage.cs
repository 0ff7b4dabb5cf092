/*
 * Caches pricing products by internal id, loading each one from the repository on first request
 * and returning the same instance afterwards.
 */
using System.Collections.Generic;
using Ixritec.BusinessLayer.Infrastructure.Pricing.Database.Repository;

namespace Ixritec.BusinessLayer.Infrastructure.Pricing.Products
{
    /// <summary>
    /// ProductStorage object
    /// Controls product instantiating and save
    /// </summary>
    class ProductStorage
    {
        private readonly Dictionary<int, Product> _products;
        private readonly IProductRepository _productRepository;

        /// <summary>
        /// The lock is static, so lookups on separate storages wait for each other even though each
        /// storage has its own dictionary.
        /// </summary>
        private static readonly object _productLock = new object();

        internal ProductStorage(IProductRepository productRepository)
        {
            _productRepository = productRepository;
            _products = new Dictionary<int, Product>();
        }

        internal Product GetProduct(int productInternalId, int salesTeamId)
        {
            Product product;
            lock (_productLock)
            {
                // The key is the product id alone, so a later call with another salesTeamId gets
                // the instance loaded for the first one.
                if (_products.ContainsKey(productInternalId))
                {
                    product = _products[productInternalId];
                }
                else
                {
                    // The load runs inside the lock, so concurrent callers wait for it; if it
                    // throws, nothing is cached.
                    product = _productRepository.GetProduct(productInternalId, salesTeamId);
                    _products.Add(productInternalId, product);
                }
            }

            return product;
        }

    }
}
