/*
 * A yes/no filter that limits products to new ones when its value is true. It passes null customer
 * and sales teams to the base, and its filter action uses neither.
 */
using System.Linq;
using System.Threading.Tasks;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Products;
using Ixritec.BusinessLayer.SalesTeams;

namespace Ixritec.ApplicationLayer.Products.Filters
{
    public class NewProductProductFilter : ProductLogicalFilter {
        #region constructors
        internal NewProductProductFilter()
            : base(ProductFilterType.NewProduct, null, null, ExecuteSetFilter) {
        }
        #endregion
        #region properties
        internal override bool HasAvailableItems => AvailableValues.Any();
        #endregion
        #region methods
        private static Task ExecuteSetFilter(ProductCollectionFilterBuilder filter, Customer customer, System.Collections.Generic.IEnumerable<SalesTeam> salesTeams) {
            // Runs synchronously; the completed task only fits the delegate signature.
            filter.FilterNewProducts();
            return Task.FromResult(0);
        }
        #endregion
    }
}
