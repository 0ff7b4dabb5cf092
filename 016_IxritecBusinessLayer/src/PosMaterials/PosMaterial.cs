/*
 * Represents one point-of-sale material record for a customer, loaded from a single POSDetail row
 * on top of the product data the base class holds. The constructor runs the detail query and
 * copies the row into properties. The six codelist values and the movement history are wrapped in
 * Lazy objects, so their lookups run only when first read and are then cached for the life of the
 * instance. Derived types supply the serial-number type and decide how to expose the protected
 * quantity, serial and tag values. GetBarcodeMatchingFields runs its own query each call and
 * reports which identifiers of this record equal a scanned code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.PosMaterials
{
   public abstract class PosMaterial : Product
   {
      /// <summary>
      /// Column aliases here are the names FillPosMaterialFieldsFromDataReader reads, so renaming
      /// an alias without changing that method breaks the load.
      /// </summary>
      private const string PosMaterialStatement = @"
         select POSDetail.Pd_Id as PosMaterialInternalId,
                POSDetail.PD_RealID as Id,
                POSDetail.PD_SerialNumber as SerialNumber,
                POSDetail.PD_TagNumber as TagNumber,
                POSDetail.PD_Quantity as Quantity,
                POSDetail.PD_LastDelivered as DeliveryDate,
                POSDetail.PD_TReserved as PosMaterialTextReserved1,
                POSDetail.PD_LReserved as PosMaterialIntegerReserved1,
                POSDetail.PD_NReserved as PosMaterialDecimalReserved1,
                POSDetail.PD_TReserved2 as PosMaterialTextReserved2,
                POSDetail.PD_LReserved2 as PosMaterialIntegerReserved2,
                POSDetail.PD_NReserved2 as PosMaterialDecimalReserved2,
                POSDetail.PD_CL1 as PosMaterialCL1,
                POSDetail.PD_CL2 as PosMaterialCL2,
                POSDetail.PD_CL3 as PosMaterialCL3,
                POSDetail.PD_CL4 as PosMaterialCL4,
                POSDetail.PD_CL5 as PosMaterialCL5,
                POSDetail.PD_CL6 as PosMaterialCL6
         from POSDetail
         where POSDetail.PD_ID = @posMaterialId";

      /// <summary>
      /// Each selected expression is true only when its column is non-null and equals the code. The
      /// where clause returns a row only if at least one of them matches. Example: for a record
      /// with tag 'A1' and a null serial, scanning 'A1' gives TagNumber true and SerialNumber
      /// false, because a null column fails the is not null test before the comparison.
      /// </summary>
      private const string PosMarialBarcodeMatchingFieldsStatement = @"
       select  ProdBarCode.PRDBC_ID is not null and ProdBarCode.PRDBC_ID = @barcode as Barcode,
               POSDetail.PD_TagNumber is not null and POSDetail.PD_TagNumber = @barcode as TagNumber,         
               POSDetail.PD_SerialNumber is not null and POSDetail.PD_SerialNumber = @barcode as SerialNumber
                from POSDetail         
                     left join ProdBarCode
                       on ProdBarCode.PRD_ID = POSDetail.PRD_ID
              where POSDetail.PD_ID = @posMaterialId 
                 and (ProdBarCode.PRDBC_ID = @barcode
                      or POSDetail.PD_TagNumber = @barcode
                      or POSDetail.PD_SerialNumber = @barcode)";

      private readonly Customer _customer;
      /// <summary>
      /// Each holds a deferred lookup of the codelist item for the matching PD_CL column; set once
      /// by FillPosMaterialFieldsFromDataReader.
      /// </summary>
      private Lazy<CodelistItem> _posMaterialCodelist1Value;
      private Lazy<CodelistItem> _posMaterialCodelist2Value;
      private Lazy<CodelistItem> _posMaterialCodelist3Value;
      private Lazy<CodelistItem> _posMaterialCodelist4Value;
      private Lazy<CodelistItem> _posMaterialCodelist5Value;
      private Lazy<CodelistItem> _posMaterialCodelist6Value;
      /// <summary>
      /// Built on first GetHistoricalMovements call and reused afterwards.
      /// </summary>
      private Lazy<PosMaterialMovementCollection> _posMaterialMovementCollection;

      /// <summary>
      /// The base constructor runs with productId before the detail query, so product data is
      /// available independently of the POSDetail row.
      /// </summary>
      internal PosMaterial(Customer customer, int posMaterialInternalId, int productId) : base(productId)
      {
         this._customer = customer;

         using (DbDataReaderRow dataReaderRow =
            DatabaseContext.Current.Database.ExecuteQueryTopOne(PosMaterialStatement, true, new DbIntParameter("posMaterialId", posMaterialInternalId)))
         {
            // A missing detail row stops construction, so no instance exists with unfilled fields.
            if (dataReaderRow == null)
            {
               throw new RecordNotFoundException();
            }

            FillPosMaterialFieldsFromDataReader(dataReaderRow);
         }

         // Created after the fields are filled because the movement collection receives this fully
         // loaded instance.
         _posMaterialMovementCollection = new Lazy<PosMaterialMovementCollection>(() => new PosMaterialMovementCollection(this));
      }

      /// <summary>
      /// Falls back to 0 if the column comes back null.
      /// </summary>
      public int PosMaterialInternalId { get; private set; }

      public string PosMaterialId { get; private set; }

      public Customer Customer
      {
         get { return _customer; }
      }

      public DateTime? DeliveryDate { get; private set; }

      /// <summary>
      /// Reading this triggers the codelist lookup once; it is null when the stored key was null,
      /// without any lookup.
      /// </summary>
      public CodelistItem PosMaterialCodelist1Value
      {
         get { return _posMaterialCodelist1Value.Value; }
      }

      public CodelistItem PosMaterialCodelist2Value
      {
         get { return _posMaterialCodelist2Value.Value; }
      }

      public CodelistItem PosMaterialCodelist3Value
      {
         get { return _posMaterialCodelist3Value.Value; }
      }

      public CodelistItem PosMaterialCodelist4Value
      {
         get { return _posMaterialCodelist4Value.Value; }
      }

      public CodelistItem PosMaterialCodelist5Value
      {
         get { return _posMaterialCodelist5Value.Value; }
      }

      public CodelistItem PosMaterialCodelist6Value
      {
         get { return _posMaterialCodelist6Value.Value; }
      }

      public string PosMaterialTextField1 { get; private set; }

      public int? PosMaterialIntegerField1 { get; private set; }

      public decimal? PosMaterialDecimalField1 { get; private set; }

      public string PosMaterialTextField2 { get; private set; }

      public int? PosMaterialIntegerField2 { get; private set; }

      public decimal? PosMaterialDecimalField2 { get; private set; }

      /// <summary>
      /// Kept protected so derived types can expose these according to their serial-number type.
      /// </summary>
      protected decimal? PosMaterialQuantity { get; private set; }

      protected string PosMaterialSerialNumber { get; private set; }

      protected string PosMaterialTagNumber { get; private set; }

      /// <summary>
      /// Supplied by each derived type.
      /// </summary>
      public abstract PosMaterialSerialNumberType PosMaterialSerialNumberType { get; }

      /// <summary>
      /// Returns the same cached collection on every call.
      /// </summary>
      public PosMaterialMovementCollection GetHistoricalMovements()
      {
         return _posMaterialMovementCollection.Value;
      }

      /// <summary>
      /// Static, so captions can be read without loading a record; each access asks
      /// CustomLabelLoader again.
      /// </summary>
      public static string PosMaterialCodelist1Label
      {
         get { return CustomLabelLoader.GetLabel(CustomLabel.PosMaterialCodelist1); }
      }

      public static string PosMaterialCodelist2Label
      {
         get { return CustomLabelLoader.GetLabel(CustomLabel.PosMaterialCodelist2); }
      }

      public static string PosMaterialCodelist3Label
      {
         get { return CustomLabelLoader.GetLabel(CustomLabel.PosMaterialCodelist3); }
      }

      public static string PosMaterialCodelist4Label
      {
         get { return CustomLabelLoader.GetLabel(CustomLabel.PosMaterialCodelist4); }
      }

      public static string PosMaterialCodelist5Label
      {
         get { return CustomLabelLoader.GetLabel(CustomLabel.PosMaterialCodelist5); }
      }

      public static string PosMaterialCodelist6Label
      {
         get { return CustomLabelLoader.GetLabel(CustomLabel.PosMaterialCodelist6); }
      }

      public static string PosMaterialTextField1Label
      {
         get { return CustomLabelLoader.GetLabel(CustomLabel.PosMaterialCustomText1); }
      }

      public static string PosMaterialIntegerField1Label
      {
         get { return CustomLabelLoader.GetLabel(CustomLabel.PosMaterialCustomInteger1); }
      }

      public static string PosMaterialDecimalField1Label
      {
         get { return CustomLabelLoader.GetLabel(CustomLabel.PosMaterialCustomDecimal1); }
      }

      public static string PosMaterialTextField2Label
      {
         get { return CustomLabelLoader.GetLabel(CustomLabel.PosMaterialCustomText2); }
      }

      public static string PosMaterialIntegerField2Label
      {
         get { return CustomLabelLoader.GetLabel(CustomLabel.PosMaterialCustomInteger2); }
      }

      public static string PosMaterialDecimalField2Label
      {
         get { return CustomLabelLoader.GetLabel(CustomLabel.PosMaterialCustomDecimal2); }
      }

      /// <summary>
      /// Order of results is Barcode, SerialNumber, TagNumber, and several entries can appear if
      /// the code matches more than one identifier.
      /// </summary>
      public IEnumerable<PosMaterialBarcodeMatchingField> GetBarcodeMatchingFields(string barcode)
      {
         List<PosMaterialBarcodeMatchingField> barcodeMatchingFields = new List<PosMaterialBarcodeMatchingField>();

         using (DbDataReaderRow dataReaderRow =
            DatabaseContext.Current.Database.ExecuteQueryTopOne(PosMarialBarcodeMatchingFieldsStatement, true,
                                                                new DbIntParameter("posMaterialId", PosMaterialInternalId),
                                                                new DbStringParameter("barcode", barcode)))
         {
            // No row means nothing matched, so an empty list is returned rather than null.
            if (dataReaderRow != null)
            {
               // Reading Value without a null check relies on the query: a row exists only when
               // the code is non-null, and then each expression yields true or false, never null.
               if (dataReaderRow.GetBoolValue("Barcode").Value)
               {
                  barcodeMatchingFields.Add(PosMaterialBarcodeMatchingField.Barcode);
               }

               if (dataReaderRow.GetBoolValue("SerialNumber").Value)
               {
                  barcodeMatchingFields.Add(PosMaterialBarcodeMatchingField.SerialNumber);
               }

               if (dataReaderRow.GetBoolValue("TagNumber").Value)
               {
                  barcodeMatchingFields.Add(PosMaterialBarcodeMatchingField.TagNumber);
               }
            }
         }

         return barcodeMatchingFields;
      }

      /// <summary>
      /// Must run before any Lazy field is read, since it creates them.
      /// </summary>
      private void FillPosMaterialFieldsFromDataReader(DbDataReaderRow dataReaderRow)
      {
         PosMaterialInternalId = dataReaderRow.GetIntValue("PosMaterialInternalId").GetValueOrDefault();
         PosMaterialId = dataReaderRow.GetStringValue("Id");

         DeliveryDate = dataReaderRow.GetDateTimeValue("DeliveryDate");

         // Keys are read into locals so each Lazy closure captures its own value, not the reader,
         // which is disposed once the constructor's using block ends.
         int? codelist1Key = dataReaderRow.GetIntValue("PosMaterialCL1");
         int? codelist2Key = dataReaderRow.GetIntValue("PosMaterialCL2");
         int? codelist3Key = dataReaderRow.GetIntValue("PosMaterialCL3");
         int? codelist4Key = dataReaderRow.GetIntValue("PosMaterialCL4");
         int? codelist5Key = dataReaderRow.GetIntValue("PosMaterialCL5");
         int? codelist6Key = dataReaderRow.GetIntValue("PosMaterialCL6");

         // A null key short-circuits to null; otherwise the key is looked up in its own codelist,
         // keyed PosDetailCodelist1 to 6.
         _posMaterialCodelist1Value = new Lazy<CodelistItem>(() => codelist1Key == null ? null :
            CodelistItemCollection.GetCodelistItem(CodelistItemId.PosDetailCodelist1, codelist1Key.Value));
         _posMaterialCodelist2Value = new Lazy<CodelistItem>(() => codelist2Key == null ? null :
            CodelistItemCollection.GetCodelistItem(CodelistItemId.PosDetailCodelist2, codelist2Key.Value));
         _posMaterialCodelist3Value = new Lazy<CodelistItem>(() => codelist3Key == null ? null :
            CodelistItemCollection.GetCodelistItem(CodelistItemId.PosDetailCodelist3, codelist3Key.Value));
         _posMaterialCodelist4Value = new Lazy<CodelistItem>(() => codelist4Key == null ? null :
            CodelistItemCollection.GetCodelistItem(CodelistItemId.PosDetailCodelist4, codelist4Key.Value));
         _posMaterialCodelist5Value = new Lazy<CodelistItem>(() => codelist5Key == null ? null :
            CodelistItemCollection.GetCodelistItem(CodelistItemId.PosDetailCodelist5, codelist5Key.Value));
         _posMaterialCodelist6Value = new Lazy<CodelistItem>(() => codelist6Key == null ? null :
            CodelistItemCollection.GetCodelistItem(CodelistItemId.PosDetailCodelist6, codelist6Key.Value));

         PosMaterialTextField1 = dataReaderRow.GetStringValue("PosMaterialTextReserved1");
         PosMaterialTextField2 = dataReaderRow.GetStringValue("PosMaterialTextReserved2");

         PosMaterialIntegerField1 = dataReaderRow.GetIntValue("PosMaterialIntegerReserved1");
         PosMaterialIntegerField2 = dataReaderRow.GetIntValue("PosMaterialIntegerReserved2");

         PosMaterialDecimalField1 = dataReaderRow.GetDecimalValue("PosMaterialDecimalReserved1");
         PosMaterialDecimalField2 = dataReaderRow.GetDecimalValue("PosMaterialDecimalReserved2");

         // Quantity, serial and tag are kept for derived types regardless of which kind is being
         // built.
         PosMaterialQuantity = dataReaderRow.GetDecimalValue("Quantity");
         PosMaterialSerialNumber = dataReaderRow.GetStringValue("SerialNumber");
         PosMaterialTagNumber = dataReaderRow.GetStringValue("TagNumber");
      }
   }
}
