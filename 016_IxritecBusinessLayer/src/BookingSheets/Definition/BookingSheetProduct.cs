/*
 * Loads the assignment of one product to one booking sheet product group, selected by group id and
 * product id, and exposes its settings. Related entities are wrapped in Lazy and built on first
 * access; only the campaign is built during loading. The custom field labels are static and are
 * read through CustomLabelLoader on every access. CheckIfExists runs the same lookup without
 * loading any values.
 */
using System;
using System.Linq;
using Ixritec.BusinessLayer.Budgets;
using Ixritec.BusinessLayer.Campaigns;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.BookingSheets.Definition
{
   public class BookingSheetProduct
   {
      #region Constructor

      /// <summary>
      /// Throws RecordNotFoundException when the group has no row for this product.
      /// </summary>
      internal BookingSheetProduct(BookingSheetProductGroup bookingSheetProductGroup, int productId)
      {
         using var bookingSheetProductRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(BookingSheetProductStatement, true,
            new DbIntParameter("productGroupId", bookingSheetProductGroup.ProductGroupInternalId),
            new DbIntParameter("productId", productId));

         if (bookingSheetProductRow == null)
         {
            // Should't really happen since this entity is automagically created.

            throw new Infrastructure.RecordNotFoundException();
         }

         FillFieldsFromDataReader(bookingSheetProductRow);
      }

      #endregion

      #region Properties

      /// <summary>
      /// Null when the assignment has no unit name. Otherwise the unit is resolved by name among
      /// the product's packages, which also loads Product on first access.
      /// </summary>
      public ProductPackage DefaultUnit => _unit.Value;

      /// <summary>
      /// Declared nullable, but loading stores GetValueOrDefault, so a missing sequence number
      /// reads as 0, not null.
      /// </summary>
      public int? BookingSheetSequenceNumber { get; internal set; }

      public Campaign Campaign { get; internal set; }

      public BudgetData BudgetData => _budgetData.Value;

      public CodelistItem Codelist1Value => _codelist1Value.Value;

      public CodelistItem Codelist2Value => _codelist2Value.Value;

      public CodelistItem Codelist3Value => _codelist3Value.Value;

      public CodelistItem Codelist4Value => _codelist4Value.Value;

      public CodelistItem Codelist5Value => _codelist5Value.Value;

      public CodelistItem Codelist6Value => _codelist6Value.Value;

      /// <summary>
      /// These labels do not depend on any instance and are looked up again on each read.
      /// </summary>
      public static string Codelist1Label => CustomLabelLoader.GetLabel(CustomLabel.BookingSheetProductCodelist1);
      public static string Codelist2Label => CustomLabelLoader.GetLabel(CustomLabel.BookingSheetProductCodelist2);
      public static string Codelist3Label => CustomLabelLoader.GetLabel(CustomLabel.BookingSheetProductCodelist3);
      public static string Codelist4Label => CustomLabelLoader.GetLabel(CustomLabel.BookingSheetProductCodelist4);
      public static string Codelist5Label => CustomLabelLoader.GetLabel(CustomLabel.BookingSheetProductCodelist5);
      public static string Codelist6Label => CustomLabelLoader.GetLabel(CustomLabel.BookingSheetProductCodelist6);

      public string TextField { get; internal set; }

      public int? IntegerField { get; internal set; }

      public decimal? DecimalField { get; internal set; }

      public string TextField2 { get; internal set; }

      public int? IntegerField2 { get; internal set; }

      public decimal? DecimalField2 { get; internal set; }

      public static string TextField1Label => CustomLabelLoader.GetLabel(CustomLabel.BookingSheetProductCustomText);
      public static string TextField2Label => CustomLabelLoader.GetLabel(CustomLabel.BookingSheetProductCustomText2);
      public static string DecimalField1Label => CustomLabelLoader.GetLabel(CustomLabel.BookingSheetProductCustomDecimal);
      public static string DecimalField2Label => CustomLabelLoader.GetLabel(CustomLabel.BookingSheetProductCustomDecimal2);
      public static string IntegerField1Label => CustomLabelLoader.GetLabel(CustomLabel.BookingSheetProductCustomInteger);
      public static string IntegerField2Label => CustomLabelLoader.GetLabel(CustomLabel.BookingSheetProductCustomInteger2);

      public Product Product => _product.Value;

      /// <summary>
      /// The lazy budget reads this id only when BudgetData is first accessed.
      /// </summary>
      internal int? BudgetInternalId { get; private set; }

      #endregion

      #region Interal code

      /// <summary>
      /// A null group does not throw here; the ?. operator passes a null group id to the query.
      /// </summary>
      internal static bool CheckIfExists(BookingSheetProductGroup bookingSheetProductGroup, int productId)
      {

         using (var reader = DatabaseContext.Current.Database.ExecuteQueryTopOne(ExistsBookingSheetProductStatement, true,
            new DbIntParameter("productGroupId", bookingSheetProductGroup?.ProductGroupInternalId), 
            new DbIntParameter("productId", productId)))
         {
            // The query selects a constant, so only whether a row came back matters.
            return reader != null;
         }
      }

      #endregion
      #region Private code

      private Lazy<ProductPackage> _unit;
      private Lazy<CodelistItem> _codelist1Value;
      private Lazy<CodelistItem> _codelist2Value;
      private Lazy<CodelistItem> _codelist3Value;
      private Lazy<CodelistItem> _codelist4Value;
      private Lazy<CodelistItem> _codelist5Value;
      private Lazy<CodelistItem> _codelist6Value;
      private Lazy<BudgetData> _budgetData;
      private Lazy<Product> _product;

      private const string BookingSheetProductStatement =
@"
         select BookingSheetProductAssignment.PRD_ID as ProductId,
                BookingSheetProductAssignment.BSPA_SeqNo as BookingSheetSequenceNumber,
                BookingSheetProductAssignment.BSPA_PackagingUnit as DefaultUnitName,
                BookingSheetProductAssignment.MA_ID as CampaignId,
                BookingSheetProductAssignment.BSPA_CL1 as Codelist1,
                BookingSheetProductAssignment.BSPA_CL2 as Codelist2,
                BookingSheetProductAssignment.BSPA_CL3 as Codelist3,
                BookingSheetProductAssignment.BSPA_CL4 as Codelist4,
                BookingSheetProductAssignment.BSPA_CL5 as Codelist5,
                BookingSheetProductAssignment.BSPA_CL6 as Codelist6,
                BookingSheetProductAssignment.BSPA_TReserved as TextField,
                BookingSheetProductAssignment.BSPA_LReserved as IntegerField,
                BookingSheetProductAssignment.BSPA_NReserved as DecimalField,
                BookingSheetProductAssignment.BSPA_TReserved2 as TextField2,
                BookingSheetProductAssignment.BSPA_LReserved2 as IntegerField2,
                BookingSheetProductAssignment.BSPA_NReserved2 as DecimalField2,
                BookingSheetProductAssignment.BUD_ID as BudgetId
           from BookingSheetProductAssignment
          where BookingSheetProductAssignment.BSPG_ID = @productGroupId
            and BookingSheetProductAssignment.PRD_ID = @productId";

      private const string ExistsBookingSheetProductStatement =
@"
         select 1
           from BookingSheetProductAssignment
          where BookingSheetProductAssignment.BSPG_ID = @productGroupId
            and BookingSheetProductAssignment.PRD_ID = @productId";

      /// <summary>
      /// Every value is copied out of the row here. The reader is disposed when the constructor
      /// returns, so none of the lambdas may touch it.
      /// </summary>
      private void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow)
      {
         // A null database value becomes 0 at this point, as the sequence number property notes.
         BookingSheetSequenceNumber = dataReaderRow.GetIntValue("BookingSheetSequenceNumber").GetValueOrDefault();

         var campaignId = dataReaderRow.GetIntValue("CampaignId");
         // Built eagerly, unlike the other references, so loading a product also loads its
         // campaign.
         Campaign = campaignId == null ? null : new Campaign(campaignId.Value);

         var productId = dataReaderRow.GetIntValue("ProductId").GetValueOrDefault();
         // A missing product id becomes 0, and the Product for that id is only built when first
         // read.
         _product = new Lazy<Product>(() => new Product(productId));

         var unitName = dataReaderRow.GetStringValue("DefaultUnitName");
         // Resolves the product before the unit, so the product lazy must already be assigned when
         // this lambda runs.
         _unit = new Lazy<ProductPackage>(() => _product.Value == null || unitName == null ? null : _product.Value.GetPackage(unitName));

         // The six keys stay nullable, so an empty codelist column can be told apart from a key of
         // 0.
         var codelist1Key = dataReaderRow.GetIntValue("Codelist1");
         var codelist2Key = dataReaderRow.GetIntValue("Codelist2");
         var codelist3Key = dataReaderRow.GetIntValue("Codelist3");
         var codelist4Key = dataReaderRow.GetIntValue("Codelist4");
         var codelist5Key = dataReaderRow.GetIntValue("Codelist5");
         var codelist6Key = dataReaderRow.GetIntValue("Codelist6");

         // All six codelist lazies follow the same rule: a null key gives null without a lookup,
         // and otherwise the item is fetched from that slot's own codelist, 1 to 6.
         _codelist1Value = new Lazy<CodelistItem>(() =>
         {
            if (!codelist1Key.HasValue)
            {
               return null;
            }

            return CodelistItemCollection.GetCodelistItem(CodelistItemId.BookingSheetProductAssignmentCodelist1, codelist1Key.Value);
         });
         _codelist2Value = new Lazy<CodelistItem>(() =>
         {
            if (!codelist2Key.HasValue)
            {
               return null;
            }

            return CodelistItemCollection.GetCodelistItem(CodelistItemId.BookingSheetProductAssignmentCodelist2, codelist2Key.Value);
         });
         _codelist3Value = new Lazy<CodelistItem>(() =>
         {
            if (!codelist3Key.HasValue)
            {
               return null;
            }

            return CodelistItemCollection.GetCodelistItem(CodelistItemId.BookingSheetProductAssignmentCodelist3, codelist3Key.Value);
         });
         _codelist4Value = new Lazy<CodelistItem>(() =>
         {
            if (!codelist4Key.HasValue)
            {
               return null;
            }

            return CodelistItemCollection.GetCodelistItem(CodelistItemId.BookingSheetProductAssignmentCodelist4, codelist4Key.Value);
         });
         _codelist5Value = new Lazy<CodelistItem>(() =>
         {
            if (!codelist5Key.HasValue)
            {
               return null;
            }

            return CodelistItemCollection.GetCodelistItem(CodelistItemId.BookingSheetProductAssignmentCodelist5, codelist5Key.Value);
         });
         _codelist6Value = new Lazy<CodelistItem>(() =>
         {
            if (!codelist6Key.HasValue)
            {
               return null;
            }

            return CodelistItemCollection.GetCodelistItem(CodelistItemId.BookingSheetProductAssignmentCodelist6, codelist6Key.Value);
         });

         // The custom fields keep database nulls as null, unlike the sequence number.
         DecimalField = dataReaderRow.GetDecimalValue("DecimalField");
         DecimalField2 = dataReaderRow.GetDecimalValue("DecimalField2");
         IntegerField = dataReaderRow.GetIntValue("IntegerField");
         IntegerField2 = dataReaderRow.GetIntValue("IntegerField2");
         TextField = dataReaderRow.GetStringValue("TextField");
         TextField2 = dataReaderRow.GetStringValue("TextField2");

         BudgetInternalId = dataReaderRow.GetIntValue("BudgetId");
         // No budget id gives null; otherwise BudgetData is built for that id on first access.
         _budgetData = new Lazy<BudgetData>(() => BudgetInternalId == null ? null : new BudgetData(BudgetInternalId.Value));
      }

      #endregion
   }
}
