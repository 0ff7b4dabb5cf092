using Ixritec.ApplicationLayer.Core.ProductBasket;
using Ixritec.ApplicationLayer.Products;

namespace Ixritec.ApplicationLayer.Monitorings
{
    /// <summary>
    /// Implements IProductBasketItem interface for monitoring
    /// </summary>
    public class MonitoringProductBasket : IProductBasketItem
    {
        /// <summary>
        /// Wraps a checked product so it can be offered to the order basket.
        /// </summary>
        internal MonitoringProductBasket(Product product, decimal? productBasketItemQuantity, ProductPackage productBasketItemPackage)
        {
            Product = product;
            // Reads Name from the product, so a null product throws here.
            ProductName = Product.Name;
            // Quantity and package are kept only as a pair. Both are dropped to null unless a
            // package exists and the quantity is above zero. For example, (5, null) gives (null,
            // null), (0, pkg) gives (null, null), and (2, pkg) gives (2, pkg). A null quantity
            // compares as not greater than zero.
            ProductBasketItemQuantity = (productBasketItemPackage != null && productBasketItemQuantity > 0) ? productBasketItemQuantity : null;
            ProductBasketItemPackage = (productBasketItemPackage != null && productBasketItemQuantity > 0) ? productBasketItemPackage : null;
            // Always true for monitoring items.
            CanAddToBasket = true;
        }

        /// <summary>
        /// Gets product
        /// </summary>
        /// <returns>Product</returns>
        public Product Product { get; }

        /// <summary>
        /// Gets product name
        /// </summary>
        /// <returns>Product name</returns>
        public string ProductName { get; }

        /// <summary>
        /// Gets product basket item quantity
        /// </summary>
        /// <returns>Product basket item quantity</returns>
        public decimal? ProductBasketItemQuantity { get; }

        /// <summary>
        /// Gets product basket item package
        /// </summary>
        /// <returns>Product basket item package</returns>
        public ProductPackage ProductBasketItemPackage { get; }

        /// <summary>
        /// Get can add product to product basket
        /// </summary>
        public bool CanAddToBasket { get; }
    }
}
