/*
 * Single-choice customer filter: one customer from the offered list is written to the statistics
 * settings, and no customer (null) means the filter is off.
 */
using System.Collections.Generic;
using Ixritec.ApplicationLayer.Customers;

namespace Ixritec.ApplicationLayer.Statistics.Filters
{
    public class CustomerStatisticsFilter : StatisticsFilterOneFromManyFilter<Customer>
    {
        internal CustomerStatisticsFilter(IEnumerable<Customer> availableValues)
            : base(StatisticsFilterType.Customer, availableValues, GetIsActive)
        {
        }

        internal override bool SetFilter(StatisticsFilterSettings settings, Customer value)
        {
            // Null is still passed to the settings; only the return value marks the filter
            // inactive.
            var isActive = value != null;
            settings.SetCustomer(value);
            return isActive;
        }

        private static bool GetIsActive(Customer customer)
        {
            return customer != null;
        }
    }
}
