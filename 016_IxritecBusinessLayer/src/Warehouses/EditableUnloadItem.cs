/*
 * Holds one product line of an unload and validates it through the ValidationRepository it shares
 * with its owning unload and collection. The product passed in is returned unchanged, the quantity
 * is nullable, and only this assembly sets the internal id.
 */
using System;

using Ixritec.BusinessLayer.Products;
using Ixritec.BusinessLayer.Warehouses.Repository;

namespace Ixritec.BusinessLayer.Warehouses
{
   public class EditableUnloadItem
   {
      private readonly Lazy<Product> _product;
      private readonly ValidationRepository _validationRepository;

      internal EditableUnloadItem(Product product, ValidationRepository validationRepository)
      {
         _product = new Lazy<Product>(() => product);
         _validationRepository = validationRepository;
      }

      public int? UnloadItemInternalId { get; internal set; }
      public Product Product => _product.Value;
      public decimal? Quantity { get; set; }

      public UnloadItemValidation Validate()
      {
         return _validationRepository.ValidateUnloadItem(this);
      }
   }
}
