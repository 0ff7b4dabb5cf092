/*
 * Lists a customer's POS materials, building each item on demand as the subtype that fits its
 * serial number. The base collection gets a select column, a join of POSDetail with Product and a
 * where fragment limited to the customer and to non-combo products, and items are sorted by
 * product name.
 */
using System.Collections.Generic;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.PosMaterials
{
   public class PosMaterialCollection : BusinessObjectCollection<int, PosMaterial>
   {
      private readonly Customer _customer;
      /// <summary>
      /// Joins Product so the combo-product condition, the name sorting and product filters can use
      /// its columns.
      /// </summary>
      private const string DataSourceStatement = @"
         POSDetail 
            join Product
              on Product.Prd_id = POSDetail.Prd_id";

      private const string OnlyPosMaterialsForCustomerStatement = @" AND
         PosDetail.Cus_id = @cusId";

      private const string PosMaterialProductAndSerialNumberStatement = @"
         select POSDetail.PD_SerialNumber as SerialNumber, 
                POSDetail.Prd_id as ProductId
         from POSDetail
         where POSDetail.PD_ID = @posMaterialId";

      /// <summary>
      /// The where fragment combines the customer condition with PRD_ComboProduct = 0, so combo
      /// products never appear in this collection.
      /// </summary>
      internal PosMaterialCollection(Customer customer) :
         base("POSDetail.PD_ID as PosMaterialId", DataSourceStatement, OnlyPosMaterialsForCustomerStatement + @"
         and Product.PRD_ComboProduct = 0",
              new DbIntParameter("cusId", customer.CustomerInternalId))
      {
         _customer = customer;

         SetItemsOrder(new SortingDescription("Product.PRD_NAME", SortingDirection.Ascending));
      }

      public PosMaterial GetPosMaterial(int index)
      {
         return GetObjectAtIndex(index);
      }

      public PosMaterial GetPosMaterialByInternalId(int posMaterialByInternalId)
      {
         return GetObjectByInternalId(posMaterialByInternalId);
      }

      /// <summary>
      /// Full-text criteria depend on the customer, so they are added to the builder here, just
      /// before the base load runs.
      /// </summary>
      public IEnumerable<int> LoadItems(PosMaterialCollectionFilterBuilder filterBuilder)
      {
         filterBuilder.SetParametersForFilters(_customer);
         return base.LoadItems(filterBuilder);
      }

      /// <summary>
      /// Reads only the serial number and product id first, to choose which subtype to construct;
      /// that subtype's constructor then loads the full row.
      /// </summary>
      protected override PosMaterial Load(int primaryKey)
      {
         using (DbDataReaderRow dataReaderRow =
            DatabaseContext.Current.Database
               .ExecuteQueryTopOne(PosMaterialProductAndSerialNumberStatement, true, new DbIntParameter("posMaterialId", primaryKey)))
         {
            int productId = dataReaderRow.GetIntValue("ProductId").GetValueOrDefault();

            // Null, empty or whitespace-only serials, for example '  ', all lead to the
            // without-serial type.
            if (string.IsNullOrWhiteSpace(dataReaderRow.GetStringValue("SerialNumber")))
            {
               return new PosMaterialWithoutSerialNumber(_customer, primaryKey, productId);
            }

            return new PosMaterialWithSerialNumber(_customer, primaryKey, productId);
         }
      }
   }
}
