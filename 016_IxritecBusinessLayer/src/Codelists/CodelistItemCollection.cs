/*
 * Lists codelist items keyed by CL_Key. Each constructor gives the base collection a key column, a
 * table or subquery, a condition fragment and its parameters. The variants restrict items by
 * codelist id alone, by one sales team through CodelistST, by a user and a customer who share a
 * sales team, or by a custom configured SQL source for order row types. The base collection turns
 * keys into objects through Load, which builds a CodelistItem from whichever of the two id fields
 * the constructor set. Most constructors sort by sequence number, with missing numbers last, and
 * then by text.
 */
namespace Ixritec.BusinessLayer.Codelists
{
   using System.Collections.Generic;
   using System.Linq;
   using Ixritec.BusinessLayer.Documents.Orders;
   using Ixritec.BusinessLayer.Infrastructure;
   using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
   using Ixritec.BusinessLayer.Products;
   using Ixritec.BusinessLayer.SalesTeams;
   using Ixritec.BusinessLayer.Users;
   using Ixritec.BusinessLayer.Customers;

   public class CodelistItemCollection : BusinessObjectCollection<int, CodelistItem>
   {
      private const string OnlyCodeListStatement =
         @"
         and Codelist.CL_ID = @clId";

      private const string OnlyMultiSTData = @"
         and exists (select 1 from CodelistST
                       join CustomerST 
                           on CustomerST.ST_ID = CodelistST.ST_ID
                              and CUS_ID = @cusID
                       join User_tabST 
                           on User_tabST.ST_ID = CodelistST.ST_ID
                              and USR_ID = @usrId
                       where Codelist.CL_ID = CodelistST.CL_ID
                           and Codelist.CL_KEY = CodelistST.CL_KEY)";

      private const string OnlyCodelistForSalesTeamsStatement =
         @"
         and Exists (select 1 
                     from CodelistST 
                     where CodelistST.CL_ID = Codelist.CL_ID
                       and CodelistST.CL_KEY = Codelist.CL_KEY
                       and CodelistST.ST_ID = @codelistSalesTeamId)";

      /// <summary>
      /// The %CUSTOM_FIELD% placeholder is replaced with the configured SQL field, so the key
      /// checked against CodelistST is the custom source's column rather than Codelist.CL_KEY. The
      /// field text is spliced into the SQL, not bound as a parameter.
      /// </summary>
      private const string OnlyCustomCodelistForSalesTeamsStatement =
         @"
         and Exists (select 1 
                     from CodelistST 
                     where CodelistST.CL_ID = @clId
                       and CodelistST.CL_KEY = %CUSTOM_FIELD%
                       and CodelistST.ST_ID = @codelistSalesTeamId)";

      private const string OnlyDocumentTypeConfigurationStatement =
         @"
         and (  (not exists (select 1 
                           from DocumentTypeConfiguration 
                          where DocumentTypeConfiguration.CL_ID = Codelist.CL_ID
                            and DocumentTypeConfiguration.CL_Key = Codelist.CL_Key))
             or (exists (select 1 
                           from DocumentTypeConfiguration 
                                join CusGroup
                                  on CusGroup.GRP_ID = DocumentTypeConfiguration.GRP_IDCus_AllowCreate
                                 and CusGroup.CUS_ID = @cusID
                                join GroupDefinition on GroupDefinition.GRP_ID = CusGroup.GRP_ID
                          where DocumentTypeConfiguration.CL_ID = Codelist.CL_ID
                            and DocumentTypeConfiguration.CL_Key = Codelist.CL_Key
                            and Coalesce(date(GroupDefinition.GRP_From), date(@date)) <= date(@date) 
                            and Coalesce(date(GroupDefinition.GRP_Till), date(@date)) >= date(@date)))
             or (exists (select 1 
                           from DocumentTypeConfiguration 
                           where DocumentTypeConfiguration.CL_ID = Codelist.CL_ID
                            and DocumentTypeConfiguration.CL_Key = Codelist.CL_Key
                              and DocumentTypeConfiguration.GRP_IDCus_AllowCreate is null))
             )";

      /// <summary>
      /// Each constructor sets exactly one of these two fields, and Load chooses the CodelistItem
      /// constructor by which one it is.
      /// </summary>
      private readonly CodelistItemId? _codelistInternalId;
      private readonly int? _customCodelistInternalId;

      internal CodelistItemCollection(
         XmlConfigurationSqlParameters documentCustomConfigurationSqlParameters,
         Order orderDraft,
         Product product)
         : base(
            documentCustomConfigurationSqlParameters.SqlField,
            "(" + documentCustomConfigurationSqlParameters.SqlStatement + ")",
            string.Empty, defaultConditionParameters: new DbParameter[2] {
                  new DbIntParameter("@clId", (int)CodelistItemId.OrderRowType),
                  new DbIntParameter("@codelistSalesTeamId", orderDraft.SalesTeam.SalesTeamInternalId)
               })
      {
         _codelistInternalId = CodelistItemId.OrderRowType;
         _customCodelistInternalId = null;

         // Adds the sales-team check on the custom key, together with the default parameters the
         // order configuration gives for this product.
         this.AddDefaultCondition(
            OnlyCustomCodelistForSalesTeamsStatement.Replace(
               "%CUSTOM_FIELD%",
               documentCustomConfigurationSqlParameters.SqlField),
            orderDraft.OrderConfigurationRepository.Value.GetDefaultParameters(product.ProductInternalId, null).ToArray());
      }

      internal CodelistItemCollection(CodelistItemId codelistInternalId)
         : base(
            "CL_Key",
            "Codelist",
            OnlyCodeListStatement,
            new DbParameter[1] {
                  new DbIntParameter("@clId", (int)codelistInternalId)
               })
      {
         _codelistInternalId = codelistInternalId;
         _customCodelistInternalId = null;

         // coalesce(CL_SeqNo,32768) puts items without a sequence number after numbered ones, and
         // ties are broken by CL_TParam. For example, (5,"B"), (null,"A") and (5,"A") sort as
         // (5,"A"), (5,"B"), (null,"A").
         this.SetItemsOrder(
            new SortingDescription(@"coalesce(CL_SeqNo,32768)", SortingDirection.Ascending),
            new SortingDescription(@"CL_TParam", SortingDirection.Ascending));
      }

      internal CodelistItemCollection(CodelistItemId codelistInternalId, SalesTeam salesTeam)
         : base(
            "CL_Key",
            "Codelist",
            @"
         and Codelist.CL_ID = @clId
         and Exists (select 1 
                     from CodelistST 
                     where CodelistST.CL_ID = Codelist.CL_ID
                       and CodelistST.CL_KEY = Codelist.CL_KEY
                       and CodelistST.ST_ID = @codelistSalesTeamId)",
            new DbParameter[2] {
                  new DbIntParameter("@clId", (int)codelistInternalId),
                  new DbIntParameter("@codelistSalesTeamId", salesTeam.SalesTeamInternalId)
               })
      {
         _codelistInternalId = codelistInternalId;
         _customCodelistInternalId = null;

         this.SetItemsOrder(
            new SortingDescription(@"coalesce(CL_SeqNo,32768)", SortingDirection.Ascending),
            new SortingDescription(@"CL_TParam", SortingDirection.Ascending));
      }

      /// <summary>
      /// An item is listed only if a single sales team in CodelistST is linked to both the customer
      /// and the user. For OrderType and CompensationType the document-type condition is appended
      /// as well. The date parameter is read once, when the collection is constructed, and is bound
      /// even when no fragment uses it.
      /// </summary>
      internal CodelistItemCollection(CodelistItemId codelistInternalId, User user, Customer customer)
         : base(
            "CL_Key",
            "Codelist",
            @"
         and Codelist.CL_ID = @clId
         and exists (select 1 from CodelistST
                       join CustomerST 
                           on CustomerST.ST_ID = CodelistST.ST_ID
                              and CUS_ID = @cusID
                       join User_tabST 
                           on User_tabST.ST_ID = CodelistST.ST_ID
                              and USR_ID = @usrId
                       where Codelist.CL_ID = CodelistST.CL_ID
                           and Codelist.CL_KEY = CodelistST.CL_KEY)" + SetFilterForCustomerGroup(codelistInternalId),
            new DbParameter[4] {
                  new DbIntParameter("clId", (int)codelistInternalId),
                  new DbIntParameter("cusID", customer.CustomerInternalId),
                  new DbIntParameter("usrId", user.UserInternalId),
                  new DbDateParameter(
                     "date",
                     CurrentDateTime.Instance.Get())
               })
      {
         _codelistInternalId = codelistInternalId;
         _customCodelistInternalId = null;

         this.SetItemsOrder(
            new SortingDescription(@"coalesce(CL_SeqNo,32768)", SortingDirection.Ascending),
            new SortingDescription(@"CL_TParam", SortingDirection.Ascending));
      }

      /// <summary>
      /// Used for codelists that have no enum member. Items load through the integer CodelistItem
      /// constructor, so their SalesTeams is null.
      /// </summary>
      internal CodelistItemCollection(int customCodelistInternalId)
         : base(
            "CL_Key",
            "Codelist",
            @"
         and Codelist.CL_ID = @clId",
            new DbParameter[1] {
                  new DbIntParameter("@clId", customCodelistInternalId)
               })
      {
         _codelistInternalId = null;
         _customCodelistInternalId = customCodelistInternalId;

         this.SetItemsOrder(
            new SortingDescription(@"coalesce(CL_SeqNo,32768)", SortingDirection.Ascending),
            new SortingDescription(@"CL_TParam", SortingDirection.Ascending));
      }

      /// <summary>
      /// Builds and loads the whole codelist before picking one key, so every call costs a full
      /// list load.
      /// </summary>
      internal static CodelistItem GetCodelistItem(CodelistItemId codelistInternalId, int codelistItemKey)
      {
         var collection = new CodelistItemCollection(codelistInternalId);
         collection.LoadItems();
         return collection.GetCodelistItem(codelistItemKey);
      }

      /// <summary>
      /// Accepts only the codelist builder type, so callers can combine the base filters with its
      /// sales-team filter.
      /// </summary>
      public IEnumerable<int> LoadItems(CodelistItemCollectionFilterBuilder filterBuilder)
      {
         return base.LoadItems(filterBuilder);
      }

      public CodelistItem GetCodelistItem(int codelistItemKey)
      {
         return this.GetObjectByInternalId(codelistItemKey);
      }

      public CodelistItem GetCodelistItemAtIndex(int index)
      {
         return this.GetObjectAtIndex(index);
      }

      /// <summary>
      /// The base collection calls this for each key it needs. It throws RecordNotFoundException if
      /// the row no longer matches the id and key.
      /// </summary>
      protected override CodelistItem Load(int primaryKey)
      {
         if (_codelistInternalId is null)
         {
            return new CodelistItem(_customCodelistInternalId.GetValueOrDefault(), primaryKey);
         }
         else
         {
            return new CodelistItem((CodelistItemId)_codelistInternalId, primaryKey);
         }
      }

      /// <summary>
      /// Static because it runs inside the base-constructor arguments, before the instance exists.
      /// It returns an empty string for other codelists, which leaves the condition unchanged.
      /// </summary>
      private static string SetFilterForCustomerGroup(CodelistItemId codelistInternalId)
      {
         if (codelistInternalId == CodelistItemId.OrderType
            || codelistInternalId == CodelistItemId.CompensationType)
         {
            return OnlyDocumentTypeConfigurationStatement;
         }

         return string.Empty;
      }
   }
}
