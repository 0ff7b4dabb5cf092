/*
 * Adds product filters for final booking sheet orders on top of the shared order filter builder.
 * The filters cover unpaid rows only, products whose budget is reachable, category or brand
 * hierarchy, codelist item and full text. Each filter targets the ProductId column, either as a
 * SQL fragment starting with "and" or as a filter object. The budget filter depends on customer,
 * user and sales team, so its public method only sets a flag and SetFilterParameters adds the
 * filter later. The flag must be set before SetFilterParameters is called for the filter to take
 * effect.
 */
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.AdditionalObjects.Tables;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Payments;
using Ixritec.BusinessLayer.Products;
using Ixritec.BusinessLayer.Products.Filters;
using Ixritec.BusinessLayer.SalesTeams;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.BookingSheets.Order
{
    public class FinalBookingSheetOrderProductCollectionFilterBuilder: BookingSheetOrderProductCollectionFilterBuilder, IPaymentProductCollectionFilterBuilder
    {
        private const string OnlyUnPaidBookingSheetProductsStatement = @"
         and ProductId in (select BookingSheetOrderRow.PRD_ID
                             from BookingSheetOrderRow
                            where BookingSheetOrderRow.BSOH_ID = @bookingSheetOrderId
                              and BookingSheetOrderRow.BSPG_ID = @productGroupId
                              and BookingSheetOrderRow.BSOR_Paid is null)";

        private const string OnlyProductsWithCorrectBudgetStatement = @"
         and ProductId in (select BookingSheetOrderRow.PRD_ID
                             from BookingSheetOrderRow
                                  left outer join BookingSheetProductAssignment
                                    on BookingSheetProductAssignment.BSPG_ID = BookingSheetOrderRow.BSPG_ID 
                                   and BookingSheetProductAssignment.PRD_ID = BookingSheetOrderRow.PRD_ID
                                   and (   BookingSheetProductAssignment.BUD_ID is null
                                        or (exists (select 1
                                                      from BookingSheetProductAssignment as BookingSheetProductAssignmentWithBudget
                                                           join Budget
                                                             on Budget.BUD_ID = BookingSheetProductAssignmentWithBudget.BUD_ID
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
                                                     where BookingSheetProductAssignmentWithBudget.BSPG_ID = BookingSheetProductAssignment.BSPG_ID
                                                       and BookingSheetProductAssignmentWithBudget.PRD_ID = BookingSheetProductAssignment.PRD_ID)
                                            )
                                        )
                                  left outer join BookingSheetProductAssignment as BookingSheetProductAssignmentDelete
                                    on BookingSheetProductAssignmentDelete.BSPG_ID = BookingSheetOrderRow.BSPG_ID 
                                   and BookingSheetProductAssignmentDelete.PRD_ID = BookingSheetOrderRow.PRD_ID
                            where BookingSheetOrderRow.BSOH_ID = @bookingSheetOrderId
                              and BookingSheetOrderRow.BSPG_ID = @productGroupId
                              and (   BookingSheetProductAssignment.PRD_ID is not null
                                   or BookingSheetProductAssignmentDelete.PRD_ID is null))";
        
        /// <summary>
        /// Set by FilterProductsWithoutInaccessibleBudgetOnly and read by SetFilterParameters. It
        /// is never cleared, so each later SetFilterParameters call runs AddFilter again.
        /// </summary>
        private bool _filterProductsWithoutInaccessibleBudgetOnly;
        
        public void FilterUnPaidBookingSheetProductsOnly()
        {
            this.AddFilter(new Filter(OnlyUnPaidBookingSheetProductsStatement));
        }

        /// <summary>
        /// Only records the request, because the filter needs ids that arrive later through
        /// SetFilterParameters. The filter's customer rule works as follows. A customer with no
        /// CusTerr rows may use any budget territory. Otherwise the budget territory must be one of
        /// the customer's territories or, when the budget is spendable on subterritories, a parent
        /// of one, matched by TER_IDPath prefix.
        /// </summary>
        public void FilterProductsWithoutInaccessibleBudgetOnly()
        {
            _filterProductsWithoutInaccessibleBudgetOnly = true;
        }

        /// <summary>
        /// A budget assignment passes three checks. Its budget must belong to this sales team. Its
        /// territory assignment must have an amount above zero. When the order row already has a
        /// final quantity, its territory must equal the commitment territory for that order, group
        /// and product. It must then also satisfy the user rule and the customer rule.
        /// </summary>
        internal void SetFilterParameters(Customer customer, User user, SalesTeam salesTeam)
        {
            // With the flag unset nothing is added and the arguments are never read, so null
            // arguments are accepted. With the flag set, each argument's id is read, and a null
            // argument throws NullReferenceException.
            if (_filterProductsWithoutInaccessibleBudgetOnly)
            {
                // User rule: with BTA_SpendableOnSubterritories 0, the territory must be one of
                // the user's primary territories. When BUD_AllowSecodaryUser is 1, a secondary
                // territory whose TUS_From..TUS_Till window covers the current date also counts,
                // with a missing bound treated as open. With BTA_SpendableOnSubterritories 1, any
                // territory whose TER_IDPath prefixes such a territory's path also counts.
                // Example: TUS_From null and TUS_Till yesterday gives today <= today as true but
                // yesterday >= today as false, so that secondary territory is excluded.
                this.AddFilter(new Filter(OnlyProductsWithCorrectBudgetStatement,
                                          new DbIntParameter("salesTeamId", salesTeam.SalesTeamInternalId),
                                          new DbIntParameter("userId", user.UserInternalId),
                                          new DbIntParameter("customerId", customer.CustomerInternalId),
                                          new DbDateParameter("BudgetTerritoryAssignmentCurrentDateTime", CurrentDateTime.Instance.Get()),
                                          new DbDateParameter("currentDateTime", CurrentDateTime.Instance.Get())));
            }
        }
        
        public void FilterProductCategoryHierarchy(ProductCategory productCategory)
        {
            // Passes the category's IdPath and the ProductId column to CategoryProductsFilter,
            // which builds the condition.
            this.AddFilter(new CategoryProductsFilter(productCategory.IdPath, "ProductId"));
        }

        public void FilterProductBrandHierarchy(ProductBrand productBrand)
        {
            // A brand filter needs both the brand hierarchy id and the IdPath, unlike the category
            // filter, which needs only the path.
            this.AddFilter(new BrandProductsFilter(productBrand.BrandHierarchyInternalId, productBrand.IdPath, "ProductId"));
        }

        public void FilterProductCodelist(CodelistItem codelist)
        {
            // PaymentProductFilterServant builds the condition for the codelist item against
            // ProductId. The same column is used as in the other filters.
            var paymentProductFilter = new PaymentProductFilterServant();
            var progressBalanceItemProductFilter = paymentProductFilter.GetCodelistItemFilter(codelist, "ProductId");
            this.AddFilter(progressBalanceItemProductFilter);
        }

        public void FilterProductFullText(string fulltext, Customer customer, SalesTeam salesTeam)
        {
            var fullTextSearchProductTable = FullTextSearchProduct.Instance;
            // Uses the shared FullTextSearchProduct instance. The customer and sales team are
            // passed through with the text, so the matches can depend on both.
            this.AddFilter(fullTextSearchProductTable.GetFilter(fulltext, "ProductId", customer, salesTeam));
        }
    }
}
