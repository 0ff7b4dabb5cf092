/*
 * Builds restrictions for a sales team query by adding parameterised conditions through the
 * inherited AddFilter. Each public method picks one SQL fragment and binds the ids of the given
 * user, customer or product to its named parameters. Every fragment starts with AND and refers to
 * SalesTeam.ST_ID, so it only works appended to a where clause of a query that has the SalesTeam
 * table in scope.
 */
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Products;
using Ixritec.BusinessLayer.Users;
using Ixritec.BusinessLayer.Customers;

namespace Ixritec.BusinessLayer.SalesTeams
{
      public class SalesTeamCollectionFilterBuilder : BusinessObjectCollectionFilterBuilder
      {
            /// <summary>
            /// EXISTS keeps a team to a single result row even if several link rows match, and both
            /// subqueries must hold: the team must contain the user and be linked to the customer.
            /// </summary>
            private const string SalesTeamForUserAndCustomerCondition = @"
      AND EXISTS (select 1 
                  from User_tabST
                  where     User_tabST.ST_ID = SalesTeam.ST_ID
                        AND User_tabST.USR_ID = @usrId)      
         AND EXISTS (select 1 
                     from CustomerST
                     where     CustomerST.ST_ID = SalesTeam.ST_ID
                           AND CustomerST.CUS_ID = @cusId)";

            private const string SalesTeamForUserAndProductCondition = @"
      AND EXISTS (select 1 
                  from User_tabST
                  where     User_tabST.ST_ID = SalesTeam.ST_ID
                        AND User_tabST.USR_ID = @usrId)      
         AND EXISTS (select 1 
                     from ProductST
                     where     ProductST.ST_ID = SalesTeam.ST_ID
                           AND ProductST.PRD_ID = @prdId)";

            /// <summary>
            /// Unlike the combined fragments, this one places no condition on users, so any team
            /// linked to the product qualifies.
            /// </summary>
            private const string SalesTeamForProductCondition = @"
      AND EXISTS (select 1 
                    from ProductST
                   where     ProductST.ST_ID = SalesTeam.ST_ID
                         AND ProductST.PRD_ID = @prdId)";

            private const string SalesTeamForUserCondition = @"
      AND EXISTS (select 1 
                  from User_tabST
                  where     User_tabST.ST_ID = SalesTeam.ST_ID
                        AND User_tabST.USR_ID = @usrId)";

            public void FilterSalesTeamForUserAndCustomer(User user, Customer customer)
            {
                  // The user and customer are dereferenced for their ids, so passing null for
                  // either throws before any filter is added.
                  AddFilter(new Filter(SalesTeamForUserAndCustomerCondition,
                          new DbIntParameter("usrId", user.UserInternalId),
                          new DbIntParameter("cusId", customer.CustomerInternalId)));
            }

            public void FilterSalesTeamForUserAndProduct(User user, Product product)
            {
                  AddFilter(new Filter(SalesTeamForUserAndProductCondition,
                          new DbIntParameter("usrId", user.UserInternalId),
                          new DbIntParameter("prdId", product.ProductInternalId)));
            }

            public void FilterSalesTeamForProduct(Product product)
            {
                  AddFilter(new Filter(SalesTeamForProductCondition,
                          new DbIntParameter("prdId", product.ProductInternalId)));
            }

            public void FilterSalesTeamForUserOnly(User user)
            {
                  // Matches the teams the user belongs to through the User_tabST link table,
                  // regardless of customer or product.
                  AddFilter(new Filter(SalesTeamForUserCondition,
                          new DbIntParameter("usrId", user.UserInternalId)));
            }

      }
}
