/*
 * A power-product-list filter item that, when applied, limits a product filter builder to the
 * customer's minimum must-list products for the given sales teams. It stores the customer and
 * teams from construction. Its label kind depends on whether the customer has more than one power
 * product list.
 */
using System.Collections.Generic;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.ApplicationLayer.Products.Filters
{
        public class AllPowerProductsFilterItem : PowerProductListFilterItem
        {
                #region Fields

                private readonly global::Ixritec.BusinessLayer.Customers.Customer _customer;
                private readonly IEnumerable<global::Ixritec.BusinessLayer.SalesTeams.SalesTeam> _salesTeams;
                private readonly PowerProductListFilterItemLabelType _itemLabelType;

                #endregion

                #region Constructors

                public AllPowerProductsFilterItem(
                    global::Ixritec.BusinessLayer.Customers.Customer customer,
                    IEnumerable<global::Ixritec.BusinessLayer.SalesTeams.SalesTeam> salesTeams,
                    bool hasMultiplePowerProductList)
                {
                        _customer = customer;
                        _salesTeams = salesTeams;
                        // When there are several power product lists, this item covers them all
                        // and gets the "all power products" label. Otherwise it takes the single
                        // list's name as its label.
                        _itemLabelType = hasMultiplePowerProductList ? PowerProductListFilterItemLabelType.AllPowerProducts : PowerProductListFilterItemLabelType.PowerProductListName;
                }

                #endregion

                #region Properties

                public override PowerProductListFilterItemLabelType ItemLabelType
                {
                        get { return _itemLabelType; }
                }

                #endregion

                #region Methods

                public override void SetFilter(ProductCollectionFilterBuilder filterBuilder)
                {
                        // This filter applies the minimum must-list rule, not the listing rule
                        // that AllListingFilterItem uses, although both items hold the same data.
                        filterBuilder.FilterProductsOnCustomerMinimumMustList(_customer, _salesTeams);
                }

                #endregion
        }
}
