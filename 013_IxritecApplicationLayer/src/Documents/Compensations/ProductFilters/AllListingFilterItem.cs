/*
 * Two filter items that narrow a product collection to one customer and one sales team. The
 * listing item calls FilterProductsListedAtCustomer on the filter builder, and the power-product
 * item calls FilterProductsOnCustomerMinimumMustList. Each item stores its constructor arguments
 * and passes them to the builder when SetFilter runs. The label type is fixed once, at
 * construction, from a boolean flag.
 */
#region

using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Products;
using Ixritec.BusinessLayer.SalesTeams;

#endregion

namespace Ixritec.ApplicationLayer.Documents.Compensations.ProductFilters
{
	public class AllListingFilterItem : ListingFilterItem
	{
		private readonly Customer _customer;
		private readonly SalesTeam _salesTeam;
        private readonly ListingFilterItemLabelType _itemLabelType;

		public AllListingFilterItem(Customer customer, SalesTeam salesTeam, bool hasMultipleCustomerListings)
		{
			_customer = customer;
			_salesTeam = salesTeam;
            // The flag only chooses the label. True gives AllListedProducts and false gives
            // ListedProductsOnly, and SetFilter applies the same filter either way.
            _itemLabelType = hasMultipleCustomerListings ? ListingFilterItemLabelType.AllListedProducts : ListingFilterItemLabelType.ListedProductsOnly;
		}

        public override ListingFilterItemLabelType ItemLabelType
        {
            get { return _itemLabelType; }
        }

		public override void SetFilter(ProductCollectionFilterBuilder filterBuilder)
		{
			// The single sales team is wrapped in a one-element array to match the builder's
			// parameter.
			filterBuilder.FilterProductsListedAtCustomer(_customer, new[] {_salesTeam});
		}
	}

    public class AllPowerProductsFilterItem : PowerProductListFilterItem
    {
        private readonly Customer _customer;
        private readonly SalesTeam _salesTeam;
        private readonly PowerProductListFilterItemLabelType _itemLabelType;

        public AllPowerProductsFilterItem(Customer customer, SalesTeam salesTeam, bool hasMultiplePowerProductList)
        {
            _customer = customer;
            _salesTeam = salesTeam;
            // Same rule as the listing item: the flag changes only the label (AllPowerProducts or
            // PowerProductsOnly), never the filter.
            _itemLabelType = hasMultiplePowerProductList ? PowerProductListFilterItemLabelType.AllPowerProducts : PowerProductListFilterItemLabelType.PowerProductsOnly;
        }

        public override PowerProductListFilterItemLabelType ItemLabelType
        {
            get { return _itemLabelType; }
        }

        public override void SetFilter(ProductCollectionFilterBuilder filterBuilder)
        {
            // This is the same customer and team pair as the listing item, sent to the must-list
            // filter instead.
            filterBuilder.FilterProductsOnCustomerMinimumMustList(_customer, new[] { _salesTeam });
        }
    }
}
