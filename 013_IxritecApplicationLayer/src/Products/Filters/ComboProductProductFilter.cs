/*
 * A logical product filter that, when set, limits the product filter builder to combo products.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Products;
using Ixritec.BusinessLayer.SalesTeams;

namespace Ixritec.ApplicationLayer.Products.Filters
{
        public class ComboProductProductFilter : ProductLogicalFilter
        {
                #region C''tor

                /// <summary>
                /// Null is passed for two of the base arguments. This filter needs no
                /// customer-specific data to decide what it filters.
                /// </summary>
                internal ComboProductProductFilter()
                        : base(ProductFilterType.ComboProduct, null, null, ExecuteSetFilter)
                {
                }

                #endregion

                #region Properties

                internal override Boolean HasAvailableItems
                {
                        get { return AvailableValues.Any(); }
                }

                #endregion

                #region Private methods

                /// <summary>
                /// The customer and sales team arguments are required by the delegate signature but
                /// are not used. The filter is the same for every customer.
                /// </summary>
                private static Task ExecuteSetFilter(
                    ProductCollectionFilterBuilder filter,
                    Customer customer,
                    IEnumerable<SalesTeam> salesTeams)
                {
                        filter.FilterComboProducts();
                        return Task.FromResult(0);
                }
                #endregion
        }
}
