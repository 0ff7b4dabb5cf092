/*
 * Yes-or-no filter that, when Value is true, limits products through FilterNewProducts. Customer
 * and sales team are taken only for the shared logical-filter constructor, and ExecuteSetFilter
 * ignores both.
 */
using System.Linq;
using System.Threading.Tasks;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Products;
using Ixritec.BusinessLayer.SalesTeams;

namespace Ixritec.ApplicationLayer.Documents.Compensations.ProductFilters
{
    public class CompensatedNewProductProductFilter : CompensatedProductLogicalFilter
    {
        internal CompensatedNewProductProductFilter(Customer customer, SalesTeam salesTeam)
            : base(
                CompensatedProductFilterType.NewProduct,
                customer,
                salesTeam,
                ExecuteSetFilter)
        {
            
        }

        /// <summary>
        /// Always true, since the logical base always supplies the two values true and false.
        /// </summary>
        internal override bool HasAvailableItems
        {
            get { return AvailableValues.Any(); }
        }

        private static Task ExecuteSetFilter(ProductCollectionFilterBuilder filter, Customer customer, SalesTeam salesTeam)
        {
            filter.FilterNewProducts();

            return Task.FromResult(0);
        }
    }
}
