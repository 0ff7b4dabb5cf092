/*
 * Loads the product groups of one official booking sheet from the BookingSheetProductGroup table
 * through the BusinessObjectCollection base, which receives the key column, the table name, a
 * filter fragment and its parameter. The filter keeps only the groups of that sheet that pass two
 * product checks. The items are ordered by the smallest assignment sequence number in each group.
 * SetOnlyProductsWithCorrectBudget can add a further default condition that narrows the groups to
 * those with products spendable under a budget for a given customer, user and sales team. Single
 * groups are fetched by id or by position, and Load builds each group object from its id.
 */
using System.Linq;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.SalesTeams;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.BookingSheets.Definition
{
   public class OfficialBookingSheetProductGroupCollection : BusinessObjectCollection<int, OfficialBookingSheetProductGroup>
   {
      private const string OfficialBookingSheetProductGroupStatement =
         @"
         and BookingSheetProductGroup.BS_ID = @bookingSheetId";

      /// <summary>
      /// Keeps a group only if at least one assigned product has a packaging unit whose name equals
      /// the group's BSPG_PackagingUnit. A null group unit never satisfies the SQL equality, so
      /// such a group is dropped.
      /// </summary>
      private const string OnlyGroupContainsAtLeastOneProductWithGroupUnitStatement =
         @"
         and exists (select 1
                       from BookingSheetProductAssignment
                            join ProdPackU
                              on ProdPackU.PRD_ID = BookingSheetProductAssignment.PRD_ID 
                             and ProdPackU.PPU_Name = BookingSheetProductGroup.BSPG_PackagingUnit
                      where BookingSheetProductAssignment.BSPG_ID = BookingSheetProductGroup.BSPG_ID)";

      /// <summary>
      /// Keeps a group only if some assignment refers to a product whose packaging unit matches the
      /// assignment's own unit, or the assignment has no unit and the product has any packaging
      /// unit at all. The constructor ANDs this with the previous fragment, so a group must pass
      /// both checks. For example, a group whose unit exists on its product is still excluded if
      /// every assignment names a unit that product lacks.
      /// </summary>
      private const string OnlyGroupContainsAtLeastOneProductStatement =
         @"
         and exists (select 1
                     from BookingSheetProductAssignment
                           join ProdPackU
                             on ProdPackU.PRD_ID = BookingSheetProductAssignment.PRD_ID 
                     where BookingSheetProductAssignment.BSPG_ID = BookingSheetProductGroup.BSPG_ID
                       and (   BookingSheetProductAssignment.BSPA_PackagingUnit = ProdPackU.PPU_Name
                            or BookingSheetProductAssignment.BSPA_PackagingUnit is null))";

      internal OfficialBookingSheetProductGroupCollection(OfficialBookingSheetDefinition officialBookingSheet)
         : base("BSPG_ID",
                "BookingSheetProductGroup",
                OfficialBookingSheetProductGroupStatement + 
                OnlyGroupContainsAtLeastOneProductWithGroupUnitStatement +
                OnlyGroupContainsAtLeastOneProductStatement,
                new DbIntParameter("bookingSheetId", officialBookingSheet.BookingSheetDefinitionInternalId))
      {
         // Sorts ascending by the lowest BSPA_SeqNo among each group's assignments: a group with
         // assignments at 7 and 3 sorts as 3, ahead of a group whose lowest is 5.
         SetItemsOrder(
            new SortingDescription("(select min(BSPA_SeqNo) from BookingSheetProductAssignment where BSPG_ID = BookingSheetProductGroup.BSPG_ID)",
                                   SortingDirection.Ascending));
      }

      /// <summary>
      /// Delegates the lookup by BSPG_ID to the base collection.
      /// </summary>
      public OfficialBookingSheetProductGroup GetOfficialProductGroup(int officialBookingSheetProductGroupId)
      {
         return GetObjectByInternalId(officialBookingSheetProductGroupId);
      }

      /// <summary>
      /// The index is a position in the base collection's order, which the constructor sets, and
      /// not a group id.
      /// </summary>
      public OfficialBookingSheetProductGroup GetOfficialProductGroupAtIntex(int index)
      {
         return GetObjectAtIndex(index);
      }

      /// <summary>
      /// Adds a condition that keeps a group if it has an assignment with no budget. It also keeps
      /// a group with an assignment whose budget belongs to the given sales team, is valid today,
      /// and fits the product's groups and category. That budget must also have a territory
      /// assignment with a positive amount, reachable for both the user and the customer. Because
      /// the method is internal, only code in this assembly can narrow the collection this way.
      /// </summary>
      internal void SetOnlyProductsWithCorrectBudget(Customer customer, User user, SalesTeam salesTeam)
      {
         // A null From or Till date on budgets, product groups or secondary territory links means
         // no limit. Category and territory checks compare ID paths with LIKE path || '%', so a
         // budget on a category covers its subcategories. With BTA_SpendableOnSubterritories = 1,
         // a budget territory on path 'A' also reaches a user territory 'AB'; with 0, the
         // territory must match exactly. Secondary territories count only when
         // BUD_AllowSecodaryUser = 1. A customer with no CusTerr rows passes the customer check.
         this.AddDefaultCondition(
            @"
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
             )",
            new DbIntParameter("salesTeamId", salesTeam.SalesTeamInternalId), 
            new DbDateParameter("currentDateTime", CurrentDateTime.Instance.Get()),
            new DbDateParameter("BudgetTerritoryAssignmentCurrentDateTime", CurrentDateTime.Instance.Get()),
            new DbIntParameter("userId", user.UserInternalId), 
            new DbIntParameter("customerId", customer.CustomerInternalId));
      }

      /// <summary>
      /// Override that gives the base collection a group object built from its id alone.
      /// </summary>
      protected override OfficialBookingSheetProductGroup Load(int officialBookingSheetProductGroupId)
      {
         return new OfficialBookingSheetProductGroup(officialBookingSheetProductGroupId);
      }
   }
}
