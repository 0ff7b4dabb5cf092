/*
 * Selects the products assigned to an official booking sheet product group and builds an
 * OfficialBookingSheetProduct for each key through Load. The constructor fixes the source, a join
 * of BookingSheetProductAssignment with Product. It also passes four condition clauses: the group
 * id, two packaging unit checks and the non-combo filter from ProductCollectionFilterBuilder. It
 * then orders the items by sequence number. SetOnlyProductsWithCorrectBudget can add a further
 * condition, bound to a customer, user and sales team, that keeps only products with a budget
 * usable on the current date.
 */
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Products;
using Ixritec.BusinessLayer.SalesTeams;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.BookingSheets.Definition
{
    public class OfficialBookingSheetProductCollection : BusinessObjectCollection<int, OfficialBookingSheetProduct>
    {
        /// <summary>
        /// A left outer join, so an assignment row is still selected when no Product row matches
        /// its PRD_ID.
        /// </summary>
        private const string DataSourceStatement =
       @"
          BookingSheetProductAssignment
            left outer join Product
              on Product.PRD_ID = BookingSheetProductAssignment.PRD_ID";

        /// <summary>
        /// Keeps only assignments of this group, bound from the group's ProductGroupInternalId when
        /// the collection is created.
        /// </summary>
        private const string OfficialBookingSheetProductStatement =
       @"
         and BookingSheetProductAssignment.BSPG_ID = @bookingSheetProductGroupId";

        private const string OnlyProductWithExistingUnitFromGroupStatement =
       @"
         and exists (select 1
                       from ProdPackU
                      where ProdPackU.PRD_ID = BookingSheetProductAssignment.PRD_ID 
                        and ProdPackU.PPU_Name = @unitName)";

        /// <summary>
        /// Keeps a product only if it has a packaging unit matching the assignment's own packaging
        /// unit, or any packaging unit at all when the assignment names none. The two unit clauses
        /// are joined with 'and', so a product must pass both.
        /// </summary>
        private const string OnlyProductWithExistingUnitStatement =
       @"
         and exists (select 1
                      from ProdPackU                            
                     where ProdPackU.PRD_ID = BookingSheetProductAssignment.PRD_ID
                       and (   ProdPackU.PPU_Name = BookingSheetProductAssignment.BSPA_PackagingUnit
                            or BookingSheetProductAssignment.BSPA_PackagingUnit is null))";

        private readonly OfficialBookingSheetProductGroup _bookingSheetProductGroup;

        /// <summary>
        /// The group's id and Unit are read here, at construction, and bound as parameters;
        /// OfficialBookingSheetProductGroup builds this collection lazily, after its base
        /// constructor has loaded both.
        /// </summary>
        internal OfficialBookingSheetProductCollection(OfficialBookingSheetProductGroup bookingSheetProductGroup)
            : base("BookingSheetProductAssignment.PRD_ID", DataSourceStatement, OfficialBookingSheetProductStatement + OnlyProductWithExistingUnitFromGroupStatement + OnlyProductWithExistingUnitStatement + ProductCollectionFilterBuilder.OnlyNotComboProductStatement,
                   new DbIntParameter("bookingSheetProductGroupId", bookingSheetProductGroup.ProductGroupInternalId),
                   new DbStringParameter("unitName", bookingSheetProductGroup.Unit))

        {
            this._bookingSheetProductGroup = bookingSheetProductGroup;
            // Assignments without a sequence number rank as int.MaxValue and so come last:
            // sequence numbers 3, null and 1 are ordered 1, 3, null.
            SetItemsOrder(new SortingDescription("coalesce(BSPA_SeqNo, 2147483647)", SortingDirection.Ascending));
        }

        public OfficialBookingSheetProduct GetOfficialBookingSheetProduct(int officialBookingSheetProductInternalId)
        {
            return this.GetObjectByInternalId(officialBookingSheetProductInternalId);
        }

        public OfficialBookingSheetProduct GetOfficialBookingSheetProductAtIndex(int index)
        {
            return this.GetObjectAtIndex(index);
        }

        /// <summary>
        /// Narrows the collection to products the given user may book for the customer from a
        /// budget of the sales team. An assignment with no budget always passes. Otherwise some
        /// assignment row for the same group and product must join a budget that meets four
        /// conditions. It must belong to the sales team and be valid today. It must match the
        /// product's groups and category. It must have a territory assignment with a positive
        /// amount that both the user and the customer can reach.
        /// </summary>
        internal void SetOnlyProductsWithCorrectBudget(Customer customer, User user, SalesTeam salesTeam)
        {
            // Dates are compared through date(), so the time of day is ignored and a null From or
            // Till leaves that side open. A budget category matches when the product's category
            // path starts with the budget category's path. With BTA_SpendableOnSubterritories 0,
            // the territory must equal one of the user's primary territories, or a current
            // secondary one if BUD_AllowSecodaryUser is 1. With 1, it may be any territory whose
            // TER_IDPath is a prefix of such a path, the territory itself included. A customer
            // without CusTerr rows passes; otherwise the same exact-or-prefix rule applies to the
            // customer's territories.
            string additonalCondition = @"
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
            // Both date parameters get CurrentDateTime.Instance.Get(), read once for each; the
            // clause and its five parameters are passed together to AddDefaultCondition.
            AddDefaultCondition(additonalCondition, new DbIntParameter("salesTeamId", salesTeam.SalesTeamInternalId),
                                                    new DbDateParameter("currentDateTime", CurrentDateTime.Instance.Get()),
                                                    new DbDateParameter("BudgetTerritoryAssignmentCurrentDateTime", CurrentDateTime.Instance.Get()),
                                                    new DbIntParameter("userId", user.UserInternalId),
                                                    new DbIntParameter("customerId", customer.CustomerInternalId));
        }

        /// <summary>
        /// The item is built with the owning group and the product id used as the key.
        /// </summary>
        protected override OfficialBookingSheetProduct Load(int officialBookingSheetProductInternalId)
        {
            return new OfficialBookingSheetProduct(_bookingSheetProductGroup, officialBookingSheetProductInternalId);
        }
    }
}
