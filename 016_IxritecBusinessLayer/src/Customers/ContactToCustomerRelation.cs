/*
 * Represents one CusRelationship row that links a contact to a customer, with CUSR_IntType set to
 * CustomerContact. Unlike the contact-to-contact relation, the customer is stored in CUS_ID1 and
 * the owning contact in CUS_ID2. One constructor loads an existing row and builds the Customer and
 * the relationship codelist item only when they are first read; the other starts an unsaved
 * relation whose values read as null. Validate requires a customer and rejects duplicates, while
 * InsertRelation, Update and Delete write only the link row and never save or delete the customer,
 * so the customer needs an id before saving.
 */
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Infrastructure.Database.IdGenerator;
using Ixritec.BusinessLayer.Users;
using Ixritec.BusinessLayer.Customers;
using System;

namespace Ixritec.BusinessLayer.Customers
{
   public class ContactToCustomerRelation : RelationFromContact
   {
      /// <summary>
      /// Shared list of allowed relationship types for this kind of link, created once on the first
      /// read of RelationshipPossibleValues.
      /// </summary>
      private static readonly Lazy<CodelistItemCollection> _customerContactRelationshipPossibleTypes = new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.CustomerContactRelationship));

      private const string DeleteCustomerRelationshipSqlStatement = @"
            DELETE FROM CusRelationship 
            WHERE CUSR_ID = @internalId";
      /// <summary>
      /// Same table and column layout as the contact-to-contact insert, but here the customer is
      /// passed as cusId1 and the owning contact as cusId2.
      /// </summary>
      private const string InsertIntoCustomerRelationSqlStatement = @"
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
             @contactOrCustomerContact, 
             @cusrType,
             @cusId1, 
             @cusId2)";

      /// <summary>
      /// Reads CUS_ID1 because this relation keeps the customer there; the contact side is already
      /// known from the constructor argument.
      /// </summary>
      private const string SqlContactStatement = @"
         select CusRelationship.CUS_ID1 as CustomerInternalId, 
                CusRelationship.CUSR_Type as RelationshipInternalId
           from CusRelationship          
          where CusRelationship.CUSR_ID = @relationInternalId";
      private const string UpdateContactCustomerRelationSqlStatement = @"
            update CusRelationship 
               set CUSR_Type = @cusrType,
                   CUS_ID1 = @cusId1
             where CUSR_ID = @internalId";
      /// <summary>
      /// Owning contact, written to CUS_ID2.
      /// </summary>
      private readonly CustomerContact _contact;
      private int? _relationInternalId;
      /// <summary>
      /// Replaced by the setters and by FillFieldsFromDataReader; reading them triggers any
      /// deferred object creation.
      /// </summary>
      private Lazy<CodelistItem> _relationship;
      private Lazy<Customer> _customer;

      /// <summary>
      /// Loads the row for relationInternalId and throws RecordNotFoundException if none exists.
      /// </summary>
      internal ContactToCustomerRelation(int relationInternalId, CustomerContact customerContact) : base(customerContact)
      {
         _relationInternalId = relationInternalId;

         _contact = customerContact;

         using (var readerRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(SqlContactStatement, true,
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
      /// New, unsaved relation: Customer and Relationship read as null, and RelationInternalId
      /// stays null until InsertRelation assigns one.
      /// </summary>
      internal ContactToCustomerRelation(CustomerContact customerContact) : base(customerContact)
      {
         _contact = customerContact;
         _relationship = new Lazy<CodelistItem>(() => null);
         _customer = new Lazy<Customer>(() => null);
      }

      public override int? RelationInternalId
      {
         get { return _relationInternalId; }
         internal set { _relationInternalId = value; }
      }

      public static CodelistItemCollection RelationshipPossibleValues
      {
         get { return _customerContactRelationshipPossibleTypes.Value; }
      }

      public override CodelistItem Relationship
      {
         get { return _relationship.Value; }
         set { _relationship = new Lazy<CodelistItem>(() => value); }
      }

      public override RelationType Type
      {
         get { return RelationType.CustomerContact; }
      }

      public Customer Customer
      {
         get { return _customer.Value; }
         set { _customer = new Lazy<Customer>(() => value); }
      }

      /// <summary>
      /// Only presence and duplication are checked, and the customer's own fields are not validated
      /// here; the duplicate check is skipped when Customer is null.
      /// </summary>
      public override RelationshipValidationResult Validate()
      {
         var validationResult = new RelationshipValidationResult(this);

         if (Customer == null)
         {
            validationResult.AddErrorCode(RelationshipValidationError.CustomerIsMandatory);
         }
         else
         {
            if (ExistsRelation(this))
            {
               validationResult.AddErrorCode(RelationshipValidationError.TheSameRelationAlreadyExists);
            }
         }

         return validationResult;
      }

      /// <summary>
      /// Rewrites only CUSR_Type and CUS_ID1 of the row whose CUSR_ID is RelationInternalId. The
      /// customer record itself is not saved, and Customer must be non-null.
      /// </summary>
      internal override void Update(User user, bool confirmPasswordPolicy)
      {
         DatabaseContext.Current.Database.ExecuteNonQuery(UpdateContactCustomerRelationSqlStatement, true,
                                                          new DbIntParameter("cusrType", Relationship?.CodelistItemInternalId),
                                                          new DbIntParameter("cusId1", Customer.CustomerInternalId),
                                                          new DbIntParameter("internalId", RelationInternalId));
      }

      /// <summary>
      /// Removes only the link row; neither the customer nor the contact is deleted.
      /// </summary>
      internal override void Delete()
      {
         DatabaseContext.Current.Database.ExecuteNonQuery(DeleteCustomerRelationshipSqlStatement, true,
                                                          new DbIntParameter("internalId", RelationInternalId));
      }

      /// <summary>
      /// Generates CUSR_ID from the user's device and keeps it in RelationInternalId before
      /// inserting, so later Update and Delete target this row. Customer is not inserted here, so
      /// its CustomerInternalId must already exist.
      /// </summary>
      internal override void InsertRelation(User user, bool confirmPasswordPolicy)
      {
         var idGenerator = new DatabaseIdGenerator(user.Device);
         RelationInternalId = idGenerator.GenerateTabId(DatabaseTable.CustomerRelationship);

         DatabaseContext.Current.Database.ExecuteNonQuery(InsertIntoCustomerRelationSqlStatement, true,
                                                          new DbIntParameter("contactOrCustomerContact", (int)RelationType.CustomerContact),
                                                          new DbIntParameter("cusrType", Relationship?.CodelistItemInternalId),
                                                          new DbIntParameter("internalId", RelationInternalId),
                                                          new DbIntParameter("cusId1", Customer.CustomerInternalId),
                                                          new DbIntParameter("cusId2", _contact.ContactInternalId));
      }

      /// <summary>
      /// A NULL CUS_ID1 becomes 0, and the Customer is constructed from that id only when Customer
      /// is first read; a NULL type leaves Relationship null.
      /// </summary>
      private void FillFieldsFromDataReader(DbDataReaderRow readerRow)
      {
         var customerInternalId = readerRow.GetIntValue("CustomerInternalId").GetValueOrDefault();
         var relationship = readerRow.GetIntValue("RelationshipInternalId");

         _customer = new Lazy<Customer>(() => new Customer(customerInternalId));
         _relationship = new Lazy<CodelistItem>(() => relationship.HasValue
                                                         ? CodelistItemCollection.GetCodelistItem(CodelistItemId.CustomerContactRelationship, relationship.Value)
                                                         : null);
      }
   }
}
