/*
 * Loads one rebate tier of a product group from the database when constructed. It reads the tier's
 * minimum quantity and its defined value. If the given booking sheet order stores its own value
 * for that tier, that value is used instead. Subclasses set the read-only flag and can change
 * Value through its protected setter, while ObjectInitValue and DbInitValue keep the value as
 * loaded.
 */
using System.Collections.Generic;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.BookingSheets.Definition
{
   public abstract class RebateDefinition
   {
      /// <summary>
      /// The left join brings in an order-specific value only for the given order, and Coalesce
      /// prefers it. With an override of 3 and a definition of 5, Value is 3 and OriginalValue is
      /// 5; without an override, both are 5.
      /// </summary>
      private const string RebateDefinitionStatement =
         @"
         select BookingSheetDiscountDef.BSDD_MinQty as MinQty,
                Coalesce(BookingSheetOrderProductGroupDiscount.BSOPG_DiscountValue, BookingSheetDiscountDef.BSDD_DiscountValue) as Value,
                BookingSheetDiscountDef.BSDD_DiscountValue as OriginalValue
           from BookingSheetDiscountDef
         left outer join BookingSheetOrderProductGroupDiscount
             on BookingSheetOrderProductGroupDiscount.BSPG_ID = BookingSheetDiscountDef.BSPG_ID
            and BookingSheetOrderProductGroupDiscount.BSDD_ID =  BookingSheetDiscountDef.BSDD_ID      
            and BookingSheetOrderProductGroupDiscount.BSOH_ID = @bookingSheetOrderId
          where BookingSheetDiscountDef.BSPG_ID = @productGroupId
            and BookingSheetDiscountDef.BSDD_ID = @rebateId";

      protected RebateDefinition(BookingSheetProductGroup productGroup, int rebateId, int? bookingSheetOrderId, bool isReadOnly)
      {
         var db = DatabaseContext.Current.Database;
         RebateInternalId = rebateId;
         IsReadOnly = isReadOnly;
         // Only one row is read. If there is none, no tier with this id exists for the product
         // group, and RecordNotFoundException is raised.
         using (var dataReaderRow = db.ExecuteQueryTopOne(RebateDefinitionStatement,
                                                          true,
                                                          new DbIntParameter("productGroupId", productGroup.ProductGroupInternalId),
                                                          new DbIntParameter("rebateId", rebateId),
                                                          new DbIntParameter("bookingSheetOrderId", bookingSheetOrderId)))
         {
            if (dataReaderRow == null)
            {
               throw new RecordNotFoundException();
            }
            FillFieldsFromDataReader(dataReaderRow);
         }
      }

      protected decimal ObjectInitValue { get; set; }
      protected decimal DbInitValue { get; set; }
      public decimal MinQty { get; private set; }
      public decimal Value { get; protected set; }
      public decimal OriginalValue { get; private set; }
      public bool IsReadOnly { get; private set; }
      internal int RebateInternalId { get; private set; }

      private void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow)
      {
         // Null columns become 0 through GetValueOrDefault, so a missing value cannot be told
         // apart from a stored zero.
         this.MinQty = dataReaderRow.GetDecimalValue("MinQty").GetValueOrDefault();
         this.Value = dataReaderRow.GetDecimalValue("Value").GetValueOrDefault();
         this.ObjectInitValue = Value;
         this.DbInitValue = Value;
         this.OriginalValue = dataReaderRow.GetDecimalValue("OriginalValue").GetValueOrDefault();
      }
   }
}
