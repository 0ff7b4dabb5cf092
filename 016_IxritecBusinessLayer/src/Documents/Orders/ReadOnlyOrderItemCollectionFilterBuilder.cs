/*
 * Builds SQL filter fragments for read-only queries over order rows, where each method adds a
 * Filter to the inherited collection. Payment-state filters use correlated subqueries on
 * PaymentItemORD joined to payments whose cancellation date is null. The budget-discount filter
 * has two parts: it sets the inherited WithStatement to a recursive CTE, then adds a condition
 * that reads that CTE by name. Product filters hand off to category, brand, codelist and full-text
 * helpers, all keyed on OrderRow.PRD_ID.
 */
namespace Ixritec.BusinessLayer.Documents.Orders
{
   using Codelists;
   using Payments;
   using SalesTeams;
   using Products;
   using Customers;
   using Infrastructure.Database.AdditionalObjects.Tables;
   using Infrastructure;
   using Infrastructure.Database.DbWrappers;
   using Products.Filters;

   public class ReadOnlyOrderItemCollectionFilterBuilder 
      : OrderItemCollectionFilterBuilder
      , IPaymentProductCollectionFilterBuilder
   {
      /// <summary>
      /// A row counts as unpaid when no non-cancelled payment references its order id and row id,
      /// so a row whose only payments were cancelled still matches.
      /// </summary>
      private const string OnlyUnPaidOrderItemsStatement = @"
         and OrderRow.ORDR_ID not in (select PaymentItemORD.ORDR_ID
                                        from PaymentItemORD
                                             join Payment
                                               on Payment.PMT_ID = PaymentItemORD.PMT_ID                                          
                                              and Payment.PMT_DateCancelled is null
                                       where PaymentItemORD.ORD_TID = OrderRow.ORD_TID
                                         and PaymentItemORD.ORDR_ID = OrderRow.ORDR_ID)";

      /// <summary>
      /// Mirrors the unpaid statement with "in" instead of "not in", so a row matches once any
      /// non-cancelled payment references it.
      /// </summary>
      private const string OnlyPaidOrderItemsStatement = @"
         and OrderRow.ORDR_ID in (select PaymentItemORD.ORDR_ID
                                    from PaymentItemORD
                                             join Payment
                                               on Payment.PMT_ID = PaymentItemORD.PMT_ID                                          
                                              and Payment.PMT_DateCancelled is null
                                   where PaymentItemORD.ORD_TID = OrderRow.ORD_TID
                                     and PaymentItemORD.ORDR_ID = OrderRow.ORDR_ID)";

      /// <summary>
      /// Rows with zero or negative quantity are excluded by this override.
      /// </summary>
      protected override string OnlyOrderedItemsWithStatement
      {
         get { return " and OrderRow.ORDR_Qty > 0"; }
      }

      public void FilterUnPaidOrderItemsOnly()
      {
         this.AddFilter(new Filter(
            OnlyUnPaidOrderItemsStatement));
      }

      internal void FilterPaidOrderItemsOnly()
      {
         this.AddFilter(new Filter(
            OnlyPaidOrderItemsStatement));
      }

      #region Budgets

      private const string OnlyOrderItemWithBudgetDiscountStatement1 = @"
         WITH splitDiscDescRow(DiscountId, DiscDescRow, RowId, hascomma) AS (
            WITH splitDiscDesc(DiscDescRow, DiscDesc, RowId, hascomma) AS (
               select '', OrderRow.ORDR_DisDesc, OrderRow.ORDR_ID, 1
                 from OrderRow
                where OrderRow.ORD_TID = @ordTid
               union all 
               select substr(DiscDesc, 0, case when instr(DiscDesc, char(10))
                                            then instr(DiscDesc, char(10))
                                            else length(DiscDesc)+1 
                                          end),                                
                      ltrim(substr(DiscDesc, instr(DiscDesc, char(10))), char(10)),                 
                      RowId,
                      instr(DiscDesc, char(10))
                from splitDiscDesc
               where hascomma)
            select '', substr(ltrim(substr(trim(splitDiscDesc.DiscDescRow), instr(trim(splitDiscDesc.DiscDescRow), char(9))), char(9)), 0, instr(ltrim(substr(trim(splitDiscDesc.DiscDescRow), instr(trim(splitDiscDesc.DiscDescRow), char(9))), char(9)), char(9))), splitDiscDesc.RowId, 1
              from splitDiscDesc
             where splitDiscDesc.DiscDescRow != ''
            union all
            select substr(DiscDescRow, 0, case when instr(DiscDescRow, char(9))
                                            then instr(DiscDescRow, char(9))
                                            else length(DiscDescRow)+1 
                                          end),                                
                   ltrim(substr(DiscDescRow, instr(DiscDescRow, char(9))), char(9)),                 
                   RowId,
                   instr(DiscDescRow, char(9))
              from splitDiscDescRow
             where hascomma)";

      /// <summary>
      /// Matches split pieces to ProdDiscount ids. For 'SingleBudget' discounts a BUD_ID must be
      /// set; any other mode needs at least one ProdDiscountBudgetAssignment row. Empty seed ids
      /// are skipped.
      /// </summary>
      private const string OnlyOrderItemWithBudgetDiscountStatement2 = @"
          and OrderRow.ORDR_ID in (select splitDiscDescRow.RowId 
                                             from splitDiscDescRow 
                                                join ProdDiscount
                                                  on ProdDiscount.PRDD_ID = splitDiscDescRow.DiscountId
                                                 and case when (ProdDiscount.PRDD_BudgetAssignment = 'SingleBudget')
                                                       then ProdDiscount.BUD_ID is not null
                                                       else exists (select 1 
                                                                      from ProdDiscountBudgetAssignment
                                                                     where ProdDiscountBudgetAssignment.PRDD_ID = ProdDiscount.PRDD_ID)
                                                     end
                                            where splitDiscDescRow.DiscountId != '')";

      /// <summary>
      /// Overwrites any earlier WithStatement, so only one CTE-based filter can be active. The
      /// added condition fails without the CTE, so both steps must stay together.
      /// </summary>
      internal override void FilterOrderItemsWithBudgetDiscount()
      {
         this.WithStatement = OnlyOrderItemWithBudgetDiscountStatement1;
         this.AddFilter(new Filter(OnlyOrderItemWithBudgetDiscountStatement2));
      }

      #endregion

      public void FilterProductCategoryHierarchy(ProductCategory productCategory)
      {
         // Restricts rows to products under the category's IdPath hierarchy.
         this.AddFilter(new CategoryProductsFilter(productCategory.IdPath, "OrderRow.PRD_ID"));
      }

      public void FilterProductBrandHierarchy(ProductBrand productBrand)
      {
         // Brand matching uses both the hierarchy's internal id and the brand's IdPath.
         this.AddFilter(new BrandProductsFilter(productBrand.BrandHierarchyInternalId, productBrand.IdPath, "OrderRow.PRD_ID"));
      }

      public void FilterProductCodelist(CodelistItem codelist)
      {
         // A new servant is created on every call, and it builds the codelist condition for the
         // product column.
         var codelistFilterServant = new PaymentProductFilterServant();
         var filter = codelistFilterServant.GetCodelistItemFilter(codelist, "OrderRow.PRD_ID");
         this.AddFilter(filter);
      }

      public void FilterProductFullText(string fulltext, Customer customer, SalesTeam salesTeam)
      {
         // Uses the shared singleton, passing customer and sales team so the full-text search can
         // take them into account.
         var fullTextSearchProduct = FullTextSearchProduct.Instance;
         this.AddFilter(fullTextSearchProduct.GetFilter(fulltext, "OrderRow.PRD_ID", customer, salesTeam));
      }
   }
}
