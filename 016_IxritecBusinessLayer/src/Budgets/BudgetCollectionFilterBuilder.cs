/*
 * Builds up a budget query by adding SQL fragments, each starting with AND, through AddFilter
 * inherited from BusinessObjectCollectionFilterBuilder, so any number of filters can be stacked.
 * Each public or internal method pairs one fragment with its bound parameters. The date-based
 * filters read CurrentDateTime when the method is called, not when the query later runs. The
 * validity, spendability and product fragments give their date parameters distinct names, so they
 * can be combined in one query. The customer fragment refers to a BudgetTerritoryAssignment alias
 * that it does not join itself, so it only works inside a query that already provides that alias.
 */
using Ixritec.BusinessLayer.BookingSheets.Order;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Products;
using Ixritec.BusinessLayer.SalesTeams;

namespace Ixritec.BusinessLayer.Budgets
{
   /// <summary>
   ///   Use this class to filter budgets from the database.
   /// </summary>
   public class BudgetCollectionFilterBuilder : BusinessObjectCollectionFilterBuilder
   {
      /// <summary>
      /// Restricts to a single sales team; its parameter name is given without the @ prefix that
      /// the other filters use.
      /// </summary>
      private const string OnlySalesTeamStatement = @"
         AND Budget.ST_ID = @salesTeamId";

      /// <summary>
      /// A NULL ValidFrom or ValidTill counts as open-ended. date() drops the time of day, so a
      /// budget whose ValidTill is the current day stays valid for the whole day.
      /// </summary>
      private const string OnlyValidStatement = @"
         AND (Budget.BUD_ValidFrom is NULL OR date(Budget.BUD_ValidFrom) <= date(@currentDate)) AND (Budget.BUD_ValidTill is NULL OR date(Budget.BUD_ValidTill) >= date(@currentDate))";

      /// <summary>
      /// A budget is spendable when its product group reference is empty or points to a group whose
      /// date range covers today, and its category reference is empty or points to an existing
      /// ProdCat row. Coalesce turns a NULL group bound into today, so open bounds always pass.
      /// </summary>
      private const string OnlySpendableStatement = @"
         and (   (Budget.GRP_IDPrd is null)   
              or (exists (select 1 
                            from GroupDefinition 
                           where GroupDefinition.GRP_ID = Budget.GRP_IDPrd
                             and Coalesce(date(GroupDefinition.GRP_From), date(@currentDateSpendable)) <= date(@currentDateSpendable) 
                             and Coalesce(date(GroupDefinition.GRP_Till), date(@currentDateSpendable)) >= date(@currentDateSpendable)))
             )
         and (   (Budget.PRC_ID is null)   
              or (exists (select 1
                            from ProdCat 
                           where ProdCat.PRC_ID = Budget.PRC_ID))
             )";

      /// <summary>
      /// Comparisons against NULL bounds are never true, so a budget with no end date is only
      /// matched here if its start date lies in the future.
      /// </summary>
      private const string OnlyInvalidStatement = @"
         AND ((date(Budget.BUD_ValidFrom) > date(@currentDate)) OR (date(Budget.BUD_ValidTill) < date(@currentDate)))";

      /// <summary>
      /// The exact negation of the spendable fragment: the group is set but no active group
      /// matches, or the category is set but no ProdCat row exists.
      /// </summary>
      private const string OnlyUnspendableStatement = @"
         and (    (    (Budget.GRP_IDPrd is not null)
                   and (not exists (select 1 
                                      from GroupDefinition 
                                     where GroupDefinition.GRP_ID = Budget.GRP_IDPrd
                                       and Coalesce(date(GroupDefinition.GRP_From), date(@currentDateUnspendable)) <= date(@currentDateUnspendable) 
                                       and Coalesce(date(GroupDefinition.GRP_Till), date(@currentDateUnspendable)) >= date(@currentDateUnspendable)))
                  )
               or (    (Budget.PRC_ID is not null)
                   and (not exists (select 1
                                      from ProdCat 
                                     where ProdCat.PRC_ID = Budget.PRC_ID))
                  )
             )";

      /// <summary>
      /// The product must belong to the budget's group while that group is active. The product's
      /// category path must also start with the budget category's path, so a budget on category
      /// path P matches products in P or in any category whose path begins with P.
      /// </summary>
      private const string OnlyProductStatement = @"
         and (   (Budget.GRP_IDPrd is null)   
              or (Budget.GRP_IDPrd in (select ProdGroup.GRP_ID 
                                         from ProdGroup 
                                         join GroupDefinition
                                           on GroupDefinition.GRP_ID = ProdGroup.GRP_ID
                                        where ProdGroup.PRD_ID = @productId
                                          and Coalesce(date(GroupDefinition.GRP_From), date(@currentDateForProduct)) <= date(@currentDateForProduct) 
                                          and Coalesce(date(GroupDefinition.GRP_Till), date(@currentDateForProduct)) >= date(@currentDateForProduct)))
             )
         and (   (Budget.PRC_ID is null)   
              or ((select ProductCategory.PRC_IDPATH
                     from Product
                        join ProdCat as ProductCategory
                          on ProductCategory.PRC_ID = Product.PRC_ID
                    where Product.PRD_ID = @productId) like (select BudgetProductCategory.PRC_IDPATH || '%'
                                                               from ProdCat as BudgetProductCategory
                                                              where BudgetProductCategory.PRC_ID = Budget.PRC_ID))  
             )";

      /// <summary>
      /// For 'SingleBudget' discounts the budget comes straight from ProdDiscount. For
      /// 'ListOfBudgets' the left join returns one row per assignment. With any other value the
      /// joined BUD_ID is NULL and nothing matches.
      /// </summary>
      private const string OnlyDiscountBudgetStatement = @"
         and Budget.BUD_ID in (select case when (ProdDiscount.PRDD_BudgetAssignment = 'SingleBudget')
                                        then ProdDiscount.BUD_ID
                                        else ProdDiscountBudgetAssignment.BUD_ID
                                      end
                                 from ProdDiscount
                                      left outer join ProdDiscountBudgetAssignment
                                        on ProdDiscount.PRDD_BudgetAssignment = 'ListOfBudgets'
                                       and ProdDiscountBudgetAssignment.PRDD_ID = ProdDiscount.PRDD_ID
                                where ProdDiscount.PRDD_ID = @discountInternalId)";

      /// <summary>
      /// Matches only budgets assigned to this product inside this booking-sheet product group;
      /// both ids must match on the same assignment row.
      /// </summary>
      private const string OnlyBookingSheetOrderProductBudgetStatement = @"
         and Budget.BUD_ID in (select BookingSheetProductAssignment.BUD_ID
                                 from BookingSheetProductAssignment
                                where BookingSheetProductAssignment.BSPG_ID = @BSproductGId
                                  and BookingSheetProductAssignment.PRD_ID = @BSproductId)";

      /// <summary>
      ///   Filters the budgets which are allocated to the specified sales team
      /// </summary>
      public void FilterBudgetsWithSalesteam(SalesTeam salesTeam)
      {
         // Reads salesTeam.SalesTeamInternalId, so a null team throws a NullReferenceException
         // before any filter is added.
         AddFilter(new Filter(OnlySalesTeamStatement, new DbIntParameter("salesTeamId", salesTeam.SalesTeamInternalId)));
      }

      /// <summary>
      ///   Filter the budgets which are valid
      /// </summary>
      public void FitlerValidBudgets()
      {
         // The date is captured now; a filter built before midnight and run after it still
         // compares against the earlier day.
         AddFilter(new Filter(OnlyValidStatement, new DbDateParameter("@currentDate", CurrentDateTime.Instance.Get())));
      }

      /// <summary>
      ///   Filter the invalid budgets
      /// </summary>
      public void FilterInvalidBudgets()
      {
         AddFilter(new Filter(OnlyInvalidStatement, new DbDateParameter("@currentDate", CurrentDateTime.Instance.Get())));
      }

      /// <summary>
      ///   Filter the budgets which are spendable
      /// </summary>
      public void FitlerSpendableBudgets()
      {
         // Uses its own parameter name so it can be combined with FitlerValidBudgets, which binds
         // @currentDate.
         AddFilter(new Filter(OnlySpendableStatement, new DbDateParameter("@currentDateSpendable", CurrentDateTime.Instance.Get())));
      }

      /// <summary>
      ///   Filter the budgets which are not spendable
      /// </summary>
      public void FilterUnspendableBudgets()
      {
         AddFilter(new Filter(OnlyUnspendableStatement, new DbDateParameter("@currentDateUnspendable", CurrentDateTime.Instance.Get())));
      }

      /// <summary>
      ///   Filters the budgets which can be spend for the specified product.
      /// </summary>
      public void FitlerBudgetsForProduct(Product product)
      {
         // Binds both the product id and today's date used by the group's active-range check.
         AddFilter(new Filter(OnlyProductStatement,
                              new DbIntParameter("@productId", product.ProductInternalId),
                              new DbDateParameter("@currentDateForProduct", CurrentDateTime.Instance.Get())));
      }

      /// <summary>
      ///   Filters the budgets which are allocated to the territory of the customer
      /// </summary>
      public void FilterBudgetsForCustomer(Customer customer)
      {
         // A customer without any territory passes every budget. Otherwise an assignment that does
         // not cover subterritories must name one of the customer's territories exactly. One that
         // does cover them may name a customer territory or any territory whose path is a prefix
         // of it, that is, one of its ancestors.
         AddFilter(new Filter(@"
         and (   (not exists(select 1
                               from CusTerr 
                              where CusTerr.CUS_ID = @customerId))
              or ((    BudgetTerritoryAssignment.BTA_SpendableOnSubterritories = 0 
                   and BudgetTerritoryAssignment.TER_ID in (select CusTerr.TER_ID
                                                              from CusTerr
                                                             where CusTerr.CUS_ID = @customerId)
                  )
                  or
                  (    BudgetTerritoryAssignment.BTA_SpendableOnSubterritories = 1
                   and BudgetTerritoryAssignment.TER_ID in (select CustomerTerritoryParents.TER_ID
                                                              from CusTerr                                                                 
                                                                   join Territory as CustomerTerritory                                                                             
                                                                     on CustomerTerritory.TER_ID = CusTerr.TER_ID                                                                             
                                                                   join Territory as CustomerTerritoryParents                                                                    
                                                                     on CustomerTerritory.TER_IDPath like CustomerTerritoryParents.TER_IDPath || '%'
                                                              where CusTerr.CUS_ID = @customerId)
                  )
                 )
             )", new DbIntParameter("@customerId", customer.CustomerInternalId)));
      }

      internal void FitlerOnlyDiscountBudget(int discountInternalId)
      {
         AddFilter(new Filter(OnlyDiscountBudgetStatement, new DbIntParameter("@discountInternalId", discountInternalId)));
      }

      internal void FitlerOnlyBookingSheetOrderProductBudget(BookingSheetOrderProduct bookingSheetOrderProduct)
      {
         // Both ids come from the order product; the group id ties the match to the booking
         // sheet's product group.
         AddFilter(new Filter(OnlyBookingSheetOrderProductBudgetStatement,
                              new DbIntParameter("@BSproductGId", bookingSheetOrderProduct.BookingSheetProductGroupInternalId),
                              new DbIntParameter("@BSproductId", bookingSheetOrderProduct.ProductInternalId)));
      }

      /// <summary>
      /// Same fragment and parameters as the Product overload, for internal callers that only hold
      /// the id.
      /// </summary>
      internal void FitlerBudgetsForProduct(int productInternalId)
      {
         AddFilter(new Filter(OnlyProductStatement,
                              new DbIntParameter("@productId", productInternalId),
                              new DbDateParameter("@currentDateForProduct", CurrentDateTime.Instance.Get())));
      }
   }
}
