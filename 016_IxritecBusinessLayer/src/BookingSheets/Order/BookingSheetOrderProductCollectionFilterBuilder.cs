/*
 * Builds SQL filter fragments that narrow a booking sheet order product query to products that do
 * or do not have a saved order row, optionally judged by whether the suggested or the final
 * quantity is set. Each public method records the choice in flags and appends one fragment through
 * the base class's AddFilter. The fragments begin with "and", refer to a ProductId column and use
 * @bookingSheetOrderId and @productGroupId, so the query they are appended to must supply these. A
 * separate constant fragment keeps only product assignments whose budget applies to the given
 * sales team, the user's territories and the customer.
 */
using Ixritec.BusinessLayer.Infrastructure;

namespace Ixritec.BusinessLayer.BookingSheets.Order
{
   public class BookingSheetOrderProductCollectionFilterBuilder : Infrastructure.BusinessObjectCollectionFilterBuilder
   {
      /// <summary>
      /// Set to true by the filter methods and never reset here. Calling both methods sets both
      /// flags and adds both fragments.
      /// </summary>
      internal bool FilledBookingSheetOrderProductsOnly { get; private set; }

      internal bool NonFilledBookingSheetOrderProductsOnly { get; private set; }

      /// <summary>
      /// Holds the argument of the filter method that ran last; null means the plain filled or
      /// non-filled fragment was chosen.
      /// </summary>
      internal FilteredBookingSheetOrderProductsOnly? FilteredProductsOnly { get; private set; }

      internal const string ProductsWithCorrectBudgetStatement = @"
         and (   BookingSheetProductAssignment.BUD_ID is null
              or (exists (
            select 1
              from BookingSheetProductAssignment as BookingSheetProductAssignmentWithBudget
                  join Budget
                    on Budget.BUD_ID = BookingSheetProductAssignmentWithBudget.BUD_ID
                   and Budget.ST_ID = @salesTeamId
                   and (Budget.BUD_ValidFrom is NULL OR date(Budget.BUD_ValidFrom) <= date(@currentDateTime)) AND (Budget.BUD_ValidTill is NULL OR date(Budget.BUD_ValidTill) >= date(@currentDateTime))
                   and (   (Budget.GRP_IDPrd is null)   
                        or (Budget.GRP_IDPrd in (select ProdGroup.GRP_ID 
                                                   from ProdGroup 
                                                   join GroupDefinition 
                                                     on GroupDefinition.GRP_ID = ProdGroup.GRP_ID 
                                                  where ProdGroup.PRD_ID = BookingSheetProductAssignmentWithBudget.PRD_ID
                                                    and Coalesce(date(GroupDefinition.GRP_From), date(@currentDateTime)) <= date(@currentDateTime) 
                                                    and Coalesce(date(GroupDefinition.GRP_Till), date(@currentDateTime)) >= date(@currentDateTime)))
                       )

                   and (   (Budget.PRC_ID is null)   
                        or ((select ProductCategory.PRC_IDPATH
                               from Product
                                  join ProdCat as ProductCategory
                                    on ProductCategory.PRC_ID = Product.PRC_ID
                              where Product.PRD_ID = BookingSheetProductAssignmentWithBudget.PRD_ID) like (select BudgetProductCategory.PRC_IDPATH || '%'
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
            where BookingSheetProductAssignmentWithBudget.BSPG_ID = BookingSheetProductAssignment.BSPG_ID
              and BookingSheetProductAssignmentWithBudget.PRD_ID = BookingSheetProductAssignment.PRD_ID)
                 )
             )";

      /// <summary>
      /// The plain filled filter keeps any product that has a row for this order and group,
      /// whatever its quantities.
      /// </summary>
      private const string OnlyFilledBookingSheetProductsStatement = @"
         and ProductId in (select BookingSheetOrderRow.PRD_ID
                             from BookingSheetOrderRow
                            where BookingSheetOrderRow.BSOH_ID = @bookingSheetOrderId
                              and BookingSheetOrderRow.BSPG_ID = @productGroupId)";

      /// <summary>
      /// Keeps only products with no row at all for this order and group. A row whose quantities
      /// are both empty still counts as filled here.
      /// </summary>
      private const string OnlyNonFilledBookingSheetProductsStatement = @"
         and ProductId not in (select BookingSheetOrderRow.PRD_ID
                                 from BookingSheetOrderRow
                                where BookingSheetOrderRow.BSOH_ID = @bookingSheetOrderId
                                  and BookingSheetOrderRow.BSPG_ID = @productGroupId)";

      /// <summary>
      /// Treats a product as filled only when its row's suggested quantity is set, so a row holding
      /// just a final quantity is left out.
      /// </summary>
      private const string OnlyFilledBookingSheetSuggestedProductsStatement = @"
         and ProductId in (select BookingSheetOrderRow.PRD_ID
                             from BookingSheetOrderRow
                            where BookingSheetOrderRow.BSOH_ID = @bookingSheetOrderId
                              and BookingSheetOrderRow.BSPG_ID = @productGroupId
                              and BookingSheetOrderRow.BSOR_SuggestedQty is not null)";

      /// <summary>
      /// Same as the suggested variant, but it tests the final quantity instead.
      /// </summary>
      private const string OnlyFilledBookingSheetConfirmedProductsStatement = @"
         and ProductId in (select BookingSheetOrderRow.PRD_ID
                             from BookingSheetOrderRow
                            where BookingSheetOrderRow.BSOH_ID = @bookingSheetOrderId
                              and BookingSheetOrderRow.BSPG_ID = @productGroupId
                              and BookingSheetOrderRow.BSOR_FinalQty is not null)";

      private const string OnlyNonFilledBookingSheetSuggestedProductsStatement = @"
         and exists (select 1
                       from BookingSheetProductAssignment
                          left outer join BookingSheetOrderRow
                            on BookingSheetOrderRow.BSOH_ID = @bookingSheetOrderId
                           and BookingSheetOrderRow.BSPG_ID = BookingSheetProductAssignment.BSPG_ID
                           and BookingSheetOrderRow.PRD_ID = BookingSheetProductAssignment.PRD_ID 
                      where BookingSheetProductAssignment.BSPG_ID = @productGroupId
                        and BookingSheetProductAssignment.PRD_ID = ProductId
                        and BookingSheetOrderRow.BSOR_SuggestedQty is null)";

      /// <summary>
      /// Counterpart of the suggested variant for the final quantity, with the same join behaviour
      /// and the same assignment requirement.
      /// </summary>
      private const string OnlyNonFilledBookingSheetConfirmedProductsStatement = @"
         and exists (select 1
                       from BookingSheetProductAssignment
                          left outer join BookingSheetOrderRow
                            on BookingSheetOrderRow.BSOH_ID = @bookingSheetOrderId
                           and BookingSheetOrderRow.BSPG_ID = BookingSheetProductAssignment.BSPG_ID
                           and BookingSheetOrderRow.PRD_ID = BookingSheetProductAssignment.PRD_ID 
                      where BookingSheetProductAssignment.BSPG_ID = @productGroupId
                        and BookingSheetProductAssignment.PRD_ID = ProductId
                        and BookingSheetOrderRow.BSOR_FinalQty is null)";

      /// <summary>
      /// Null picks the plain filled fragment, while Suggested or Confirmed pick the
      /// quantity-specific one. Any other enum value adds no fragment, yet the flag and
      /// FilteredProductsOnly are still set.
      /// </summary>
      public void FilterFilledBookingSheetOrderProductsOnly(FilteredBookingSheetOrderProductsOnly? filteredProductsOnly)
      {
         this.FilledBookingSheetOrderProductsOnly = true;
         this.FilteredProductsOnly = filteredProductsOnly;

         if (filteredProductsOnly.HasValue == true)
         {
            switch (filteredProductsOnly.Value)
            {
               case FilteredBookingSheetOrderProductsOnly.Suggested:
                  AddFilter(new Filter(OnlyFilledBookingSheetSuggestedProductsStatement));
                  break;

               case FilteredBookingSheetOrderProductsOnly.Confirmed:
                  AddFilter(new Filter(OnlyFilledBookingSheetConfirmedProductsStatement));
                  break;
            }
         }
         else
         {
            AddFilter(new Filter(OnlyFilledBookingSheetProductsStatement));
         }

      }

      /// <summary>
      /// Mirrors the filled method. In the null case it excludes any product that has a row, while
      /// the Suggested and Confirmed variants also require the product to be assigned to the group.
      /// </summary>
      public void FilterNonFilledBookingSheetOrderProductsOnly(FilteredBookingSheetOrderProductsOnly? filteredProductsOnly)
      {
         this.NonFilledBookingSheetOrderProductsOnly = true;
         this.FilteredProductsOnly = filteredProductsOnly;

         if (filteredProductsOnly.HasValue == true)
         {
            switch (filteredProductsOnly.Value)
            {
               case FilteredBookingSheetOrderProductsOnly.Suggested:
                  AddFilter(new Filter(OnlyNonFilledBookingSheetSuggestedProductsStatement));
                  break;

               case FilteredBookingSheetOrderProductsOnly.Confirmed:
                  AddFilter(new Filter(OnlyNonFilledBookingSheetConfirmedProductsStatement));
                  break;
            }
         }
         else
         {
            AddFilter(new Filter(OnlyNonFilledBookingSheetProductsStatement));
         }
      }
   }
}
