/*
 * Filters customer contacts by one relationship type chosen from codelist items supplied by the
 * caller. A null choice leaves the filter inactive, and a chosen item's BlCodelistItem is passed
 * to the contact builder.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.BusinessLayer.Customers;

namespace Ixritec.ApplicationLayer.Customers.Filters
{
    public class CustomerRelationTypeCustomerContactFilter :
        CustomerContactOneFromManyFilter<CodelistItem>
    {
        internal CustomerRelationTypeCustomerContactFilter(IEnumerable<CodelistItem> availableValues)
            : base(CustomerContactFilterType.CustomerRelationType, availableValues, GetIsActive, ExecuteSetFilter)
        {
        }

        public override void ClearValue()
        {
            Value = null;
        }

        private static bool GetIsActive(CodelistItem value)
        {
            return value != null;
        }

        private static Task ExecuteSetFilter(CustomerContactCollectionFilterBuilder filterBuilder, CodelistItem value)
        {
            // value is dereferenced without a check, so this needs a non-null item, which
            // GetIsActive reports as the only active state.
            filterBuilder.FilterCustomerContactRelationship(value.BlCodelistItem);
            return Task.FromResult(0);
        }
    }
}
