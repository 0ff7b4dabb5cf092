/*
 * SQL filter that keeps only products on a customer's minimum must list for the given sales teams.
 * Each constructor builds " and <key> in (subquery)". The subquery selects ProductId for the
 * customer, optionally narrowed to one product, and ends with the sales team condition that
 * GetSalesTeamsStatement returns. Only the customer and product ids are bound as parameters.
 */
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.SalesTeams;

namespace Ixritec.BusinessLayer.Products.Filters
{
   internal class MinimumMustListProductsFilter : Filter
   {
      #region Statements

      private const string MinimumMustListProductsStatement =
         @"
         select MinimumMustListProductsInternal.ProductId
           from MinimumMustListProductsInternal
          where MinimumMustListProductsInternal.CustomerId = @mmlCusID";

      /// <summary>
      /// Same as the statement above plus a product match, so the subquery returns at most that one
      /// product id.
      /// </summary>
      private const string MinimumMustListProductStatement =
         @"
         select MinimumMustListProductsInternal.ProductId
           from MinimumMustListProductsInternal
          where MinimumMustListProductsInternal.CustomerId = @mmlCusID
            and MinimumMustListProductsInternal.ProductId = @mmlPrdId";

      #endregion

      #region Infrastructure

      /// <summary>
      /// primaryKeyField is concatenated as-is, so it must name the outer query's product key
      /// column.
      /// </summary>
      internal MinimumMustListProductsFilter(int customerId, IEnumerable<SalesTeam> salesTeams, string primaryKeyField)
          : base(
             " and " + primaryKeyField + " in (" + MinimumMustListProductsStatement + GetSalesTeamsStatement(salesTeams) + ")",
             new DbIntParameter("@mmlCusID", customerId))
      {
      }

      /// <summary>
      /// The outer row passes only if its key equals productId and that product is on the
      /// customer's list for one of the teams.
      /// </summary>
      internal MinimumMustListProductsFilter(int customerId, int productId, IEnumerable<SalesTeam> salesTeams, string primaryKeyField)
          : base(
             " and " + primaryKeyField + " in (" + MinimumMustListProductStatement + GetSalesTeamsStatement(salesTeams) + ")",
              new DbIntParameter("@mmlCusID", customerId),
              new DbIntParameter("@mmlPrdId", productId))
      {
      }

      #endregion

      #region Utilities

      /// <summary>
      /// Example: teams 3 and 7 give "3,7," and then " and
      /// MinimumMustListProductsInternal.SalesTeamId in (3,7)". No teams gives " and (1 = 2) ",
      /// which is always false, so the filter admits no product.
      /// </summary>
      private static string GetSalesTeamsStatement(IEnumerable<SalesTeam> salesTeams)
      {
         // Each team id is followed by a comma, added by repeated string concatenation.
         string salesTeamsCommaSeparated = salesTeams.Aggregate(
             string.Empty,
             (current, salesTeam) =>
                 current + salesTeam.SalesTeamInternalId.ToString() + ",");

         if (salesTeamsCommaSeparated == string.Empty)
         {
            return " and (1 = 2) ";
         }

         // Remove(Length - 1) drops the trailing comma. Ids are ints, so the list holds only
         // digits and commas.
         return " and MinimumMustListProductsInternal.SalesTeamId in (" + salesTeamsCommaSeparated.Remove(salesTeamsCommaSeparated.Length - 1) + ")";
      }

      #endregion
   }
}
