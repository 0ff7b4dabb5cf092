/*
 * Restricts a product query to products listed for one customer in the given sales teams, or, with
 * the first constructor's flag, to products not listed there. Each constructor appends a sales
 * team condition from GetSalesTeamsStatement to an " and <key> in (...)" fragment over
 * ListedProducts.
 */
namespace Ixritec.BusinessLayer.Products.Filters
{
    using Infrastructure;
    using Infrastructure.Database.DbWrappers;
    using System.Collections.Generic;
    using System.Linq;
    using Ixritec.BusinessLayer.SalesTeams;

    internal class ListingProductFilter : Filter
    {
        private const string ListedProductsStatement = @"
       select ListedProducts.ProductId
         from ListedProducts
         where ListedProducts.CustomerId = @ListingCusId";

        private const string ListedProductStatement = @"
       select ListedProducts.ProductId
         from ListedProducts
         where ListedProducts.CustomerId = @ListingCusId
           and ListedProducts.ProductId = @ListingPrdId";

        internal ListingProductFilter(
            int customerId,
            string primaryKeyField,
            string prefixParameters,
            IEnumerable<SalesTeam> salesTeams,
            bool onlyNotListedProducts = false)
            : base(
                  $@" and {primaryKeyField}{(onlyNotListedProducts ? " not in (" : " in (")}
       select ListedProducts.ProductId
         from ListedProducts
         where ListedProducts.CustomerId = @ListingCusId".Replace("@ListingCusId", "@ListingCusId" + prefixParameters) +
                  GetSalesTeamsStatement(salesTeams) + ")",
                  new DbIntParameter("@ListingCusId" + prefixParameters, customerId))
        {
        }

        /// <summary>
        /// Narrows the listing check to one product; its parameter names carry no prefix.
        /// </summary>
        internal ListingProductFilter(
            int customerId,
            int productId,
            string primaryKeyField,
            IEnumerable<SalesTeam> salesTeams)
            : base(
                  $@" and {primaryKeyField} in (
       select ListedProducts.ProductId
         from ListedProducts
         where ListedProducts.CustomerId = @ListingCusId
           and ListedProducts.ProductId = @ListingPrdId" + GetSalesTeamsStatement(salesTeams) + ")",
                  new DbIntParameter("@ListingCusId", customerId),
                  new DbIntParameter("@ListingPrdId", productId))
        {
        }

        /// <summary>
        /// Joins team IDs with commas and drops the trailing one: teams 3 and 7 give "3,7," and
        /// then " and ListedProducts.SalesTeamId in (3,7)".
        /// </summary>
        private static string GetSalesTeamsStatement(IEnumerable<SalesTeam> salesTeams)
        {
            var salesTeamsStatement = salesTeams.Aggregate(string.Empty, (current, salesTeam) => $"{current}{salesTeam.SalesTeamInternalId},");

            // With no teams, 1 = 2 empties the subquery, so an in filter matches no product and a
            // not in filter excludes none.
            if (salesTeamsStatement == string.Empty)
                return " and (1 = 2) ";

            return " and ListedProducts.SalesTeamId in (" + salesTeamsStatement.Remove(salesTeamsStatement.Length - 1) + ")";
        }
    }
}
