/*
 * Builds SQL filter fragments that narrow a booking sheet product group query, for use by a
 * collection that applies them through AddFilter from the base builder.
 * ProductsWithCorrectBudgetStatement keeps a group if one of its product assignments has no
 * budget. It also keeps a group if an assignment's budget belongs to @salesTeamId, is valid on
 * @currentDateTime, matches the product's group and category, is assigned to a territory reachable
 * by @userId and @customerId, and has a positive territory amount. The two public methods each set
 * a mode flag, record the chosen FilteredBookingSheetOrderProductsOnly value, and add one
 * fragment. The fragments refer to BookingSheetProductGroup, BookingSheetOrderRow and named
 * parameters, so the statement that runs them must provide those names.
 */
using Ixritec.BusinessLayer.Infrastructure;

namespace Ixritec.BusinessLayer.BookingSheets.Order
{
   /// <summary>
   /// Represents the class for building filtering statement of BookingSheetOrderProductGroupCollection
   ///</summary>
   public class BookingSheetOrderProductGroupCollectionFilterBuilder : BusinessObjectCollectionFilterBuilder
   {
      /// <summary>
      /// Statement filtering only BookingSheetProductGroups that contain a product assignment without budget or with a budget usable by the user and customer
      /// </summary>
      internal const string ProductsWithCorrectBudgetStatement = @"
         and (   (exists (
            select 1
              from BookingSheetProductAssignment
             where BookingSheetProductAssignment.BSPG_ID = BookingSheetProductGroup.BSPG_ID
               and BookingSheetProductAssignment.BUD_ID is null)
                 )
              or (exists (
            select 1
              from BookingSheetProductAssignment
                  join Budget
                    on Budget.BUD_ID = BookingSheetProductAssignment.BUD_ID
                   and Budget.ST_ID = @salesTeamId
                   and (Budget.BUD_ValidFrom is NULL OR date(Budget.BUD_ValidFrom) <= date(@currentDateTime)) AND (Budget.BUD_ValidTill is NULL OR date(Budget.BUD_ValidTill) >= date(@currentDateTime))
                   and (   (Budget.GRP_IDPrd is null)   
                        or (Budget.GRP_IDPrd in (select ProdGroup.GRP_ID 
                                                   from ProdGroup 
                                                   join GroupDefinition 
                                                     on GroupDefinition.GRP_ID = ProdGroup.GRP_ID 
                                                  where ProdGroup.PRD_ID = BookingSheetProductAssignment.PRD_ID
                                                    and Coalesce(date(GroupDefinition.GRP_From), date(@currentDateTime)) <= date(@currentDateTime) 
                                                    and Coalesce(date(GroupDefinition.GRP_Till), date(@currentDateTime)) >= date(@currentDateTime)))
                       )

                   and (   (Budget.PRC_ID is null)   
                        or ((select ProductCategory.PRC_IDPATH
                               from Product
                                  join ProdCat as ProductCategory
                                    on ProductCategory.PRC_ID = Product.PRC_ID
                              where Product.PRD_ID = BookingSheetProductAssignment.PRD_ID) like (select BudgetProductCategory.PRC_IDPATH || '%'
                                                                                                   from ProdCat as BudgetProductCategory
                                                                                                  where BudgetProductCategory.PRC_ID = Budget.PRC_ID))  
                       )  
                  join BudgetTerritoryAssignment 
                    on BudgetTerritoryAssignment.BUD_ID = Budget.BUD_ID
                   
             and ((BudgetTerritoryAssignment.BTA_SpendableOnSubterritories = 0 
                  and
                 (   (BudgetTerritoryAssignment.TER_ID in (select UserPrimaryTerritoriesView.TER_ID
                                                             from UserPrimaryTerritoriesView
                                                            where UserPrimaryTerritoriesView.USR_ID = @userId))
                  or (    Budget.BUD_AllowSecodaryUser = 1 
                      and BudgetTerritoryAssignment.TER_ID in (select TerritoryUserSecondary.TER_ID
                                                                 from TerritoryUserSecondary
                                                                where TerritoryUserSecondary.USR_ID = @userId
                                                                  and Coalesce(date(TerritoryUserSecondary.TUS_From), date(@BudgetTerritoryAssignmentCurrentDateTime)) <= date(@BudgetTerritoryAssignmentCurrentDateTime) 
                                                                  and Coalesce(date(TerritoryUserSecondary.TUS_Till), date(@BudgetTerritoryAssignmentCurrentDateTime)) >= date(@BudgetTerritoryAssignmentCurrentDateTime)))
                 ))
                 or
                 (BudgetTerritoryAssignment.BTA_SpendableOnSubterritories = 1
                  and
                 (   (BudgetTerritoryAssignment.TER_ID in (select UserPrimaryTerritoriesParents.TER_ID
                                                              from UserPrimaryTerritoriesView                                                                                                                                          
                                                                   join Territory as UserPrimaryTerritoriesParents                                                                    
                                                                     on UserPrimaryTerritoriesView.TER_IDPath like UserPrimaryTerritoriesParents.TER_IDPath || '%'
                                                              where UserPrimaryTerritoriesView.USR_ID = @userId)
                     )
                  or (    Budget.BUD_AllowSecodaryUser = 1 
                      and BudgetTerritoryAssignment.TER_ID in (select SecondaryTerritoryParents.TER_ID
                                                                 from TerritoryUserSecondary                                                                 
                                                                   join Territory as SecondaryTerritory                                                                             
                                                                     on SecondaryTerritory.TER_ID = TerritoryUserSecondary.TER_ID
                                                                   join Territory as SecondaryTerritoryParents                                                                    
                                                                     on SecondaryTerritory.TER_IDPath like SecondaryTerritoryParents.TER_IDPath || '%'
                                                              where TerritoryUserSecondary.USR_ID = @userId
                                                                and Coalesce(date(TerritoryUserSecondary.TUS_From), date(@BudgetTerritoryAssignmentCurrentDateTime)) <= date(@BudgetTerritoryAssignmentCurrentDateTime) 
                                                                and Coalesce(date(TerritoryUserSecondary.TUS_Till), date(@BudgetTerritoryAssignmentCurrentDateTime)) >= date(@BudgetTerritoryAssignmentCurrentDateTime))

                      )
                 )))
                   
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
             )
                   and BudgetTerritoryAssignment.BTA_TerritoryAmount > 0
            where BookingSheetProductAssignment.BSPG_ID = BookingSheetProductGroup.BSPG_ID)
                 )
             )";

      /// <summary>
      /// Gets/sets if BookingSheetOrderProductGroupCollection has been set to return all product groups that are filled in BookingSheetOrder without any suggested quantity
      /// </summary>
      internal bool FilledBookingSheetProductGroupsOnly { get; private set; }
      /// <summary>
      /// Gets/sets if BookingSheetOrderProductGroupCollection has been set to return all product groups that are not filled in BookingSheetOrder without any suggested quantity
      /// </summary>
      internal bool NonFilledBookingSheetProductGroupsOnly { get; private set; }
      /// <summary>
      /// Gets/sets if BookingSheetOrderProductGroupCollection has been set to filter products
      /// </summary>
      internal FilteredBookingSheetOrderProductsOnly? FilteredProductsOnly { get; private set; }
      /// <summary>
      /// Filters only BookingSheetProductGroups that are filled in BookingSheetOrder without any suggested quantity
      /// </summary>
      /// <param name="filteredProductsOnly">Filre of collection filtered products</param>
      public void FilterFilledBookingSheetProductGroupsOnly(FilteredBookingSheetOrderProductsOnly? filteredProductsOnly)
      {
         // The flag lets the collection check later that the filled-only mode was requested;
         // nothing in this class resets it to false.
         FilledBookingSheetProductGroupsOnly = true;
         // This stores the option, including null, so the collection can read it; the value from
         // the last call to either Filter method is the one kept.
         FilteredProductsOnly = filteredProductsOnly;
         // A null option means there is no Suggested or Confirmed narrowing, so the else branch
         // falls back to the plain test of whether an order row exists for the group.
         if(filteredProductsOnly.HasValue)
         {
            // The switch has no default case, so any other enum value adds no filter at all, while
            // the flag and FilteredProductsOnly are still set.
            switch(filteredProductsOnly.Value)
            {
               // Suggested keeps a group when at least one row of the given order for that group
               // has a suggested quantity.
               case FilteredBookingSheetOrderProductsOnly.Suggested:
                  // Inside the subquery, the name BookingSheetOrderRow refers to the inner table,
                  // so rows are looked up by @bookingSheetOrderId and the outer row's group id is
                  // tested against the result. Example: if group 7 has one row with suggested
                  // quantity 5 and another with null, 7 appears in the list and is kept.
                  AddFilter(new Filter(@"
         and BookingSheetOrderRow.BSPG_ID in (select BookingSheetOrderRow.BSPG_ID
                                                from BookingSheetOrderRow
                                               where BookingSheetOrderRow.BSOH_ID = @bookingSheetOrderId
                                                 and BookingSheetOrderRow.BSOR_SuggestedQty is not null)"));
                  break;
               // Confirmed applies the same test to the final quantity instead of the suggested
               // one.
               case FilteredBookingSheetOrderProductsOnly.Confirmed:
                  // This differs from the Suggested fragment only in testing BSOR_FinalQty. A
                  // group whose rows have suggested quantities but no final quantity is therefore
                  // excluded here.
                  AddFilter(new Filter(@"
         and BookingSheetOrderRow.BSPG_ID in (select BookingSheetOrderRow.BSPG_ID
                                                from BookingSheetOrderRow
                                               where BookingSheetOrderRow.BSOH_ID = @bookingSheetOrderId
                                                 and BookingSheetOrderRow.BSOR_FinalQty is not null)"));
                  break;
            }
         }
         else
         {
            // With no option, only outer rows whose joined BookingSheetOrderRow carries a product
            // group id pass, so no quantity column is consulted.
            AddFilter(new Filter(@"
         and BookingSheetOrderRow.BSPG_ID is not null"));
         }
      }
      /// <summary>
      /// Filters only BookingSheetProductGroups that are not filled in BookingSheetOrder without any suggested quantity
      /// </summary>
      /// <param name="filteredProductsOnly">Filre of collection filtered products</param>
      public void FilterNonFilledBookingSheetProductGroupsOnly(FilteredBookingSheetOrderProductsOnly? filteredProductsOnly)
      {
         // The flag marks the non-filled mode; setting it does not clear
         // FilledBookingSheetProductGroupsOnly from an earlier call.
         NonFilledBookingSheetProductGroupsOnly = true;
         // This overwrites any option stored by FilterFilledBookingSheetProductGroupsOnly, because
         // both methods write the same property.
         FilteredProductsOnly = filteredProductsOnly;
         // As in the filled variant, null skips the per-product checks and uses only the outer
         // row's group id.
         if(filteredProductsOnly.HasValue)
         {
            // Values other than Suggested and Confirmed fall through without adding a fragment.
            switch(filteredProductsOnly.Value)
            {
               // Suggested keeps a group if any product assigned to it lacks a suggested quantity
               // in this order.
               case FilteredBookingSheetOrderProductsOnly.Suggested:
                  // The left outer join makes a product with no order row count as unfilled,
                  // because its joined BSOR_SuggestedQty is null. Example: a group with product A
                  // (suggested 3) and product B (no row) passes through B. A partly filled group
                  // like this one also passes the filled-only Suggested filter, so the two modes
                  // can overlap.
                  AddFilter(new Filter(@"
         and exists (select 1
                       from BookingSheetProductAssignment
                          left outer join BookingSheetOrderRow
                            on BookingSheetOrderRow.BSOH_ID = @bookingSheetOrderId
                           and BookingSheetOrderRow.BSPG_ID = BookingSheetProductAssignment.BSPG_ID
                           and BookingSheetOrderRow.PRD_ID = BookingSheetProductAssignment.PRD_ID 
                      where BookingSheetProductAssignment.BSPG_ID = BookingSheetProductGroup.BSPG_ID
                        and BookingSheetOrderRow.BSOR_SuggestedQty is null)"));
                  break;
               // Confirmed uses the same per-product existence test, this time against the final
               // quantity.
               case FilteredBookingSheetOrderProductsOnly.Confirmed:
                  // A product with only a suggested quantity, or with no order row at all, makes
                  // its group match here, because the test looks only at BSOR_FinalQty being null.
                  AddFilter(new Filter(@"
         and exists (select 1
                       from BookingSheetProductAssignment
                          left outer join BookingSheetOrderRow
                            on BookingSheetOrderRow.BSOH_ID = @bookingSheetOrderId
                           and BookingSheetOrderRow.BSPG_ID = BookingSheetProductAssignment.BSPG_ID
                           and BookingSheetOrderRow.PRD_ID = BookingSheetProductAssignment.PRD_ID 
                      where BookingSheetProductAssignment.BSPG_ID = BookingSheetProductGroup.BSPG_ID
                        and BookingSheetOrderRow.BSOR_FinalQty is null)"));
                  break;
            }
         }
         else
         {
            // With no option, this is the complement of the filled case: only outer rows whose
            // BookingSheetOrderRow group id is null pass.
            AddFilter(new Filter(@"
         and BookingSheetOrderRow.BSPG_ID is null"));
         }
      }
   }
}
