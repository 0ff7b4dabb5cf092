/*
 * Loads one row of the MapCusID table by its MC_ID and exposes it as a read-only record that links
 * an external identifier to a customer and a wholesaler. The internal constructor runs the query
 * and throws RecordNotFoundException when no row comes back. Otherwise FillFieldsFromDataReader
 * copies the columns into properties. The related Customer objects and the codelist item are not
 * fetched then: each is wrapped in a Lazy and built only on the first read of its property.
 */
using System;
using System.Linq;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Customers
{
    public class CustomerExternalId
    {
        private const string SqlStatement = @"
         select MapCusID.MC_ID as InternalId,
                MapCusID.MC_RealID as Id, 
                MapCusID.MC_Type as Type, 
                MapCusID.MC_CusID as ExternalCustomerId, 
                MapCusID.CUS_ID as CustomerId, 
                MapCusID.DST_ID as DistributorId, 
                MapCusID.MC_Note as Note
         from MapCusID 
         where MapCusID.MC_ID = @mapCusId";

        /// <summary>
        /// The reader is disposed when the using block ends, so FillFieldsFromDataReader must copy
        /// every column it needs into fields or closures before returning.
        /// </summary>
        internal CustomerExternalId(int mapInternalId)
        {
            using (var dataReader = DatabaseContext.Current.Database.ExecuteQueryTopOne(SqlStatement, true, new DbIntParameter("mapCusId", mapInternalId)))
            {
                if (dataReader == null)
                {
                    throw new RecordNotFoundException();
                }
                FillFieldsFromDataReader(dataReader);
            }
        }

        public int CustomerExternalIdInternalId { get; private set; }

        public string Id { get; private set; }

        public CodelistItem ExternalIdType => _customerExternalIdType.Value;

        public string ExternalId { get; private set; }

        public Customer Customer => _customer.Value;

        public Customer Wholesaler => _wholesaler.Value;

        public string Note { get; private set; }

        private void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow)
        {
            CustomerExternalIdInternalId = dataReaderRow.GetIntValue("InternalId").GetValueOrDefault();
            Id = dataReaderRow.GetStringValue("Id", true);
            ExternalId = dataReaderRow.GetStringValue("ExternalCustomerId", true);

            // A null CUS_ID becomes 0 through GetValueOrDefault, and that 0 is what Customer
            // receives when the property is first read; DST_ID below is handled the same way.
            var customerId = dataReaderRow.GetIntValue("CustomerId").GetValueOrDefault();
            _customer = new Lazy<Customer>(() => new Customer(customerId));

            var distributorId = dataReaderRow.GetIntValue("DistributorId").GetValueOrDefault();
            _wholesaler = new Lazy<Customer>(() => new Customer(distributorId));

            var mappedType = dataReaderRow.GetIntValue("Type");
            _customerExternalIdType = new Lazy<CodelistItem>(() =>
            {
                // Unlike the customer ids, a null Type is kept as null, so ExternalIdType returns
                // null instead of looking up an item.
                if(!mappedType.HasValue)
                    return null;
                return CodelistItemCollection.GetCodelistItem(CodelistItemId.CustomerMapIdCodelist, mappedType.Value);
            });
            Note = dataReaderRow.GetStringValue("Note", true);
        }

        private Lazy<CodelistItem> _customerExternalIdType;
        private Lazy<Customer> _customer;
        private Lazy<Customer> _wholesaler;
    }
}
