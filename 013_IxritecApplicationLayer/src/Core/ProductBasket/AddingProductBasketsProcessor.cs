/*
 * Collects basket items already sorted into good, conflicting and error groups and adds them to
 * the shared ProductBasket instance. AddProductBasketsAsync adds good items first, then
 * conflicting ones unless asked not to, and returns the added results in that order.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Ixritec.ApplicationLayer.Core.ProductBasket
{
    public class AddingProductBasketsProcessor
    {
        private readonly IEnumerable<IProductBasketItem> _goodProductBasket;
        private readonly IEnumerable<ConflictingProductBasket> _conflictingProductBasket;
        private readonly IEnumerable<IProductBasketItem> _errorProductBasket;

        internal AddingProductBasketsProcessor(
            IEnumerable<IProductBasketItem> goodProductBasket,
            IEnumerable<ConflictingProductBasket> conflictingProductBasket,
            IEnumerable<IProductBasketItem> errorProductBasket)
        {
            _goodProductBasket = goodProductBasket;
            _conflictingProductBasket = conflictingProductBasket;
            _errorProductBasket = errorProductBasket;
        }

        public IEnumerable<IProductBasketItem> GoodProductBasket { get { return _goodProductBasket; } }
        public IEnumerable<ConflictingProductBasket> ConflictingProductBasket { get { return _conflictingProductBasket; } }
        public IEnumerable<IProductBasketItem> ErrorProductBasket { get { return _errorProductBasket; } }

        /// <summary>
        /// Adds are awaited one by one, so the result order matches input order. For example, two
        /// good and one conflicting item give three results, with the conflicting result last.
        /// </summary>
        public async Task<IEnumerable<ProductBasketItem>> AddProductBasketsAsync(bool onlyGoodProductBaskets = false)
        {
            var productBaskets = new List<ProductBasketItem>();

            foreach (var goodProductBasketItem in GoodProductBasket)
            {
                productBaskets.Add(await ProductBasket.Instance.AddProductAsync(goodProductBasketItem));
            }

            // Passing true skips conflicting items, so only the good items' results are returned.
            if (!onlyGoodProductBaskets)
            {
                // Typing the loop variable as IProductBasketItem casts each
                // ConflictingProductBasket. An element that does not implement that interface
                // throws InvalidCastException.
                foreach (IProductBasketItem conflictingProductBasketItem in ConflictingProductBasket)
                {
                    productBaskets.Add(await ProductBasket.Instance.AddProductsAndRemoveExistingDuplicatesIfNeededAsync(conflictingProductBasketItem));
                }
            }

            return productBaskets;
        }
    }
}
