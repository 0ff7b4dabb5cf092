/*
 * A listing filter item that, when applied, limits a product filter builder to the products listed
 * at one customer for the given sales teams. It keeps the customer and teams given at construction
 * and passes them on unchanged. Its label kind depends on how many listings the customer has.
 */
using System;
using System.Collections.Generic;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.ApplicationLayer.Products.Filters
{
        public class AllListingFilterItem : ListingFilterItem
        {
                #region Fields

                private readonly global::Ixritec.BusinessLayer.Customers.Customer _customer;
                private readonly IEnumerable<global::Ixritec.BusinessLayer.SalesTeams.SalesTeam> _salesTeams;
                private readonly ListingFilterItemLabelType _itemLabelType;

                #endregion

                #region Constructors

                internal AllListingFilterItem(
                    global::Ixritec.BusinessLayer.Customers.Customer customer,
                    IEnumerable<global::Ixritec.BusinessLayer.SalesTeams.SalesTeam> salesTeams,
                    Boolean hasMultipleCustomerListings)
                {
                        _customer = customer;
                        _salesTeams = salesTeams;
                        // With two or more listings this item stands for all of them together, so
                        // it gets the "all listed products" label. With one listing or none, the
                        // item shows that listing's name instead.
                        _itemLabelType = hasMultipleCustomerListings ? ListingFilterItemLabelType.AllListedProducts : ListingFilterItemLabelType.ListingName;
                }
                #endregion

                #region Properties

                public override ListingFilterItemLabelType ItemLabelType
                {
                        get { return _itemLabelType; }
                }

                #endregion

                #region Methods

                public override void SetFilter(ProductCollectionFilterBuilder filterBuilder)
                {
                        // The builder receives the stored customer and sales teams exactly as they
                        // were given to the constructor.
                        filterBuilder.FilterProductsListedAtCustomer(_customer, _salesTeams);
                }

                #endregion
        }
}
