/*
 * Represents one CusRelationship row that links the owning customer (CUS_ID1) to a contact
 * (CUS_ID2) and carries a relationship type from the customer-contact codelist. The id-based
 * constructor loads an existing row and reads only the contact id and the type id; the
 * CustomerContact and the CodelistItem are built lazily on first read. The customer-only
 * constructor starts an unsaved relation whose lazies return null until the setters assign values.
 * Validate checks the contact and looks for duplicates. InsertRelation and Update save the contact
 * first, so that its ContactInternalId exists before the relation row is written, and Delete
 * removes the row and may also remove the contact.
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
    public class CustomerToContactRelation : RelationFromCustomer
    {
        /// <summary>
        /// Reads only the target contact and the type, because the owning customer is handed to the
        /// constructor.
        /// </summary>
        private const string SqlContactStatement =
        @"
         select CusRelationship.CUS_ID2 as ContactInternalId, 
                CusRelationship.CUSR_Type as RelationshipInternalId
           from CusRelationship          
          where CusRelationship.CUSR_ID = @relationInternalId";

        /// <summary>
        /// CUSR_Default and CUSR_Flags are always written as 0. CUSR_IntType receives the
        /// RelationType value, which tells contact rows from customer rows in the same table.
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
        /// Only the type and the target contact can change; CUS_ID1 keeps the value written at
        /// insert.
        /// </summary>
        private const string UpdateCustomerContactRelationSqlStatement =
        @"
            update CusRelationship 
               set CUSR_Type = @cusrType,
                   CUS_ID2 = @cusId2
             where CUSR_ID = @internalId";


        /// <summary>
        /// Owning customer; its CustomerInternalId becomes CUS_ID1 on insert.
        /// </summary>
        private readonly Customer _customer;
        /// <summary>
        /// Static and shared by all instances; the codelist collection is built once, on the first
        /// read of RelationshipPossibleValues.
        /// </summary>
        private static readonly Lazy<CodelistItemCollection> _customerContactRelationshipPossibleTypes =
            new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.CustomerContactRelationship));

        /// <summary>
        /// Null for a relation that has not been inserted; InsertRelation fills it from the id
        /// generator.
        /// </summary>
        private int? _relationInternalId;
        /// <summary>
        /// Lazy so that loading a relation does not resolve the codelist item until Relationship is
        /// read.
        /// </summary>
        private Lazy<CodelistItem> _relationship;
        /// <summary>
        /// Lazy so that loading a relation does not construct the CustomerContact until Contact is
        /// read.
        /// </summary>
        private Lazy<CustomerContact> _customerContact;

        /// <summary>
        /// Loads an existing relation and throws RecordNotFoundException when no row has this
        /// CUSR_ID.
        /// </summary>
        internal CustomerToContactRelation(int relationInternalId, Customer customer)
            : base(customer)
        {
            _relationInternalId = relationInternalId;
            _customer = customer;

            // The row is disposed right after FillFieldsFromDataReader has copied the two ids into
            // the lazies.
            using (DbDataReaderRow readerRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(
                                                CustomerToContactRelation.SqlContactStatement,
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
        /// Builds a new, unsaved relation; RelationInternalId stays null until InsertRelation
        /// assigns it.
        /// </summary>
        internal CustomerToContactRelation(Customer customer)
            : base(customer)
        {
            _customer = customer;

            // Both lazies yield null, so Validate reports ContactIsMandatory until a contact is
            // assigned.
            _relationship = new Lazy<CodelistItem>(() => { return null; });
            _customerContact = new Lazy<CustomerContact>(() =>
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
                return _customerContactRelationshipPossibleTypes.Value;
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
                // The assigned value, null included, is wrapped in a new Lazy, which replaces any
                // pending database lookup.
                _relationship = new Lazy<CodelistItem>(() => { return value; });
            }
        }

        public override RelationType Type
        {
            get
            {
                return RelationType.CustomerContact;
            }
        }

        public CustomerContact Contact
        {
            get
            {
                return _customerContact.Value;
            }
            set
            {
                _customerContact = new Lazy<CustomerContact>(() => { return value; });
            }
        }

        /// <summary>
        /// When true, Delete also deletes the contact after the relation row is gone.
        /// </summary>
        internal bool DeleteContact { get; set; }

        /// <summary>
        /// The contact parameters are checked before duplicates, so ExistsRelation runs only for a
        /// non-null contact with valid parameters. For example, a contact with invalid parameters
        /// yields ContactParamsErrors alone, even when the same relation already exists.
        /// </summary>
        public override RelationshipValidationResult Validate()
        {
            RelationshipValidationResult validationResult = new RelationshipValidationResult(this);
            if (this.Contact == null)
            {
                validationResult.AddErrorCode(RelationshipValidationError.ContactIsMandatory);
            }
            else
            {
                CustomerContactParamsValidationResult contactValidationResult = this.Contact.ValidateCustomerParams();
                if (!contactValidationResult.IsValid)
                {
                    validationResult.AddErrorCode(RelationshipValidationError.ContactParamsErrors);
                    validationResult.ContactParamsErrors = contactValidationResult.GetErrorCodes();
                }
                else if (ExistsRelation(this))
                {
                    validationResult.AddErrorCode(RelationshipValidationError.TheSameRelationAlreadyExists);
                }
            }
            
            return validationResult;
        }

        /// <summary>
        /// Contact is dereferenced, so it must be set. A contact without an id is inserted under
        /// the user's default sales team, and any other contact is updated. The relation row is
        /// then written with the contact's id, which may have just been assigned.
        /// </summary>
        internal override void Update(User user, bool withConfirmPasswordPolicy)
        {
            int? contactInternalId = this.Contact.ContactInternalId;
            if (contactInternalId == null)
            {
                this.Contact.Insert(user, user.DefaultSalesTeam, withConfirmPasswordPolicy);
            }
            else
            {
                this.Contact.Update(user, withConfirmPasswordPolicy);
            }

            // A null Relationship passes a null cusrType.
            DatabaseContext.Current.Database.ExecuteNonQuery(
                CustomerToContactRelation.UpdateCustomerContactRelationSqlStatement,
                true,
                new DbIntParameter("cusrType", Relationship?.CodelistItemInternalId),
                new DbIntParameter("cusId2", this.Contact.ContactInternalId), 
                new DbIntParameter("internalId", RelationInternalId));
        }

        /// <summary>
        /// The relation row is deleted before the contact, so the row never points at a contact
        /// that has already been deleted.
        /// </summary>
        internal override void Delete()
        {
            DatabaseContext.Current.Database.ExecuteNonQuery(
                CustomerToContactRelation.DeleteCustomerRelationshipSqlStatement,
                true,
                new DbIntParameter("internalId", RelationInternalId));

            if (this.DeleteContact && this.Contact != null)
            {
                this.Contact.Delete();
            }
        }

        /// <summary>
        /// A contact that has no id yet is inserted first, so that CUS_ID2 receives a real id. An
        /// existing contact is not updated on this path.
        /// </summary>
        internal override void InsertRelation(User user, bool confirmPasswordPolicy)
        {
            DatabaseIdGenerator idGenerator = new DatabaseIdGenerator(user.Device);
            int? contactInternalId = this.Contact.ContactInternalId;
            if (contactInternalId == null)
            {
                this.Contact.Insert(user, user.DefaultSalesTeam, confirmPasswordPolicy);
            }
            // The new CUSR_ID comes from the device-specific id generator and is set on this
            // object before the insert uses it.
            this.RelationInternalId = idGenerator.GenerateTabId(DatabaseTable.CustomerRelationship);
            DatabaseContext.Current.Database.ExecuteNonQuery(
                CustomerToContactRelation.InsertIntoCustomerRelationSqlStatement,
                true,
                new DbIntParameter("customerContactOrCustomer", (int)RelationType.CustomerContact),
                new DbIntParameter("cusrType", Relationship?.CodelistItemInternalId),
                new DbIntParameter("internalId", RelationInternalId), 
                new DbIntParameter("cusId1", this._customer.CustomerInternalId),
                new DbIntParameter("cusId2", this.Contact.ContactInternalId));
        }

        private void FillFieldsFromDataReader(DbDataReaderRow readerRow)
        {
            // A NULL CUS_ID2 becomes 0, and Contact then builds a CustomerContact with id 0 on
            // first read.
            int contactInternalId = readerRow.GetIntValue("ContactInternalId") ?? 0;
            int? relationship = readerRow.GetIntValue("RelationshipInternalId");

            _customerContact = new Lazy<CustomerContact>(() =>
            {
                return new CustomerContact(contactInternalId);
            });

            _relationship = new Lazy<CodelistItem>(() =>
            {
                if (relationship == null)
                {
                    return null;
                }
                // A NULL CUSR_Type leaves Relationship null; otherwise the item is looked up in
                // the customer-contact codelist by its id.
                return CodelistItemCollection.GetCodelistItem(CodelistItemId.CustomerContactRelationship, relationship.Value);
            });
        }
    }
}
