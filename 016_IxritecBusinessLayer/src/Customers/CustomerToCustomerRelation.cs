/*
 * Represents one CusRelationship row that links the owning customer (CUS_ID1) to another customer
 * (CUS_ID2) with a type from the customer-customer codelist. The id-based constructor loads an
 * existing row and defers building the related Customer and the CodelistItem to Lazy fields. The
 * customer-only constructor starts an unsaved relation whose lazies return null until the setters
 * assign values. The related customer is only referenced: Insert, Update and Delete write or
 * remove the relation row alone and never save or delete that customer.
 */
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Customers.Repository;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Infrastructure.Database.IdGenerator;
using Ixritec.BusinessLayer.Users;
using System;
using System.Linq;

namespace Ixritec.BusinessLayer.Customers
{
    public class CustomerToCustomerRelation : RelationFromCustomer
    {
        /// <summary>
        /// Reads only the related customer id and the type id; the owning customer is handed to the
        /// constructor.
        /// </summary>
        private const string SqlContactStatement =
        @"
         select CusRelationship.CUS_ID2 as CustomerInternalId, 
                CusRelationship.CUSR_Type as RelationshipInternalId
           from CusRelationship          
          where CusRelationship.CUSR_ID = @relationInternalId";

        /// <summary>
        /// CUSR_IntType receives RelationType.CustomerCustomer, which tells these rows from contact
        /// relations stored in the same table. CUSR_Default and CUSR_Flags are fixed at 0.
        /// </summary>
        private const string InsertIntoCustomerRelationSqlStatement =
        @"
            INSERT into CusRelationship 
            (CUSR_ID, 
             CUSR_Default, 
             CUSR_Flags, 
             CUSR_IntType,
             CUSR_Type, 
             CUS_ID1, 
             CUS_ID2) 
            values 
            (@internalId, 
             0, 
             0, 
             @customerContactOrCustomer, 
             @cusrType,
             @cusId1, 
             @cusId2)";

        private const string DeleteCustomerRelationshipSqlStatement =
        @"
            DELETE FROM CusRelationship 
            WHERE CUSR_ID = @internalId";

        /// <summary>
        /// Only the type and CUS_ID2 change; the owning customer in CUS_ID1 stays as inserted.
        /// </summary>
        private const string UpdateCustomerCustomerRelationSqlStatement =
        @"
            update CusRelationship 
               set CUSR_Type = @cusrType,
                   CUS_ID2 = @cusId2
             where CUSR_ID = @internalId";


        /// <summary>
        /// Owning customer, written as CUS_ID1 on insert.
        /// </summary>
        private readonly Customer _customer;
        /// <summary>
        /// Static and shared across instances; the collection of allowed types is built on the
        /// first read of RelationshipPossibleValues.
        /// </summary>
        private static readonly Lazy<CodelistItemCollection> _customerCustomerRelationshipPossibleTypes =
            new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.CustomerCustomerRelationship));

        /// <summary>
        /// Null until InsertRelation generates an id or the loading constructor supplies one.
        /// </summary>
        private int? _relationInternalId;
        private Lazy<CodelistItem> _relationship;
        /// <summary>
        /// Lazy so that loading a relation does not construct the related Customer until Customer
        /// is read.
        /// </summary>
        private Lazy<Customer> _relationCustomer;

        /// <summary>
        /// Loads an existing relation and throws RecordNotFoundException when the CUSR_ID is
        /// unknown.
        /// </summary>
        internal CustomerToCustomerRelation(int relationInternalId, Customer customer)
            : base(customer)
        {
            _relationInternalId = relationInternalId;
            _customer = customer;

            using (DbDataReaderRow readerRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(
                                                CustomerToCustomerRelation.SqlContactStatement,
                                                true,
                                                new DbIntParameter("relationInternalId", relationInternalId)))
            {
                if (readerRow == null)
                {
                    throw new RecordNotFoundException();
                }

                FillFieldsFromDataReader(readerRow);
            }
        }

        /// <summary>
        /// New relation: Customer and Relationship read as null until assigned, so Validate reports
        /// CustomerIsMandatory until a customer is set.
        /// </summary>
        internal CustomerToCustomerRelation(Customer customer)
            : base(customer)
        {
            _customer = customer;

            _relationship = new Lazy<CodelistItem>(() => null);
            _relationCustomer = new Lazy<Customer>(() =>
            {
                return null;
            });
        }

        public override int? RelationInternalId
        {
            get
            {
                return _relationInternalId;
            }
            internal set
            {
                _relationInternalId = value;
            }
        }

        public static CodelistItemCollection RelationshipPossibleValues
        {
            get
            {
                return _customerCustomerRelationshipPossibleTypes.Value;
            }
        }

        public override CodelistItem Relationship
        {
            get
            {
                return _relationship.Value;
            }
            set
            {
                // The assigned value, null included, replaces any pending database lookup.
                _relationship = new Lazy<CodelistItem>(() => { return value; });
            }
        }

        public override RelationType Type
        {
            get
            {
                return RelationType.CustomerCustomer;
            }
        }

        public Customer Customer
        {
            get
            {
                return _relationCustomer.Value;
            }
            set
            {
                _relationCustomer = new Lazy<Customer>(() => { return value; });
            }
        }

        /// <summary>
        /// Only the presence of the customer and duplicates are checked. The related customer's own
        /// data is not validated, unlike the contact in the contact relation.
        /// </summary>
        public override RelationshipValidationResult Validate()
        {
            RelationshipValidationResult validationResult = new RelationshipValidationResult(this);
            if (this.Customer == null)
            {
                validationResult.AddErrorCode(RelationshipValidationError.CustomerIsMandatory);
            }
            else if (ExistsRelation(this))
            {
                validationResult.AddErrorCode(RelationshipValidationError.TheSameRelationAlreadyExists);
            }
            return validationResult;
        }

        /// <summary>
        /// Customer is dereferenced, so it must be set. The related customer record itself is not
        /// saved here.
        /// </summary>
        internal override void Update(User user, bool confirmPasswordPolicy)
        {
            DatabaseContext.Current.Database.ExecuteNonQuery(
                CustomerToCustomerRelation.UpdateCustomerCustomerRelationSqlStatement,
                true,
                new DbIntParameter("cusrType", Relationship?.CodelistItemInternalId),
                new DbIntParameter("cusId2", this.Customer.CustomerInternalId),
                new DbIntParameter("internalId", RelationInternalId));
        }

        /// <summary>
        /// Removes only the relation row; the related customer is left untouched.
        /// </summary>
        internal override void Delete()
        {
            DatabaseContext.Current.Database.ExecuteNonQuery(
                CustomerToCustomerRelation.DeleteCustomerRelationshipSqlStatement,
                true,
                new DbIntParameter("internalId", RelationInternalId));
        }

        /// <summary>
        /// The CUSR_ID is generated and stored on this object before the insert, so the caller can
        /// read RelationInternalId afterwards. Customer must already have a CustomerInternalId,
        /// because this method does not insert it.
        /// </summary>
        internal override void InsertRelation(User user, bool confirmPasswordPolicy)
        {
            DatabaseIdGenerator idGenerator = new DatabaseIdGenerator(user.Device);
            this.RelationInternalId = idGenerator.GenerateTabId(DatabaseTable.CustomerRelationship);
            DatabaseContext.Current.Database.ExecuteNonQuery(
                CustomerToCustomerRelation.InsertIntoCustomerRelationSqlStatement,
                true,
                new DbIntParameter("customerContactOrCustomer", (int)RelationType.CustomerCustomer),
                new DbIntParameter("cusrType", Relationship?.CodelistItemInternalId),
                new DbIntParameter("internalId", RelationInternalId),
                new DbIntParameter("cusId1", this._customer.CustomerInternalId),
                new DbIntParameter("cusId2", this.Customer.CustomerInternalId));
        }

        private void FillFieldsFromDataReader(DbDataReaderRow readerRow)
        {
            // A NULL CUS_ID2 becomes 0, which is passed to the Customer constructor when Customer
            // is first read.
            int customerInternalId = readerRow.GetIntValue("CustomerInternalId") ?? 0;
            int? relationship = readerRow.GetIntValue("RelationshipInternalId");

            _relationCustomer = new Lazy<Customer>(() =>
            {
                return new Customer(customerInternalId);
            });

            _relationship = new Lazy<CodelistItem>(() =>
            {
                if (relationship == null)
                {
                    return null;
                }
                // A NULL CUSR_Type keeps Relationship null; otherwise the item is looked up in the
                // customer-customer codelist.
                return CodelistItemCollection.GetCodelistItem(CodelistItemId.CustomerCustomerRelationship, relationship.Value);
            });
        }
    }
}
