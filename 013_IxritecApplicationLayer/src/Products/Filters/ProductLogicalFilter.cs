/*
 * Base for yes/no filters. The choices are always true and false, and the filter is active only
 * when Value is true. The supplied action receives the customer and sales teams captured at
 * construction, never the boolean itself.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Products;
using Ixritec.BusinessLayer.SalesTeams;

namespace Ixritec.ApplicationLayer.Products.Filters {
    public abstract class ProductLogicalFilter : ProductOneFromManyFilter<bool> {
        #region constructors
        internal ProductLogicalFilter(ProductFilterType filterType, Customer customer, IEnumerable<SalesTeam> salesTeams, System.Func<ProductCollectionFilterBuilder, Customer, IEnumerable<SalesTeam>, Task> executeSetFilter) 
            : base(filterType, new[]{true, false}, GetIsActive, (filter, value) => executeSetFilter(filter, customer, salesTeams)) {
        }
        #endregion
        #region methods
        private static bool GetIsActive(bool b) {
            return b;
        }
        #endregion
    }
}
