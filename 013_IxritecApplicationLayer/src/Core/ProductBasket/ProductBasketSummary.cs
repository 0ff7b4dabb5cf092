/*
 * Computes basket totals from the current items on each read, so the results always reflect the
 * basket at that moment. Items that lack a needed value are skipped, and an empty basket gives 0.
 */
using System.Linq;

namespace Ixritec.ApplicationLayer.Core.ProductBasket
{
   public class ProductBasketSummary
   {
      private readonly ProductBasket _productBasket;

      internal ProductBasketSummary(ProductBasket productBasket)
      {
         _productBasket = productBasket;
      }

      public decimal TotalValue
      {
         // The price is multiplied by the atomic unit quantity, not by the package quantity. For
         // example, a price of 2.50 and 4 units give 10.00.
         get { return _productBasket.Items.Where(x => x.AtomicUnitQuantity != null).Sum(x => x.Product.Price * x.AtomicUnitQuantity.Value); }
      }

      public decimal NumberOfEaches
      {
         get { return _productBasket.Items.Where(x => x.AtomicUnitQuantity != null).Sum(x => x.AtomicUnitQuantity.Value); }
      }

      public decimal TotalVolume
      {
         get
         {
            // Volume and weight use the package count: a package volume of 0.5 and a quantity of 3
            // give 1.5. Items without a package, a quantity or a package volume add nothing.
            return _productBasket.Items.Where(x => (x.Quantity != null)
                                                && (x.Package != null)
                                                && (x.Package.Volume != null))
                                  .Sum(x => x.Package.Volume.Value * x.Quantity.Value);
         }
      }

      public decimal TotalGrossWeight
      {
         get
         {
            return _productBasket.Items.Where(x => (x.Quantity != null)
                                                && (x.Package != null)
                                                && (x.Package.Gweight != null))
                                  .Sum(x => x.Package.Gweight.Value * x.Quantity.Value);
         }
      }
   }
}
