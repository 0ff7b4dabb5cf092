/*
 * Reads the product name and the quantity available for one product in one warehouse, once, inside
 * the constructor. A first query fetches the product, its stock row for the warehouse and its
 * combo flag. A plain product takes its values from that row. A combo product triggers a second
 * query that derives the quantity from its member products. The Product itself is resolved lazily
 * and is null if the product no longer exists.
 */
using System;
using System.Linq;

using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.Warehouses
{
   public class ProductAvailability
   {
      /// <summary>
      /// The left join keeps the product when the warehouse has no stock row for it. Quantity then
      /// comes back null and is stored as 0.
      /// </summary>
      private const string SqlProductStatement = @"
         select Product.PRD_Name as ProductName,
                ProdAvail.PRA_Quantity as Quantity,
                Product.PRD_ComboProduct as ComboProduct
           from Product
                left outer join ProdAvail as ProdAvail
                  on ProdAvail.PRD_ID = Product.PRD_ID 
                 and ProdAvail.STO_ID = @stoId
          where Product.PRD_ID = @prd_id 
         limit 1";

      /// <summary>
      /// A combo's quantity is the smallest number of whole combos its members allow: each member's
      /// stock divided by its quantity per combo and by its pack unit size. For example, member A
      /// with 10 in stock, 2 per combo and no pack unit gives 5, and member B with 12 in stock, 1
      /// per combo and a pack unit of 6 gives 2, so the result is 2. Missing stock counts as 0 and
      /// a missing pack unit as 1.
      /// </summary>
      private const string SqlComboProductStatement = @"
         select Product.PRD_Name as ProductName,
                min(coalesce(ProdAvail.PRA_Quantity, 0) / ComboProductMember.CPRD_QTY / coalesce(ProdPackU.PPU_Qty, 1)) as Quantity
           from Product
               left outer join ComboProductMember
                 on ComboProductMember.CPRD_ParentProductID = Product.PRD_ID
               left outer join ProdPackU
                 on ProdPackU.PRD_ID = ComboProductMember.CPRD_MemberProductID
                and ProdPackU.PPU_Name = ComboProductMember.CPRD_Unit
               left outer join ProdAvail
                 on ProdAvail.PRD_ID = ComboProductMember.CPRD_MemberProductID
                and ProdAvail.STO_ID = @stoId 
          where Product.PRD_ID = @prd_id
          group by Product.PRD_ID";

      private readonly Lazy<Product> _product;

      internal ProductAvailability(Warehouse warehouse, int productInternalId)
      {
         Database database = DatabaseContext.Current.Database;

         bool computedProduct;
         using (var dataReaderRow = database.ExecuteQueryTopOne(SqlProductStatement, true,
                                                                  new DbIntParameter("stoId", warehouse.WarehouseInternalId),
                                                                  new DbIntParameter("prd_id", productInternalId)))
         {
            // No row means that the product id does not exist, whatever the stock.
            if (dataReaderRow == null)
            {
               throw new RecordNotFoundException();
            }

            computedProduct = dataReaderRow.GetBoolValue("ComboProduct").Value;

            if (!computedProduct)
            {
               FillFieldsFromDataReader(dataReaderRow);
            }
         }

         if (computedProduct)
         {
            using (var dataReaderRow = database.ExecuteQueryTopOne(SqlComboProductStatement, true,
                                                                  new DbIntParameter("stoId", warehouse.WarehouseInternalId),
                                                                  new DbIntParameter("prd_id", productInternalId)))
            {
               if (dataReaderRow == null)
               {
                  throw new RecordNotFoundException();
               }

               FillFieldsFromDataReader(dataReaderRow);
            }
         }

         _product = new Lazy<Product>(() =>
         {
            if (!Product.CheckIfExists(productInternalId))
            {
               return null;
            }


            return new Product(productInternalId);
         });
      }

      public Product Product => _product.Value;

      public string ProductName { get; private set; }
      public decimal Quantity { get; internal set; }

      private void FillFieldsFromDataReader(DbDataReaderRow newReaderRow)
      {
         Quantity = newReaderRow.GetDecimalValue("Quantity") ?? 0;
         ProductName = newReaderRow.GetStringValue("ProductName", true);
      }
   }
}
