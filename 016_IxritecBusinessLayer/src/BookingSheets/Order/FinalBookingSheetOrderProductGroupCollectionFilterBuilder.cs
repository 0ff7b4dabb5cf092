/*
 * Narrows the product groups of a final booking sheet order with up to two optional SQL clauses.
 * The flag methods only switch the clauses on, and SetFilterParameters later turns them into
 * filters. That method binds the customer, user, sales team, current date and order id to named
 * SQL parameters and passes each enabled clause to the inherited AddFilter. Both clauses start
 * with "and" and correlate on BookingSheetProductGroup.BSPG_ID, so they only make sense appended
 * to a query that already selects from that table.
 */
namespace Ixritec.BusinessLayer.BookingSheets.Order
{
    using Ixritec.BusinessLayer.Customers;
    using Ixritec.BusinessLayer.Infrastructure;
    using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
    using Ixritec.BusinessLayer.SalesTeams;
    using Ixritec.BusinessLayer.Users;

    public class FinalBookingSheetOrderProductGroupCollectionFilterBuilder : BookingSheetOrderProductGroupCollectionFilterBuilder
    {
        private const string OnlyUnPaidBookingSheetProductGroupsStatement = @"
         and exists (select 1
                       from BookingSheetOrderRow
                      where BookingSheetOrderRow.BSOH_ID = @OnlyUnPaidbookingSheetOrderId
                        and BookingSheetOrderRow.BSPG_ID = BookingSheetProductGroup.BSPG_ID
                        and BookingSheetOrderRow.BSOR_Paid is null)";

        private const string OnlyProductsWithCorrectBudgetStatement = @"
         and (   (   (exists (select 1
                                from BookingSheetProductAssignment
                               where BookingSheetProductAssignment.BSPG_ID = BookingSheetProductGroup.BSPG_ID
                                 and BookingSheetProductAssignment.BUD_ID is null)
                     )
                  or (exists (select 1
                                from BookingSheetProductAssignment
                                     join Budget
                                       on Budget.BUD_ID = BookingSheetProductAssignment.BUD_ID
                                      and Budget.ST_ID = @salesTeamId                    
                                     join BudgetTerritoryAssignment 
                                       on BudgetTerritoryAssignment.BUD_ID = Budget.BUD_ID
                                      and (   BookingSheetOrderRow.BSOR_FinalQty is null
                                           or BudgetTerritoryAssignment.TER_ID = (select Commitment.TER_ID
                                                                                    from Commitment
                                                                                   where Commitment.BookingSheetOrder_BSOH_ID = BookingSheetOrderRow.BSOH_ID
                                                                                     and Commitment.BookingSheetOrder_BSPG_ID = BookingSheetProductAssignment.BSPG_ID
                                                                                     and Commitment.BookingSheetOrder_PRD_ID = BookingSheetProductAssignment.PRD_ID)
                                          )
                                      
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
                 )
              or (exists (select 1
                           from BookingSheetOrderRow as BookingSheetOrderRowWithDeleteAssignment
                                 left outer join BookingSheetProductAssignment
                                   on BookingSheetProductAssignment.BSPG_ID = BookingSheetOrderRowWithDeleteAssignment.BSPG_ID
                                  and BookingSheetProductAssignment.PRD_ID = BookingSheetOrderRowWithDeleteAssignment.PRD_ID  
                          where BookingSheetOrderRowWithDeleteAssignment.BSOH_ID = BookingSheetOrderRow.BSOH_ID
                            and BookingSheetOrderRowWithDeleteAssignment.BSPG_ID = BookingSheetProductGroup.BSPG_ID
                            and BookingSheetProductAssignment.PRD_ID is null)
                  )
             )";

        /// <summary>
        /// Set by FilterProductGroupsWithoutInaccessibleBudgetOnly and read only in
        /// SetFilterParameters; nothing on this instance clears it once it is set.
        /// </summary>
        private bool _filterProductGroupsWithoutInaccessibleBudgetOnly;

        /// <summary>
        /// Set by FilterUnPaidBookingSheetProductGroupsOnly; like the budget flag it only switches
        /// on and is read in SetFilterParameters.
        /// </summary>
        private bool _filterUnPaidBookingSheetProductGroupsOnly;

        /// <summary>
        /// Only records the request; no filter exists until SetFilterParameters runs, so calling
        /// this afterwards changes nothing unless SetFilterParameters is called again.
        /// </summary>
        public void FilterUnPaidBookingSheetProductGroupsOnly()
        {
            _filterUnPaidBookingSheetProductGroupsOnly = true;
        }

        /// <summary>
        /// Same one-way switch as the unpaid filter; the budget clause is added only if this runs
        /// before SetFilterParameters.
        /// </summary>
        public void FilterProductGroupsWithoutInaccessibleBudgetOnly()
        {
            _filterProductGroupsWithoutInaccessibleBudgetOnly = true;
        }

        /// <summary>
        /// Turns each enabled flag into a Filter for the inherited AddFilter, budget clause first
        /// and unpaid clause second. With neither flag set, nothing is added and no argument is
        /// touched. Each call adds the enabled filters again.
        /// </summary>
        internal void SetFilterParameters(Customer customer, User user, SalesTeam salesTeam, int? bookingSheetOrderInternalId)
        {
            // If the row has a final quantity, the budget's territory must be the territory of the
            // Commitment for the same order, group and product; with BSOR_FinalQty null, any
            // territory of the budget counts. With BTA_SpendableOnSubterritories = 0, the user
            // must hold that exact territory as a primary territory, or as a secondary one when
            // BUD_AllowSecodaryUser = 1. With 1, the territory may also be an ancestor of such a
            // territory. The customer test passes when the customer has no CusTerr rows; otherwise
            // the same exact-or-ancestor rule applies to the customer's territories.
            if (_filterProductGroupsWithoutInaccessibleBudgetOnly)
            {
                // Ancestry is matched by path prefix. A territory whose TER_IDPath is 'A/B/C'
                // reaches budget territories with paths 'A', 'A/B' or 'A/B/C', since LIKE path ||
                // '%' also holds for the territory itself. A secondary territory counts only while
                // the date of @BudgetTerritoryAssignmentCurrentDateTime lies between TUS_From and
                // TUS_Till. Both are compared by date alone and treated as open when null, so a
                // TUS_Till on today's date still passes. salesTeam, user and customer are
                // dereferenced here and must be non-null when this flag is set.
                AddFilter(
                    new Filter(
                        OnlyProductsWithCorrectBudgetStatement, 
                                      new DbParameter[]
                                      {
                                          new DbIntParameter("salesTeamId", salesTeam.SalesTeamInternalId),
                                          new DbIntParameter("userId", user.UserInternalId),
                                          new DbIntParameter("customerId", customer.CustomerInternalId),
                                          new DbDateParameter("BudgetTerritoryAssignmentCurrentDateTime", CurrentDateTime.Instance.Get()),
                                          new DbDateParameter("currentDateTime", CurrentDateTime.Instance.Get())
                                      }));
            }

            // bookingSheetOrderInternalId may be null and is bound as given; only this clause uses
            // it, while the other arguments feed only the budget clause.
            if (_filterUnPaidBookingSheetProductGroupsOnly)
            {
                AddFilter(
                    new Filter(
                        OnlyUnPaidBookingSheetProductGroupsStatement, 
                        new DbParameter[]
                        {
                            new DbIntParameter("OnlyUnPaidbookingSheetOrderId", bookingSheetOrderInternalId)
                        })
                    );
            }
        }
    }
}
