/*
 * Basket entry view: product, display name, nullable quantity, package, and whether it can be
 * added to the basket.
 */
using Ixritec.ApplicationLayer.Products;

namespace Ixritec.ApplicationLayer.Core.ProductBasket
{
    public interface IProductBasketItem
    {
        Product Product { get; }

        string ProductName { get; }

        decimal? ProductBasketItemQuantity { get; }

        ProductPackage ProductBasketItemPackage { get; }
        
        bool CanAddToBasket { get; }
    }
}
