/*
 * A yes/no filter that, when its value is true, restricts products to those highlighted for the
 * sales teams given at construction. It passes a null customer, which its filter action never
 * reads.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Products;
using Ixritec.BusinessLayer.SalesTeams;

namespace Ixritec.ApplicationLayer.Products.Filters
{
    public class HighlightedProductFilter : ProductLogicalFilter {
        #region constructors
        internal HighlightedProductFilter(IEnumerable<SalesTeam> salesTeams)
            : base(ProductFilterType.Highlighted, null, salesTeams, ExecuteSetFilter) {
        }
        #endregion
        #region methods
        /// <summary>
        /// True whenever values exist, and for a logical filter these are always the fixed pair
        /// true and false.
        /// </summary>
        internal override bool HasAvailableItems => AvailableValues.Any();
        private static Task ExecuteSetFilter(ProductCollectionFilterBuilder filter, Customer customer, IEnumerable<SalesTeam> salesTeams) {
            filter.FilterHighlightedProducts(salesTeams);
            return Task.FromResult(0);
        }
        #endregion
    }
}
