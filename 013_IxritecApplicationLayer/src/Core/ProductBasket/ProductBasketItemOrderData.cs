/*
 * Immutable snapshot of an order item's quantity and package, returned by
 * ProductBasketItem.GetOrderDataAsync.
 */
using Ixritec.ApplicationLayer.Products;

namespace Ixritec.ApplicationLayer.Core.ProductBasket
{
  public class ProductBasketItemOrderData
  {
    private readonly decimal _quantity;
    private readonly ProductPackage _package;

    internal ProductBasketItemOrderData(decimal quantity, ProductPackage package)
    {
      _quantity = quantity;
      _package = package;
    }

    public decimal Quantity
    {
      get { return _quantity; }
    }

    public ProductPackage Package
    {
      get { return _package; }
    }

    public decimal AtomicUnitQuantity
    {
      // Quantity 2 with a package Qty of 6 gives 12; there is no null check on the package.
      get { return Quantity * (decimal)Package.Qty; }
    }
  }
}
