/*
 * Final-order filter that picks at most one wholesaler from the supplied customers. It is active
 * whenever a customer is selected. Applying it restricts the builder to orders created for that
 * customer.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Customers;
using Ixritec.BusinessLayer.Documents.Orders;

namespace Ixritec.ApplicationLayer.Documents.Orders.Filters.FinalOrder
{
    public class FinalOrderWholesalerFilter : FinalOrderOneFromManyFilter<Customer>
    {
        public FinalOrderWholesalerFilter(IEnumerable<Customer> availableValues) : base(FinalOrderFilterType.Wholesaler, availableValues, GetIsActive, SetFilter)
        {
        }
        
        internal override bool HasAvailableItems => AvailableValues.Any();

        private static Task SetFilter(FinalOrderCollectionFilterBuilder filter, Customer value)
        {
            if (value != null)
            {
                // The builder takes a sequence, so the single selection is wrapped in a
                // one-element array holding its business-layer customer.
                filter.FilterFinalOrdersCreatedForWholesalers(new [] { value.BlCustomer });
            }

            return Task.FromResult(0);
        }   

        private static bool GetIsActive(Customer value)
        {
            return value != null;
        }
    }
}
