/*
 * A yes/no filter built on the one-from-many filter, with the choices true and false; its
 * condition depends on a customer fixed at construction.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Customers;
using BlCustomer = Ixritec.BusinessLayer.Customers.Customer;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.ApplicationLayer.Locations.Filters
{
    public abstract class EditableLocationProductLogicalFilter :
        EditableLocationProductOneFromManyFilter<bool>
    {
        /// <summary>
        /// The wrapping lambda ignores the bool and passes the captured customer. It runs only when
        /// Value is true, because GetIsActive returns the value itself.
        /// </summary>
        internal EditableLocationProductLogicalFilter(
            EditableLocationProductFilterType filterType,
            Customer customer,
            Func<ProductCollectionFilterBuilder, Customer, Task> executeSetFilter) :
            base(
                filterType,
                new List<bool> { true, false },
                GetIsActive,
                (filter, value) => executeSetFilter(filter, customer)) { }

        private static bool GetIsActive(bool value) => value;

    }
}
