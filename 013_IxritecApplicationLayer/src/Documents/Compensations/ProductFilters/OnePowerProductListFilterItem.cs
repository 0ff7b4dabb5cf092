/*
 * Power product list choice for one minimum must list at one customer and sales team. The power
 * products filter builds one of these per list when two or more lists exist, and its
 * ExecuteSetFilter calls SetFilter here.
 */
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Products;
using Ixritec.BusinessLayer.SalesTeams;

namespace Ixritec.ApplicationLayer.Documents.Compensations.ProductFilters
{
    public class OnePowerProductListFilterItem : PowerProductListFilterItem
    {
        private readonly MinimumMustList _minimumMustList;
        private readonly Customer _customer;
        private readonly SalesTeam _salesTeam;

        public OnePowerProductListFilterItem(MinimumMustList minimumMustList, Customer customer, SalesTeam salesTeam)
        {
            _minimumMustList = minimumMustList;
            _customer = customer;
            _salesTeam = salesTeam;
        }

        public override PowerProductListFilterItemLabelType ItemLabelType
        {
            get { return PowerProductListFilterItemLabelType.PowerProductListName; }
        }

        /// <summary>
        /// Reads the list's Name each time rather than storing a copy.
        /// </summary>
        public string PowerProductListName
        {
            get { return _minimumMustList.Name; }
        }

        /// <summary>
        /// Writes two conditions into one builder: products on the customer's minimum must lists
        /// for this single sales team, then products on this particular list.
        /// </summary>
        public override void SetFilter(ProductCollectionFilterBuilder filterBuilder)
        {
            filterBuilder.FilterProductsOnCustomerMinimumMustList(_customer, new[] {_salesTeam});
            filterBuilder.FilterProductsOnMinimumMustList(_minimumMustList);
        }
    }
}
