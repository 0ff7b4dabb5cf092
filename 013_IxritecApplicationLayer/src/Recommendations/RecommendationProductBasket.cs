using Ixritec.ApplicationLayer.Core.ProductBasket;
using Ixritec.ApplicationLayer.Products;
using Ixritec.BusinessLayer.Recommendations;

namespace Ixritec.ApplicationLayer.Recommendations
{
    /// <summary>
    /// Basket item built from a recommendation's product, quantity and package; it can always be
    /// added to the basket.
    /// </summary>
    public class RecommendationProductBasket : IProductBasketItem
    {

        public RecommendationProductBasket(BusinessLayer.Recommendations.Recommendation recommendation)
        {
            Product = new Product(recommendation.Product);
            ProductName = Product.Name;
            // A recommendation without a quantity defaults to 1 item.
            ProductBasketItemQuantity = recommendation.Quantity == null ? 1 : recommendation.Quantity;
            // Null when the recommendation names no package; Recommendation.GetBasketItemAsync
            // then fills in the product's default package.
            ProductBasketItemPackage = recommendation.Package == null ? null : new ProductPackage(recommendation.Package);
            CanAddToBasket = true;
        }

        /// <summary>
        /// Product of the ProductBasketItem
        /// </summary>
        public Product Product { get; }

        /// <summary>
        /// Name of the Product
        /// </summary>
        public string ProductName { get; }

        /// <summary>
        /// Quantity of the Product in basket
        /// </summary>
        public decimal? ProductBasketItemQuantity { get; set; }

        /// <summary>
        /// Package of the Product in basket
        /// </summary>
        public ProductPackage ProductBasketItemPackage { get; set; }

        public bool CanAddToBasket { get; }
    }
}
