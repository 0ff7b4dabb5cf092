using System;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Groups;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Products;
using Ixritec.BusinessLayer.SalesTeams;

namespace Ixritec.BusinessLayer.Budgets
{
   /// <summary>
   /// Read-only snapshot of one Budget row. Related objects are only resolved when their properties
   /// are first read.
   /// </summary>
   public class BudgetData
   {
      private Lazy<CodelistItem> _codelist1Value;
      private Lazy<CodelistItem> _codelist2Value;
      private Lazy<CodelistItem> _codelist3Value;
      private Lazy<CodelistItem> _codelist4Value;
      private Lazy<CodelistItem> _codelist5Value;
      private Lazy<CodelistItem> _codelist6Value;
      private Lazy<SalesTeam> _salesTeam;
      private Lazy<ProductGroup> _productGroup;
      private Lazy<ProductCategory> _productCategory;

      /// <summary>
      /// IsSpendable is computed in SQL. A set GRP_IDPrd or PRC_ID whose row is missing from the
      /// left join makes it false. Unlike the filter, this does not check the group's date range.
      /// </summary>
      private const string SelectStatement = @"
         SELECT Budget.BUD_ID as BudgetInternalId,
                Budget.BUD_Name as Name,
                Budget.BUD_RealID as Id,
                Budget.BUD_AllowOverspending as OverspendingAllowed,
                Budget.BUD_AllowSecodaryUser as SecondaryTerritoryUserAllowed,
                Budget.BUD_ValidFrom as ValidFrom,
                Budget.BUD_ValidTill as ValidTill,
                Budget.BUD_CL1 as Codelist1Value,
                Budget.BUD_CL2 as Codelist2Value,
                Budget.BUD_CL3 as Codelist3Value,
                Budget.BUD_CL4 as Codelist4Value,
                Budget.BUD_CL5 as Codelist5Value,
                Budget.BUD_CL6 as Codelist6Value,
                Budget.BUD_TReserved as TextField,
                Budget.BUD_NReserved as DecimalField,
                Budget.BUD_LReserved as IntegerField,
                Budget.BUD_Note as Note,
                Budget.ST_Id as SalesTeamId,
                GroupDefinition.GRP_ID as ProductGroupId,
                ProdCat.PRC_ID as ProductCategoryId,
                (    (   (Budget.GRP_IDPrd is null)   
                      or (GroupDefinition.GRP_ID is not null)
                     )
                 and (   (Budget.PRC_ID is null)   
                      or (ProdCat.PRC_ID is not null)
                     )
                ) as IsSpendable
         from Budget
            left outer join GroupDefinition
              on GroupDefinition.GRP_ID = Budget.GRP_IDPrd
            left outer join ProdCat
              on ProdCat.PRC_ID = Budget.PRC_ID
         where Budget.BUD_ID = @budgetId";

      /// <summary>
      /// Throws RecordNotFoundException when no budget row has this id.
      /// </summary>
      internal BudgetData(int budgetInternalId)
      {
         BudgetInternalId = budgetInternalId;
         using (DbDataReaderRow budgetDataReader = DatabaseContext.Current.Database.ExecuteQueryTopOne(SelectStatement,
                                                                                                       true,
                                                                                                       new DbIntParameter("budgetId", BudgetInternalId)))
         {
            if (budgetDataReader == null)
            {
               // Stops here so the object never exists with unfilled fields.
               throw new RecordNotFoundException();
            }
            FillFieldsFromDataReader(budgetDataReader);
         }
      }

      private void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow)
      {
         IntegerField = dataReaderRow.GetIntValue("IntegerField");
         Id = dataReaderRow.GetStringValue("Id", true);
         Name = dataReaderRow.GetStringValue("Name", true);
         Note = dataReaderRow.GetStringValue("Note", true);
         TextField = dataReaderRow.GetStringValue("TextField", true);
         ValidFrom = dataReaderRow.GetDateTimeValue("ValidFrom");
         ValidTill = dataReaderRow.GetDateTimeValue("ValidTill");
         // These columns are assumed to be non-null; a null value would make .Value throw.
         OverspendingAllowed = dataReaderRow.GetBoolValue("OverspendingAllowed").Value;
         SecondaryTerritoryUserAllowed = dataReaderRow.GetBoolValue("SecondaryTerritoryUserAllowed").Value;
         IsSpendable = dataReaderRow.GetBoolValue("IsSpendable").Value;
         DecimalField = dataReaderRow.GetDecimalValue("DecimalField");

         // Only the keys are captured now, so codelist lookups cost nothing unless the value is
         // actually read.
         int? codelist1Key = dataReaderRow.GetIntValue("Codelist1Value");
         int? codelist2Key = dataReaderRow.GetIntValue("Codelist2Value");
         int? codelist3Key = dataReaderRow.GetIntValue("Codelist3Value");
         int? codelist4Key = dataReaderRow.GetIntValue("Codelist4Value");
         int? codelist5Key = dataReaderRow.GetIntValue("Codelist5Value");
         int? codelist6Key = dataReaderRow.GetIntValue("Codelist6Value");
         _codelist1Value = new Lazy<CodelistItem>(() => codelist1Key.HasValue ? CodelistItemCollection.GetCodelistItem(CodelistItemId.BudgetCodelist1, codelist1Key.Value) : null);
         _codelist2Value = new Lazy<CodelistItem>(() => codelist2Key.HasValue ? CodelistItemCollection.GetCodelistItem(CodelistItemId.BudgetCodelist2, codelist2Key.Value) : null);
         _codelist3Value = new Lazy<CodelistItem>(() => codelist3Key.HasValue ? CodelistItemCollection.GetCodelistItem(CodelistItemId.BudgetCodelist3, codelist3Key.Value) : null);
         _codelist4Value = new Lazy<CodelistItem>(() => codelist4Key.HasValue ? CodelistItemCollection.GetCodelistItem(CodelistItemId.BudgetCodelist4, codelist4Key.Value) : null);
         _codelist5Value = new Lazy<CodelistItem>(() => codelist5Key.HasValue ? CodelistItemCollection.GetCodelistItem(CodelistItemId.BudgetCodelist5, codelist5Key.Value) : null);
         _codelist6Value = new Lazy<CodelistItem>(() => codelist6Key.HasValue ? CodelistItemCollection.GetCodelistItem(CodelistItemId.BudgetCodelist6, codelist6Key.Value) : null);
         int? salesTeamId = dataReaderRow.GetIntValue("SalesTeamId");
         _salesTeam = new Lazy<SalesTeam>(() => salesTeamId.HasValue ? new SalesTeam(salesTeamId.Value) : null);
         // These ids come from the joined tables, not from Budget, so they are null when the
         // referenced group or category no longer exists.
         int? productGroupId = dataReaderRow.GetIntValue("ProductGroupId");
         int? productCategoryId = dataReaderRow.GetIntValue("ProductCategoryId");
         _productGroup = new Lazy<ProductGroup>(() => productGroupId.HasValue ? new ProductGroup(productGroupId.Value) : null);
         _productCategory = new Lazy<ProductCategory>(() => productCategoryId.HasValue ? new ProductCategory(productCategoryId.Value) : null);
      }

      /// <summary>
      ///   Gets the internal identifier of the budget
      /// </summary>
      public int BudgetInternalId { get; private set; }

      /// <summary>
      ///   Gets the name of the budget
      /// </summary>
      public string Name { get; private set; }

      /// <summary>
      ///   Gets the id of the budget
      /// </summary>
      public string Id { get; private set; }

      /// <summary>
      ///   Gets the valid from date of the budget
      /// </summary>
      public DateTime? ValidFrom { get; private set; }

      /// <summary>
      ///   Gets the valid till date of the budget
      /// </summary>
      public DateTime? ValidTill { get; private set; }

      /// <summary>
      ///   Gets a value indicating whether overspending is allowed
      /// </summary>
      public bool OverspendingAllowed { get; private set; }

      /// <summary>
      ///   Gets a value indicating whether the acceptance of the order by a secondary territory user is allowed
      /// </summary>
      internal bool SecondaryTerritoryUserAllowed { get; private set; }

      /// <summary>
      ///   Gets a value indicating whether this budget is spendable on customer orders
      /// </summary>
      public bool IsSpendable { get; private set; }
 
      /// <summary>
      ///   Gets the codelist value for Codelist1 or null if there is no value.
      /// </summary>
      public CodelistItem Codelist1Value
      {
         get
         {
            // The lazy field is null only before FillFieldsFromDataReader has run.
            return _codelist1Value != null ? _codelist1Value.Value : null;
         }
      }

      /// <summary>
      ///   Gets the codelist value for Codelist2 or null if there is no value.
      /// </summary>
      public CodelistItem Codelist2Value
      {
         get
         {
            return _codelist2Value != null ? _codelist2Value.Value : null;
         }
      }

      /// <summary>
      ///   Gets the codelist value for Codelist3 or null if there is no value.
      /// </summary>
      public CodelistItem Codelist3Value
      {
         get
         {
            return _codelist3Value != null ? _codelist3Value.Value : null;
         }
      }

      /// <summary>
      ///   Gets the codelist value for Codelist4 or null if there is no value.
      /// </summary>
      public CodelistItem Codelist4Value
      {
         get
         {
            return _codelist4Value != null ? _codelist4Value.Value : null;
         }
      }

      /// <summary>
      ///   Gets the codelist value for Codelist5 or null if there is no value.
      /// </summary>
      public CodelistItem Codelist5Value
      {
         get
         {
            return _codelist5Value != null ? _codelist5Value.Value : null;
         }
      }

      /// <summary>
      ///   Gets the codelist value for Codelist6 or null if there is no value.
      /// </summary>
      public CodelistItem Codelist6Value
      {
         get
         {
            return _codelist6Value != null ? _codelist6Value.Value : null;
         }
      }

      /// <summary>
      ///   Gets the text field
      /// </summary>
      public string TextField { get; private set; }

      /// <summary>
      ///   Gets the integer field
      /// </summary>
      public int? IntegerField { get; private set; }

      /// <summary>
      ///   Gets the decimal field
      /// </summary>
      public decimal? DecimalField { get; private set; }

      /// <summary>
      ///   Gets the note
      /// </summary>
      public string Note { get; private set; }

      /// <summary>
      ///   Gets the sales team
      /// </summary>
      public SalesTeam SalesTeam
      {
         get
         {
            // Returns null when the budget has no sales team. A SalesTeam is constructed on first
            // access.
            return _salesTeam.Value;
         }
      }

      /// <summary>
      ///   Gets the product group of the budget. The budget is spendable on this product group. Optional.
      /// </summary>
      public ProductGroup ProductGroup
      {
         get
         {
            return _productGroup.Value;
         }
      }

      /// <summary>
      ///   Gets the product category of the budget. The budget is spendable on all products in this product category.
      ///   If there is no product category the budget can be spend on all products.
      /// </summary>
      public ProductCategory ProductCategory
      {
         get
         {
            return _productCategory.Value;
         }
      }
   }
}
