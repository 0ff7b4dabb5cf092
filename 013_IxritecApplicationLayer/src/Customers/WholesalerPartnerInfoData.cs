/*
 * Pairs a customer with its external ids for wholesaler partner info. The internal constructor
 * sets both once, and code outside the class can't change them.
 */
using System.Collections.Generic;

namespace Ixritec.ApplicationLayer.Customers
{
    public class WholesalerPartnerInfoData
    {
        internal WholesalerPartnerInfoData(Customer customer, IEnumerable<CustomerExternalId> customerExternalIds)
        {
            Customer = customer;
            CustomerExternalIds = customerExternalIds;
        }

        public Customer Customer { get; private set; }

        public IEnumerable<CustomerExternalId> CustomerExternalIds { get; private set; }
    }
}
