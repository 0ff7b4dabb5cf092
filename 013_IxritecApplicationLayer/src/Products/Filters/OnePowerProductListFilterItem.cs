/*
 * A power-product-list choice for a single minimum must list, showing that list's name. When
 * applied, it restricts products to that list and to the customer's minimum must lists for the
 * given sales teams. PowerProductsFilter creates one of these per list, and only when the customer
 * has two or more lists.
 */
using System.Collections.Generic;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Products;
using Ixritec.BusinessLayer.SalesTeams;

namespace Ixritec.ApplicationLayer.Products.Filters {
    public class OnePowerProductListFilterItem : PowerProductListFilterItem {
        #region fields
        private readonly MinimumMustList _minimumMustList;
        private readonly Customer _customer;
        private readonly IEnumerable<SalesTeam> _salesTeams;
        #endregion

        #region constructors
        public OnePowerProductListFilterItem(MinimumMustList minimumMustList, Customer customer, IEnumerable<SalesTeam> salesTeams) {
            _minimumMustList = minimumMustList;
            _customer = customer;
            _salesTeams = salesTeams;
        }
        #endregion

        #region properties
        public override PowerProductListFilterItemLabelType ItemLabelType => PowerProductListFilterItemLabelType.PowerProductListName;
        public string PowerProductListName => _minimumMustList.Name;
        #endregion

        #region methods
        public override void SetFilter(ProductCollectionFilterBuilder filterBuilder) {
            // Both restrictions use the list, customer and sales teams captured at construction.
            filterBuilder.FilterProductsOnMinimumMustList(_minimumMustList);
            filterBuilder.FilterProductsOnCustomerMinimumMustList(_customer, _salesTeams);
        }
        #endregion
    }
}
