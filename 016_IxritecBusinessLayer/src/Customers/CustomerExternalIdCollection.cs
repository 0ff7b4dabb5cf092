/*
 * Holds the external-id mappings of one customer, using the shared BusinessObjectCollection base
 * with the MapCusId table, its MC_ID column as key and a condition bound to that customer's
 * internal id. Each item is built through Load, which runs CustomerExternalId's own single-row
 * query.
 */
using System.Collections.Generic;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Customers
{
    public class CustomerExternalIdCollection : BusinessObjectCollection<int, CustomerExternalId>
    {
        internal CustomerExternalIdCollection(Customer customer)
            : base(MapCusIdInSelect, MapCusIdTableInSelect, OnlyCustomerStatement, new DbIntParameter("customerId", customer.CustomerInternalId))
        {
        }

        public IEnumerable<int> LoadItems(CustomerExternalIdCollectionFilterBuilder filterBuilder)
        {
            // The cast makes the call bind to the base-class overload; without it this method
            // would be the better match and would call itself forever.
            return LoadItems((BusinessObjectCollectionFilterBuilder)filterBuilder);
        }

        public CustomerExternalId GetExternalId(int mappedInternalId)
        {
            return GetObjectByInternalId(mappedInternalId);
        }

        public CustomerExternalId GetExternalIdAtIndex(int index)
        {
            return GetObjectAtIndex(index);
        }

        protected override CustomerExternalId Load(int externalId)
        {
            return new CustomerExternalId(externalId);
        }

        private const string MapCusIdInSelect = "MapCusId.MC_ID as MapCusInternalId";
        private const string MapCusIdTableInSelect = "MapCusId";
        /// <summary>
        /// A mapping is included when the customer is either its CUS_ID or its DST_ID, so one row
        /// can belong to the collection of the customer and to that of the wholesaler.
        /// </summary>
        private const string OnlyCustomerStatement = @"AND (MapCusId.CUS_ID = @customerId
                                                         OR MapCusId.DST_ID = @customerId)";
    }
}
