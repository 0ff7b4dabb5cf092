/*
 * Single-choice wholesaler filter: one customer from the offered list goes to the settings as the
 * wholesaler, and null means no wholesaler is chosen.
 */
using System.Collections.Generic;
using Ixritec.ApplicationLayer.Customers;

namespace Ixritec.ApplicationLayer.Statistics.Filters
{
    public class OrderWholesalerStatisticsFilter : StatisticsFilterOneFromManyFilter<Customer>
    {
        public OrderWholesalerStatisticsFilter(IEnumerable<Customer> availableValues)
            : base(StatisticsFilterType.OrderWholesaler, availableValues, GetIsActive)
        {
        }

        internal override bool SetFilter(StatisticsFilterSettings settings, Customer value)
        {
            // Null still reaches SetWholesaler; only the returned flag and GetIsActive mark the
            // filter inactive.
            var isActive = value != null;
            settings.SetWholesaler(value);
            return isActive;
        }

        private static bool GetIsActive(Customer wholesaler)
        {
            return wholesaler != null;
        }
    }
}
