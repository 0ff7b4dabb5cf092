/*
 * Represents one incentive product on a booking sheet order, with its name, quantity and packaging
 * unit. When the order has a stored incentive row for the product, those values come from that
 * row. Otherwise the constructor falls back to the product's own names with no quantity and no
 * unit. The product and unit are resolved lazily. Whether the unit may later be changed is decided
 * once in the constructor, from the loaded quantity and the order type.
 */
using System;
using Ixritec.BusinessLayer.BookingSheets.Definition;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.BookingSheets.Order
{
   public class EditableIncentiveProduct
   {
      /// <summary>
      /// The inner join on ProdPackU drops the stored row when its packaging unit name is not a
      /// package of that product, which sends the constructor to its fallback branch; the left join
      /// on Product leaves ProductInternalId null when the product row is missing.
      /// </summary>
      private const string EditableIncentiveProductStatement =
         @"
         select Product.PRD_ID as ProductInternalId,
                BookingSheetOrderIncentiveProduct.BSOIP_ProductName as ProductName,
                BookingSheetOrderIncentiveProduct.BSOIP_ProductLongName as ProductLongName,
                BookingSheetOrderIncentiveProduct.BSOIP_Quantity as Quantity,
                BookingSheetOrderIncentiveProduct.BSOIP_PackagingUnit as UnitName
         from BookingSheetOrderIncentiveProduct
         join ProdPackU
                 on ProdPackU.PRD_ID = BookingSheetOrderIncentiveProduct.PRD_ID
                and ProdPackU.PPU_Name = BookingSheetOrderIncentiveProduct.BSOIP_PackagingUnit
              left outer join Product
                on Product.PRD_ID = BookingSheetOrderIncentiveProduct.PRD_ID
         where BookingSheetOrderIncentiveProduct.BSOH_ID = @bookingSheetOrderHeader
           and BookingSheetOrderIncentiveProduct.PRD_ID = @productId";

      private readonly Lazy<Product> _product;
      private readonly bool _isPossibleChangeUnit;
      private Lazy<ProductPackage> _unit;
      
      internal EditableIncentiveProduct(int productInternalId, BookingSheetOrder bookingSheetOrder)
      {
         // Only the first returned row is used; a null row means there is no stored incentive
         // entry that passes the packaging unit join.
         using (DbDataReaderRow dbDataReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(EditableIncentiveProductStatement, true, new DbIntParameter("bookingSheetOrderHeader", bookingSheetOrder.BookingSheetOrderInternalId),
                                                                                                                                               new DbIntParameter("productId", productInternalId)))
         {
            if (dbDataReaderRow != null)
            {
               ProductInternalId = dbDataReaderRow.GetIntValue("ProductInternalId");
               _product = new Lazy<Product>(() =>
               {
                  return !ProductInternalId.HasValue ? null : new Product(ProductInternalId.Value);
               });
               ProductName = dbDataReaderRow.GetStringValue("ProductName", true);
               ProductLongName = dbDataReaderRow.GetStringValue("ProductLongName", true);
               // A missing stored quantity becomes 0, so in this branch Quantity always has a
               // value.
               Quantity = dbDataReaderRow.GetDecimalValue("Quantity").GetValueOrDefault();

               var unitName = dbDataReaderRow.GetStringValue("UnitName", true);
               _unit = new Lazy<ProductPackage>(() =>
               {
                  // The unit is looked up by its stored name on the product the first time it is
                  // read; it is null when the product or the name is missing.
                  return _product.Value != null && unitName != null ? _product.Value.GetPackage(unitName) : null;
               });
            }
            else
            {
               // Fallback branch: Quantity stays null and the unit is null.
               ProductInternalId = productInternalId;
               _product = new Lazy<Product>(() =>
               {
                  return !ProductInternalId.HasValue ? null : new Product(ProductInternalId.Value);
               });

               // Reading the names here creates the Product right away instead of on the first use
               // of the Product property.
               ProductName = _product.Value.Name;
               ProductLongName = _product.Value.LongName;
               _unit = new Lazy<ProductPackage>(() => null);
            }
         }

         // Because the stored branch always sets Quantity, only the order type decides there: a
         // Suggested or Official order allows unit changes. The fallback branch leaves Quantity
         // null, so changes are always allowed. Setting Quantity later does not change this
         // decision.
         _isPossibleChangeUnit = !Quantity.HasValue || bookingSheetOrder.Type == BookingSheetType.Suggested || bookingSheetOrder.Type == BookingSheetType.Official;
      }
      
      public Product Product
      {
         get
         {
            return _product.Value;
         }
      }

      public string ProductName
      {
         get;
         private set;
      }

      public string ProductLongName
      {
         get;
         private set;
      }

      public decimal? Quantity
      {
         get;
         set;
      }

      public ProductPackage Unit
      {
         get
         {
            return _unit.Value;
         }
         set
         {
            if (!_isPossibleChangeUnit)
            {
               throw new InvalidOperationException();
            }

            // Replaces the lazy lookup with the given package, so the product's packages are no
            // longer consulted.
            _unit = new Lazy<ProductPackage>(() => value);
         }
      }

      /// <summary>
      /// The product lambdas read this property the first time Product is read, so changing it
      /// before then changes which product gets loaded.
      /// </summary>
      internal int? ProductInternalId
      {
         get;
         set;
      }
   }
}
