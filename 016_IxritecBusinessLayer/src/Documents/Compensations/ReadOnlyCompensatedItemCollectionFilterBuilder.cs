/*
 * Builds the SQL restrictions for a read-only list of compensation rows, all written against the
 * OrderRow table and its PRD_ID column. Most public methods add their filter to the base builder
 * at once. The budget-access restriction takes two steps:
 * FilterCompensatedItemsWithoutInaccessibleBudgetOnly only records the user, and
 * SetFilterParameters later turns that into a parameterized filter once the customer and sales
 * team are known. If SetFilterParameters runs without that earlier call, it adds nothing. The
 * payment-state fragments are correlated on OrderRow.ORD_TID and ORDR_ID and need no parameters.
 */
namespace Ixritec.BusinessLayer.Documents.Compensations
{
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

    public class ReadOnlyCompensatedItemCollectionFilterBuilder : BusinessObjectCollectionFilterBuilder, IPaymentProductCollectionFilterBuilder
    {
        /// <summary>
        /// Keeps a row only if no payment item on a non-cancelled Payment refers to it and no
        /// BudgetSpending row names it as its compensation row. Payments with PMT_DateCancelled set
        /// do not count. The fragment starts with 'and', so it extends an existing condition rather
        /// than standing alone.
        /// </summary>
        private const string OnlyUnPaidCompensationItemsStatement = @"
         and OrderRow.ORDR_ID not in (select PaymentItemORD.ORDR_ID
                                        from PaymentItemORD
                                             join Payment
                                               on Payment.PMT_ID = PaymentItemORD.PMT_ID                                          
                                              and Payment.PMT_DateCancelled is null
                                       where PaymentItemORD.ORD_TID = OrderRow.ORD_TID
                                         and PaymentItemORD.ORDR_ID = OrderRow.ORDR_ID)
         and OrderRow.ORDR_ID not in (select BudgetSpending.Compensation_ORDR_ID
                                        from BudgetSpending
                                       where BudgetSpending.Compensation_ORD_TID = OrderRow.ORD_TID
                                         and BudgetSpending.Compensation_ORDR_ID = OrderRow.ORDR_ID)";

        /// <summary>
        /// Matches the payment half of the unpaid filter in reverse: a row passes only when at
        /// least one payment item on a non-cancelled payment points to it. BudgetSpending is not
        /// checked here, so a row settled only through budget spending does not pass.
        /// </summary>
        private const string OnlyPaidCompensatedItemsThroughPaymentStatement = @"
         and OrderRow.ORDR_ID in (select PaymentItemORD.ORDR_ID
                                    from PaymentItemORD
                                             join Payment
                                               on Payment.PMT_ID = PaymentItemORD.PMT_ID                                          
                                              and Payment.PMT_DateCancelled is null
                                   where PaymentItemORD.ORD_TID = OrderRow.ORD_TID
                                     and PaymentItemORD.ORDR_ID = OrderRow.ORDR_ID)";

        private const string ProductsWithCorrectBudgetStatement = @"
         and (   (not exists (select 1
                                from Budget
                               where Budget.BUD_ID = OrderRow.BudgetTerritory_BUD_ID))
              or (exists (
            select 1
              from OrderRow as OrderRowWithBudget
                  join Budget
                    on Budget.BUD_ID = OrderRowWithBudget.BudgetTerritory_BUD_ID
                   and Budget.ST_ID = @salesTeamId
                  join BudgetTerritoryAssignment 
                    on BudgetTerritoryAssignment.BUD_ID = Budget.BUD_ID
                   and BudgetTerritoryAssignment.TER_ID = OrderRowWithBudget.BudgetTerritory_TER_ID
                   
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
            where OrderRowWithBudget.ORD_TID = OrderRow.ORD_TID
              and OrderRowWithBudget.ORDR_ID = OrderRow.ORDR_ID)
                 )
             )";


        
        /// <summary>
        /// Set by FilterCompensatedItemsWithoutInaccessibleBudgetOnly and read only in
        /// SetFilterParameters. It is never cleared, so every later SetFilterParameters call adds
        /// the budget filter again.
        /// </summary>
        private bool _filterCompensatedItemsWithoutInaccessibleBudgetOnly;
        /// <summary>
        /// The user whose primary and secondary territories decide budget access.
        /// SetFilterParameters dereferences it whenever the flag is set.
        /// </summary>
        private User _userForBudget;

        /// <summary>
        /// Adds the unpaid fragment at once.
        /// </summary>
        public void FilterUnPaidCompensatedItemsOnly()
        {
            this.AddFilter(new Filter(OnlyUnPaidCompensationItemsStatement));
        }

        /// <summary>
        /// Only records the request; no filter exists until SetFilterParameters runs, so this must
        /// be called first. A second call replaces the stored user.
        /// </summary>
        public void FilterCompensatedItemsWithoutInaccessibleBudgetOnly(User user)
        {
            _filterCompensatedItemsWithoutInaccessibleBudgetOnly = true;
            _userForBudget = user;
        }

        /// <summary>
        /// Adds the paid-through-payment fragment at once; it is internal, so only code in this
        /// assembly can apply it.
        /// </summary>
        internal void FilterPaidCompensatedItemsThroughPaymentOnly()
        {
            this.AddFilter(new Filter(OnlyPaidCompensatedItemsThroughPaymentStatement));
        }
        
        /// <summary>
        /// Turns the recorded budget request into a filter bound to the given sales team, customer
        /// and stored user. customer and salesTeam are only dereferenced when the flag is set.
        /// </summary>
        internal void SetFilterParameters(Customer customer, SalesTeam salesTeam)
	    {
            if(_filterCompensatedItemsWithoutInaccessibleBudgetOnly)
            {
                // The SQL compares only the date part of BudgetTerritoryAssignmentCurrentDateTime
                // with the secondary-territory validity range, taken from CurrentDateTime at the
                // moment this runs.
                this.AddFilter(new Filter(ProductsWithCorrectBudgetStatement,
                    new DbIntParameter("salesTeamId", salesTeam.SalesTeamInternalId),
                    new DbIntParameter("userId", _userForBudget.UserInternalId),
                    new DbIntParameter("customerId", customer.CustomerInternalId),
                    new DbDateParameter("BudgetTerritoryAssignmentCurrentDateTime", CurrentDateTime.Instance.Get()),
                    new DbDateParameter("currentDateTime", CurrentDateTime.Instance.Get())));
            }
	    }
        
        /// <summary>
        /// Delegates to CategoryProductsFilter, giving it the category IdPath and OrderRow.PRD_ID
        /// as the column to restrict.
        /// </summary>
        public void FilterProductCategoryHierarchy(ProductCategory productCategory)
        {
            this.AddFilter(new CategoryProductsFilter(productCategory.IdPath, "OrderRow.PRD_ID"));
        }

        /// <summary>
        /// Same pattern as the category filter, with the brand hierarchy id passed alongside the
        /// path.
        /// </summary>
        public void FilterProductBrandHierarchy(ProductBrand productBrand)
        {
            this.AddFilter(new BrandProductsFilter(productBrand.BrandHierarchyInternalId, productBrand.IdPath, "OrderRow.PRD_ID"));
        }
        
        /// <summary>
        /// The codelist restriction is built by PaymentProductFilterServant and aimed at
        /// OrderRow.PRD_ID.
        /// </summary>
        public void FilterProductCodelist(CodelistItem codelist)
        {
            PaymentProductFilterServant servant = new PaymentProductFilterServant();
            Filter filter = servant.GetCodelistItemFilter(codelist, "OrderRow.PRD_ID");
            this.AddFilter(filter);
        }

        /// <summary>
        /// Uses the FullTextSearchProduct singleton; customer and sales team are only passed on to
        /// it.
        /// </summary>
        public void FilterProductFullText(string fulltext, Customer customer, SalesTeam salesTeam)
        {
            FullTextSearchProduct fullTextSearchProduct = FullTextSearchProduct.Instance;
            this.AddFilter(fullTextSearchProduct.GetFilter(fulltext, "OrderRow.PRD_ID", customer, salesTeam));
        }
    }
}
