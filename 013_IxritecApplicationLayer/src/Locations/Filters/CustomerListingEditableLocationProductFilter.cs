/*
 * A yes/no filter that, when set to true, limits products to those listed at a given customer for
 * the current user's default sales team.
 */
using System;
using System.Linq;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Customers;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.ApplicationLayer.Locations.Filters
{
    public class CustomerListingEditableLocationProductFilter : EditableLocationProductLogicalFilter
    {
        internal CustomerListingEditableLocationProductFilter(Customer customer) :
            base(
                EditableLocationProductFilterType.CustomerListing,
                customer,
                ExecuteSetFilter)
        { }

        /// <summary>
        /// Always true, because the logical base offers the fixed values true and false.
        /// </summary>
        internal override bool HasAvailableItems => AvailableValues.Any();

        internal void SetPositiveValue()
        {
            Value = true;
        }

        private static async System.Threading.Tasks.Task ExecuteSetFilter(ProductCollectionFilterBuilder filter,
            Customer customer)
        {
            // Runs on CustomTaskScheduler. The sales team is read from the current session user
            // when the filter is applied, not when it is constructed.
            await CustomTaskScheduler.Schedule(()=> {
                filter.FilterProductsListedAtCustomer(customer.BlCustomer, new[] { ApplicationSessionContext.Instance.CurrentUser.BlUser.DefaultSalesTeam });
            });
        }
    }
}
