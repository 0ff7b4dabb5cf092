/*
 * Holds one product line of a load: the product given at creation, a nullable quantity, and an
 * internal id that only this assembly can set.
 */
using System;

using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.Warehouses
{
   public class EditableLoadItem
   {
      private readonly Lazy<Product> _product;

      internal EditableLoadItem(Product product)
      {
         _product = new Lazy<Product>(() => product);
      }

      public int? LoadItemInternalId { get; internal set; }
      public Product Product => _product.Value;
      public decimal? Quantity { get; set; }
   }
}
