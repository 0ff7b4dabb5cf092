/*
 * Holds an immutable choice of how to resolve a basket conflict, optionally with the product
 * package that the choice applies to.
 */
using Ixritec.ApplicationLayer.Products;

namespace Ixritec.ApplicationLayer.Core.ProductBasket
{
   public class SolvingConflict
   {
      private readonly WayOfSolvingConflict _way;
      private readonly ProductPackage _productPackage;

      /// <summary>
      /// Package stays null for ways that need no package.
      /// </summary>
      internal SolvingConflict(WayOfSolvingConflict way)
      {
         _way = way;
         _productPackage = null;
      }

      internal SolvingConflict(WayOfSolvingConflict way,
                               ProductPackage package)
      {
         _way = way;
         _productPackage = package;
      }

      public WayOfSolvingConflict Way
      {
         get { return _way; }
      }

      public ProductPackage Package
      {
         get { return _productPackage; }
      }
   }
}
