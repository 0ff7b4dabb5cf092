/*
 * Holds a product id together with a package name, so that basket packages can be compared with
 * the current packages of each product.
 */
namespace Ixritec.ApplicationLayer.Core.ProductBasket
{
   internal class ProductPackageWithProductId
   {
      internal ProductPackageWithProductId(int productId, string packageName)
      {
         ProductId = productId;
         PackageName = packageName;
      }

      internal int ProductId { get; private set; }

      internal string PackageName { get; private set; }
   }
}
