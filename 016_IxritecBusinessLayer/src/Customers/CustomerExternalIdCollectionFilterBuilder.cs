/*
 * Narrows a CustomerExternalIdCollection load to mappings with a given customer, a given
 * wholesaler, or both; each method adds one AND fragment with its own parameter to the base
 * builder.
 */
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Customers
{
    public class CustomerExternalIdCollectionFilterBuilder : BusinessObjectCollectionFilterBuilder
    {
        public void FilterWhereCustomerIs(Customer customer)
        {
            AddFilter(new Filter(FilterWhereCustomerIsStatement, new DbIntParameter("customerInternalId", customer.CustomerInternalId)));
        }

        public void FilterWhereWholesalerIs(Customer wholesaler)
        {
            // The parameter name differs from customerInternalId and from the collection's
            // customerId, so both filters can sit in one query next to the collection's own
            // condition.
            AddFilter(new Filter(FilterWhereWholesalerIsStatement, new DbIntParameter("wholesalerId", wholesaler.CustomerInternalId)));
        }
        private const string FilterWhereCustomerIsStatement = @"
         AND MapCusID.CUS_ID = @customerInternalId";


        private const string FilterWhereWholesalerIsStatement = @"
         AND MapCusID.DST_ID = @wholesalerId";
    }
}
