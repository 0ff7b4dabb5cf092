/*
 * Represents one CusRelationship row that links an owning contact (CUS_ID1) to another contact
 * (CUS_ID2), tagged with CUSR_IntType ContactContact and a relationship codelist item in
 * CUSR_Type. One constructor loads an existing row by its id and defers building the related
 * contact and codelist item until they are first read; the other starts an unsaved relation whose
 * values read as null. Validate checks the related contact before anything is written, while
 * InsertRelation and Update read Contact without a null check, so a contact must be set before
 * either runs. Both save the related contact first so its id exists, then write the row; Delete
 * removes the row and, when DeleteContact is set, the related contact too.
 */
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Infrastructure.Database.IdGenerator;
using Ixritec.BusinessLayer.Users;
using System;

namespace Ixritec.BusinessLayer.Customers
{
   public class ContactToContactRelation : RelationFromContact
   {
      /// <summary>
      /// Built once, on the first read of RelationshipPossibleValues, and shared by every instance;
      /// the default Lazy mode makes that first build thread-safe.
      /// </summary>
      private static readonly Lazy<CodelistItemCollection> _contactContactRelationshipPossibleTypes = new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.ContactContactRelationship));

      private const string DeleteCustomerRelationshipSqlStatement = @"
            DELETE FROM CusRelationship 
            WHERE CUSR_ID = @internalId";
      /// <summary>
      /// CUSR_Default and CUSR_Flags are always written as 0; CUSR_IntType receives the
      /// RelationType number, which separates contact-contact rows from contact-customer rows
      /// stored in the same table.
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
      /// Reads only the far end of the link (CUS_ID2) and the relationship type; the owning contact
      /// is already known from the constructor argument.
      /// </summary>
      private const string SqlContactStatement = @"
         select CusRelationship.CUS_ID2 as ContactInternalId, 
                CusRelationship.CUSR_Type as RelationshipInternalId
           from CusRelationship          
          where CusRelationship.CUSR_ID = @relationInternalId";
      private const string UpdateContactContactRelationSqlStatement = @"
            update CusRelationship 
               set CUSR_Type = @cusrType,
                   CUS_ID2 = @cusId2
             where CUSR_ID = @internalId";
      /// <summary>
      /// The owning contact, written as CUS_ID1; Contact holds the other end of the link.
      /// </summary>
      private readonly CustomerContact _contact;
      /// <summary>
      /// Lazy wrappers let the loading constructor defer object creation until the value is read;
      /// the setters replace the wrapper with one around the given value.
      /// </summary>
      private Lazy<CodelistItem> _relationship;
      private Lazy<CustomerContact> _customerContact;
      /// <summary>
      /// Null until the relation is loaded or InsertRelation assigns a generated id.
      /// </summary>
      private int? _relationInternalId;

      /// <summary>
      /// Loads an existing relation and throws RecordNotFoundException when no row has that
      /// CUSR_ID.
      /// </summary>
      internal ContactToContactRelation(int relationInternalId, CustomerContact contact) : base(contact)
      {
         _relationInternalId = relationInternalId;

         _contact = contact;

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
      /// Starts a relation not yet stored: Relationship and Contact read as null, and
      /// RelationInternalId stays null until InsertRelation.
      /// </summary>
      internal ContactToContactRelation(CustomerContact contact) : base(contact)
      {
         _contact = contact;
         _relationship = new Lazy<CodelistItem>(() => null);
         _customerContact = new Lazy<CustomerContact>(() => null);
      }

      public override int? RelationInternalId
      {
         get { return _relationInternalId; }
         internal set { _relationInternalId = value; }
      }

      public static CodelistItemCollection RelationshipPossibleValues
      {
         get { return _contactContactRelationshipPossibleTypes.Value; }
      }

      public override CodelistItem Relationship
      {
         get { return _relationship.Value; }
         set { _relationship = new Lazy<CodelistItem>(() => value); }
      }

      public override RelationType Type
      {
         get { return RelationType.ContactContact; }
      }

      public CustomerContact Contact
      {
         get { return _customerContact.Value; }
         set { _customerContact = new Lazy<CustomerContact>(() => value); }
      }

      /// <summary>
      /// When true, Delete also deletes the related contact after removing the link row.
      /// </summary>
      internal bool DeleteContact { get; set; }

      /// <summary>
      /// Adds at most one error code: a missing contact stops further checks, and the duplicate
      /// check runs only when the contact's own parameters pass.
      /// </summary>
      public override RelationshipValidationResult Validate()
      {
         var validationResult = new RelationshipValidationResult(this);

         if (Contact == null)
         {
            validationResult.AddErrorCode(RelationshipValidationError.ContactIsMandatory);
         }
         else
         {
            var personParamsValidationResult = Contact.ValidateCustomerParams();

            if (!personParamsValidationResult.IsValid)
            {
               validationResult.AddErrorCode(RelationshipValidationError.ContactParamsErrors);
               validationResult.ContactParamsErrors = personParamsValidationResult.GetErrorCodes();
            }
            else
            {
               if (ExistsRelation(this))
               {
                  validationResult.AddErrorCode(RelationshipValidationError.TheSameRelationAlreadyExists);
               }
            }
         }

         return validationResult;
      }

      /// <summary>
      /// Saves the related contact first, inserting it when it has no id yet and updating it
      /// otherwise, so CUS_ID2 is written with a real id. It then rewrites the type and CUS_ID2 of
      /// the row whose CUSR_ID is RelationInternalId; a null Relationship passes a null type value.
      /// </summary>
      internal override void Update(User user, bool withConfirmPasswordPolicy)
      {
         if (!Contact.ContactInternalId.HasValue)
         {
            Contact.Insert(user, user.DefaultSalesTeam, withConfirmPasswordPolicy);
         }
         else
         {
            Contact.Update(user, withConfirmPasswordPolicy);
         }

         DatabaseContext.Current.Database.ExecuteNonQuery(UpdateContactContactRelationSqlStatement, true,
                                                          new DbIntParameter("cusrType", Relationship?.CodelistItemInternalId),
                                                          new DbIntParameter("cusId2", Contact.ContactInternalId),
                                                          new DbIntParameter("internalId", RelationInternalId));
      }

      /// <summary>
      /// Removes the row first, then the contact; a null Contact is skipped even when DeleteContact
      /// is set.
      /// </summary>
      internal override void Delete()
      {
         DatabaseContext.Current.Database.ExecuteNonQuery(DeleteCustomerRelationshipSqlStatement, true,
                                                          new DbIntParameter("internalId", RelationInternalId));

         if (DeleteContact)
         {
            if (Contact != null)
            {
               Contact.Delete();
            }
         }
      }

      /// <summary>
      /// The related contact is inserted before the row so its id is available for CUS_ID2. A
      /// generator built per call from the user's device supplies CUSR_ID, which is kept in
      /// RelationInternalId for later Update or Delete.
      /// </summary>
      internal override void InsertRelation(User user, bool withConfirmPasswordPolicy)
      {
         var idGenerator = new DatabaseIdGenerator(user.Device);

         if (!Contact.ContactInternalId.HasValue)
         {
            Contact.Insert(user, user.DefaultSalesTeam, withConfirmPasswordPolicy);
         }

         RelationInternalId = idGenerator.GenerateTabId(DatabaseTable.CustomerRelationship);

         DatabaseContext.Current.Database.ExecuteNonQuery(InsertIntoCustomerRelationSqlStatement, true,
                                                          new DbIntParameter("contactOrCustomerContact", (int)RelationType.ContactContact),
                                                          new DbIntParameter("cusrType", Relationship?.CodelistItemInternalId),
                                                          new DbIntParameter("internalId", RelationInternalId),
                                                          new DbIntParameter("cusId1", _contact.ContactInternalId),
                                                          new DbIntParameter("cusId2", Contact.ContactInternalId));
      }

      /// <summary>
      /// A NULL CUS_ID2 becomes 0 through GetValueOrDefault. Both values are captured now, but the
      /// contact and codelist item are built only when Contact or Relationship is first read; for
      /// example, type 5 resolves through GetCodelistItem(ContactContactRelationship, 5).
      /// </summary>
      private void FillFieldsFromDataReader(DbDataReaderRow readerRow)
      {
         var contactInternalId = readerRow.GetIntValue("ContactInternalId").GetValueOrDefault();
         var relationship = readerRow.GetIntValue("RelationshipInternalId");

         _customerContact = new Lazy<CustomerContact>(() => new CustomerContact(contactInternalId));
         _relationship = new Lazy<CodelistItem>(() => relationship.HasValue
                                                         ? CodelistItemCollection.GetCodelistItem(CodelistItemId.ContactContactRelationship, relationship.Value)
                                                         : null);
      }
   }
}
