/*
 * SQL filter that keeps only products flagged as new in a customer's listing for the given sales
 * teams. The constructors build " and <key> in (subquery)" from ListedProducts rows with
 * NewInListing = 1, optionally narrowed to one product, followed by a sales team condition from
 * GetSalesTeamsStatement.
 */
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.SalesTeams;

namespace Ixritec.BusinessLayer.Products.Filters
{
    internal class NewInListingProductFilter : Filter
    {
        #region Statements

        private const string NewInListingStatement =
           @"
       select ListedProducts.ProductId
         from ListedProducts
         where ListedProducts.CustomerId = @ListingCusId
               and ListedProducts.NewInListing = 1 ";

        /// <summary>
        /// Appended after NewInListingStatement, so it joins the same where clause with "and".
        /// </summary>
        private const string SpecificProductCondition =
           @"
               and ListedProducts.ProductId = @productId ";

        #endregion

        #region Infrastructure

        /// <summary>
        /// Parameter order differs from MinimumMustListProductsFilter: primaryKeyField comes before
        /// salesTeams here.
        /// </summary>
        internal NewInListingProductFilter(int customerInternalId, string primaryKeyField, IEnumerable<SalesTeam> salesTeams)
            : base(
                " and " + primaryKeyField + " in (" + NewInListingStatement + GetSalesTeamsStatement(salesTeams) + ")",
                new DbIntParameter("@ListingCusId", customerInternalId))
        {
        }

        /// <summary>
        /// Passes only if the outer key equals productInternalId and that product is new in the
        /// listing for one of the teams.
        /// </summary>
        internal NewInListingProductFilter(int customerInternalId, int productInternalId, string primaryKeyField, IEnumerable<SalesTeam> salesTeams)
            : base(
                " and " + primaryKeyField + " in (" + NewInListingStatement + SpecificProductCondition + GetSalesTeamsStatement(salesTeams) + ")",
                new DbIntParameter("@ListingCusId", customerInternalId),
                new DbIntParameter("@productId", productInternalId))
        {
        }

        #endregion

        #region Utilities

        /// <summary>
        /// Example: teams 2 and 5 give " and ListedProducts.SalesTeamId in (2,5)". An empty
        /// sequence gives the always-false " and (1 = 2) ", so no product passes.
        /// </summary>
        private static string GetSalesTeamsStatement(IEnumerable<SalesTeam> salesTeams)
        {
            string salesTeamsCommaSeparated = salesTeams.Aggregate(
                string.Empty,
                (current, salesTeam) =>
                    current + salesTeam.SalesTeamInternalId.ToString() + ",");

            if (salesTeamsCommaSeparated == string.Empty)
            {
                return " and (1 = 2) ";
            }

            // Drops the trailing comma left by Aggregate before closing the list.
            return " and ListedProducts.SalesTeamId in (" + salesTeamsCommaSeparated.Remove(salesTeamsCommaSeparated.Length - 1) + ")";
        }

        #endregion
    }
}
