/*
 * Yes-or-no filter that, when switched on, limits products to those highlighted for the given
 * sales team. The logical base supplies the values true and false and calls ExecuteSetFilter only
 * when Value is true.
 */
using System.Linq;
using System.Threading.Tasks;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Products;
using Ixritec.BusinessLayer.SalesTeams;

namespace Ixritec.ApplicationLayer.Documents.Compensations.ProductFilters
{
    public class CompensatedHighlightedProductFilter : CompensatedProductLogicalFilter
    {
        internal CompensatedHighlightedProductFilter(Customer customer, SalesTeam salesTeam)
            : base(
                CompensatedProductFilterType.Highlighted,
                customer,
                salesTeam,
                ExecuteSetFilter)
        {
            
        }

        internal override bool HasAvailableItems
        {
            get { return AvailableValues.Any(); }
        }

        /// <summary>
        /// customer is captured by the base but not used here. Only the sales team, wrapped in a
        /// one-item array, reaches the builder.
        /// </summary>
        private static Task ExecuteSetFilter(ProductCollectionFilterBuilder filter, Customer customer, SalesTeam salesTeam)
        {
            filter.FilterHighlightedProducts(new[] { salesTeam });

            return Task.FromResult(0);
        }
    }
}
