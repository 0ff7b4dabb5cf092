/*
 * Loads, validates, inserts, updates and deletes one person-type Customer record together with its
 * default CusContact row, its CustomerST sales-team link and its CusRelationship rows. The id
 * constructor reads the Customer row joined to its default CusContact row, while the parameterless
 * one builds an unsaved contact for the collection to hand out. Save runs ValidateCustomerParams
 * first, then calls Update when ContactInternalId is set and Insert otherwise, so a non-null id
 * marks a contact that has been saved. Insert and Update can also record a privacy policy
 * confirmation, and both child collections are built lazily on first access.
 */
namespace Ixritec.BusinessLayer.Customers
{
    using System;
    using Infrastructure;
    using Infrastructure.Database.DbWrappers;
    using PrivacyPolicy;
    using SalesTeams;
    using Users;

    /// <summary>
    /// Contact person of customer
    /// </summary>
    public class CustomerContact
    {
        /// <summary>
        /// Built only on first access to PrivacyPolicyConfirmations; it is handed this instance, so
        /// it sees whatever id the contact has at that moment.
        /// </summary>
        private readonly Lazy<PrivacyPolicyConfirmationCollection>
            _privacyPolicyConfirmationCollection;

        /// <summary>
        /// Phone, mobile, fax and email come from the default CusContact row rather than the
        /// Customer row's own CUS_Phone-style columns, and the left outer join leaves them null
        /// when no default row exists. The aliases match the names FillFieldsFromDataReader reads.
        /// </summary>
        private const string SqlContactStatement = @"
         SELECT Customer.CUS_ID as ContactInternalId, 
                Customer.CUS_Name as Surname, 
                Customer.CUS_Name2 as Name, 
                Customer.CUS_Name3 as Salutation, 
                Customer.CUS_Name4 as Title, 
                Customer.CUS_Flags as Flags,
                CusContact.CUSC_Phone as Phone, 
                CusContact.CUSC_Mobile as Mobile, 
                CusContact.CUSC_Fax as Fax, 
                CusContact.CUSC_Email as Email,
                Customer.CUS_Note as Note 
         from Customer         
         left outer join CusContact
              on CusContact.CUS_ID = Customer.CUS_ID
             and CusContact.CUSC_Default = 1  
         where Customer.CUS_ID = @contactId";

        /// <summary>
        /// Writes the phone, mobile, fax and email values into the Customer row as well, even
        /// though loading reads them back from CusContact. Both distributor columns are fixed at 0.
        /// </summary>
        private const string InsertIntoCustomerSqlStatement =
            @"
            INSERT into Customer 
            (CUS_ID, 
             CUS_IntType, 
             CUS_Distrib, 
             CUS_DefaultDistributor, 
             CUS_Flags, 
             CUS_Name, 
             CUS_Name2, 
             CUS_Name3, 
             CUS_Name4, 
             CUS_Phone, 
             CUS_Mobile, 
             CUS_Fax, 
             CUS_Email,
             CUS_Note) 
            values 
            (@customerId, 
             @customerIntType, 
             0, 
             0, 
             @flags, 
             @surname, 
             @name, 
             @salutation, 
             @title, 
             @phone, 
             @mobile, 
             @fax, 
             @email,
             @note)";

        /// <summary>
        /// A row inserted here is always marked as the default (CUSC_Default = 1) with flags 0,
        /// which is the row that SqlContactStatement and the update statement select.
        /// </summary>
        private const string InsertIntoCustomerContactSqlStatement =
            @"
            insert into CusContact(
            CUSC_ID, 
            CUSC_Phone, 
            CUSC_Mobile, 
            CUSC_Fax, 
            CUSC_Email, 
            CUSC_Default, 
            CUSC_Flags, 
            CUS_ID)
            values
            (@customerContactId,  
             @phone, 
             @mobile, 
             @fax, 
             @email,
             1,
             0,
             @customerId)";

        /// <summary>
        /// Links the new customer to one sales team; DeleteCustomerSTSqlStatement removes every
        /// such link for the id.
        /// </summary>
        private const string InsertIntoCustomerSTSqlStatement =
            @"
            INSERT into CustomerST 
            (CUS_ID, 
             ST_ID, 
             CST_Flags) 
            values
            (@contactId,
             @salesTeamId,
             0)";

        /// <summary>
        /// Rewrites every editable column, so a property left null overwrites the stored value with
        /// the parameter built from null.
        /// </summary>
        private const string UpadateCustomerSqlStatement =
            @"
            UPDATE Customer SET 
            CUS_Name = @surname, 
            CUS_Name2 = @name, 
            CUS_Name3 = @salutation, 
            CUS_Name4 = @title, 
            CUS_Phone = @phone, 
            CUS_Mobile = @mobile, 
            CUS_Fax = @fax, 
            CUS_Email = @email,
            CUS_Note = @note,
            CUS_Flags = @flags
            WHERE CUS_Id = @internalId";

        /// <summary>
        /// Only the presence of a row matters; Update uses it to choose between inserting and
        /// updating the default CusContact row.
        /// </summary>
        private const string ExistsDefaultIntoCustomerContactStatement =
            @"
            select 1
              from CusContact
             where CUS_Id = @internalId
               and CUSC_Default = 1";

        /// <summary>
        /// Touches only the default row, so any other CusContact rows of the customer keep their
        /// values.
        /// </summary>
        private const string UpadateCustomerContactSqlStatement =
            @"
            UPDATE CusContact SET  
            CUSC_Phone = @phone, 
            CUSC_Mobile = @mobile, 
            CUSC_Fax = @fax, 
            CUSC_Email = @email 
            WHERE CUS_Id = @internalId
              and CUSC_Default = 1";

        private const string DeleteCustomerSqlStatement = @"
            DELETE FROM Customer 
            WHERE CUS_ID = @internalId";

        private const string DeleteCustomerSTSqlStatement = @"
            DELETE FROM CustomerST 
            WHERE CUS_ID = @internalId";

        private const string DeleteCustomerContactSqlStatement = @"
            DELETE FROM CusContact 
            WHERE CUS_ID = @internalId";

        /// <summary>
        /// Removes relationships where the contact appears on either side.
        /// </summary>
        private const string DeleteCusRelationshipSqlStatement = @"
            DELETE FROM CusRelationship 
            WHERE CUS_ID1 = @internalId
               or CUS_ID2 = @internalId";

        /// <summary>
        /// Checks the Customer table for the id without filtering on CUS_IntType, so it also finds
        /// customers of other types.
        /// </summary>
        private const string CheckContactStatement = @"
         select 1
         from Customer
         where cus_id = @cus_id";

        /// <summary>
        /// Bit set stored in CUS_Flags. It is loaded from the row, reset and given bits 128 and 256
        /// by Insert, and given bit 128 on top of the loaded value by Update.
        /// </summary>
        private Flags _flags;
        /// <summary>
        /// A new contact gets a collection built with a null id, which Insert later updates through
        /// SetPersonInternalId. A loaded contact gets one built with its id.
        /// </summary>
        private readonly Lazy<ContactCollection> _contactCollection;

        internal CustomerContact()
        {
            _flags = new Flags(0);
            _contactCollection = new Lazy<ContactCollection>(() => new ContactCollection(null));
            _privacyPolicyConfirmationCollection =
                new Lazy<PrivacyPolicyConfirmationCollection>(() => new PrivacyPolicyConfirmationCollection(this));
        }

        internal CustomerContact(int contactInternalId)
        {
            using (
                var dr =
                    DatabaseContext.Current.Database.ExecuteQueryTopOne(SqlContactStatement, true,
                        new DbIntParameter("contactId", contactInternalId)))
            {
                if (dr == null)
                {
                    // ExecuteQueryTopOne gives null when no Customer row has this id, so
                    // constructing with an unknown id throws instead of returning an empty
                    // contact.
                    throw new RecordNotFoundException();
                }

                FillFieldsFromDataReader(dr);
            }

            // The collections are created after FillFieldsFromDataReader so that ContactInternalId
            // is already set when the lambda runs.
            _contactCollection = new Lazy<ContactCollection>(() => new ContactCollection(ContactInternalId));
            _privacyPolicyConfirmationCollection =
                new Lazy<PrivacyPolicyConfirmationCollection>(() => new PrivacyPolicyConfirmationCollection(this));
        }

        /// <summary>
        /// The internal identifier used by the system to refer to this object
        /// </summary>
        public int? ContactInternalId { get; internal set; }

        /// <summary>
        /// The main phone number for this contact [optional]
        /// </summary>
        public string Phone { get; set; }

        /// <summary>
        /// The first name of this contact [optional if surname is set]
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The surname of this contact [optional if name is set]
        /// </summary>
        public string Surname { get; set; }

        /// <summary>
        /// The salutation of this contact [optional]
        /// </summary>
        public string Salutation { get; set; }

        /// <summary>
        /// The title of this contact [optional]
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// The mobile number for this contact [optional]
        /// </summary>
        public string Mobile { get; set; }

        /// <summary>
        /// The fax number for this contact [optional]
        /// </summary>
        public string Fax { get; set; }

        /// <summary>
        /// The email for this contact [optional]
        /// </summary>
        public string Email { get; set; }

        /// <summary>
        /// Any notes about this person [optional]
        /// </summary>
        public string Note { get; set; }

        /// <summary>
        /// Gets the contact information collection for this customer
        /// </summary>
        public ContactCollection ContactInformation
        {
            // Reading this property creates the collection, and so does Insert when it updates the
            // collection's id.
            get { return _contactCollection.Value; }
        }

        /// <summary>
        /// Gets the privacy policy confirmations collection for this customer contact
        /// </summary>
        public PrivacyPolicyConfirmationCollection PrivacyPolicyConfirmations
        {
            get { return _privacyPolicyConfirmationCollection.Value; }
        }

        /// <summary>
        /// Get relations from contact.
        /// </summary>
        /// <param name="user">User doing the calls</param>
        /// <param name="onlyDefaultSt">Filter the relations to default user sales team</param>
        public RelationsFromContactCollection GetRelationsFromContact(User user, bool onlyDefaultSt = true)
        {
            // Relations can only be read for a saved contact; a new contact must be saved first.
            if (ContactInternalId == null)
            {
                throw new InvalidOperationException();
            }

            return new RelationsFromContactCollection(this, user, onlyDefaultSt);
        }

        /// <summary>
        /// Inserts or updates a customer contact (person) record.
        /// </summary>
        /// <param name="user">User doing the calls</param>
        /// <param name="withConfirmPasswordPolicy">Indicates if the privacy policy must be confirmed.</param>
        public void Save(User user, bool withConfirmPasswordPolicy)
        {
            // A failed validation throws InvalidOperationException without the error codes, so
            // callers that need them call ValidateCustomerParams themselves before saving.
            if (ValidateCustomerParams().IsValid)
            {
                if (ContactInternalId != null)
                {
                    Update(user, withConfirmPasswordPolicy);
                }
                else
                {
                    // A new contact is always linked to the saving user's default sales team; the
                    // internal Insert overload lets other code in the assembly choose another
                    // team.
                    Insert(user, user.DefaultSalesTeam, withConfirmPasswordPolicy);
                }
            }
            else
            {
                throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Check if an object is equals to this one.
        /// </summary>
        /// <param name="obj">Obj being checked.</param>
        /// <returns>True if both are equals</returns>
        public override bool Equals(object obj)
        {
            var equals = false;
            var contact = obj as CustomerContact;

            if (contact != null)
            {
                // Nullable comparison on the id alone, so two unsaved contacts, both with a null
                // id, compare equal, and a saved and an unsaved one never do.
                equals = contact.ContactInternalId == ContactInternalId;
            }

            return equals;
        }

        internal void Insert(User user, SalesTeam salesTeam, bool withConfirmPasswordPolicy)
        {
            // The flags are rebuilt from zero, so any value set on this instance before inserting
            // is discarded.
            _flags = new Flags(0);
            _flags.Set(128);
            _flags.Set(256);

            // The same generator supplies the Customer id and, if needed, the CusContact id, both
            // keyed by the user's device.
            var idGenerator = new Infrastructure.Database.IdGenerator.DatabaseIdGenerator(user.Device);
            ContactInternalId = idGenerator.GenerateTabId(Infrastructure.Database.IdGenerator.DatabaseTable.Customer);
            // The customer int type 2 is the value CustomerContactCollection filters on, so a
            // contact inserted here appears in that collection.
            DatabaseContext.Current.Database.ExecuteNonQuery(
                InsertIntoCustomerSqlStatement,
                true,
                new DbIntParameter("flags", _flags.Value),
                new DbIntParameter("customerId", ContactInternalId),
                new DbIntParameter("customerIntType", 2),
                new DbStringParameter("surname", Surname, true),
                new DbStringParameter("name", Name, true),
                new DbStringParameter("salutation", Salutation, true),
                new DbStringParameter("title", Title, true),
                new DbStringParameter("phone", Phone, true),
                new DbStringParameter("mobile", Mobile, true),
                new DbStringParameter("fax", Fax, true),
                new DbStringParameter("email", Email, true),
                new DbStringParameter("note", Note, true));

            // A CusContact row is created only when at least one channel is non-null. An empty
            // string counts as non-null and still creates the row, while all four null leaves the
            // contact without a default row.
            if (Phone != null || Mobile != null || Fax != null || Email != null)
            {
                var customerContactId = idGenerator.GenerateTabId(Infrastructure.Database.IdGenerator.DatabaseTable.CustomerContact);
                DatabaseContext.Current.Database.ExecuteNonQuery(
                    InsertIntoCustomerContactSqlStatement,
                    true,
                    new DbIntParameter("customerContactId", customerContactId),
                    new DbStringParameter("phone", Phone, true),
                    new DbStringParameter("mobile", Mobile, true),
                    new DbStringParameter("fax", Fax, true),
                    new DbStringParameter("email", Email, true),
                    new DbIntParameter("customerId", ContactInternalId));
            }

            DatabaseContext.Current.Database.ExecuteNonQuery(
                InsertIntoCustomerSTSqlStatement,
                true,
                new DbIntParameter("contactId", ContactInternalId),
                new DbIntParameter("salesTeamId", salesTeam.SalesTeamInternalId));

            // Accessing Value here forces the lazy collection into existence and passes it the
            // newly generated id, replacing the null it was created with.
            if (_contactCollection.Value != null)
            {
                _contactCollection.Value.SetPersonInternalId(ContactInternalId.Value);
            }

            // The confirmation is inserted after the Customer row exists, so the repository
            // receives a contact that already has its id.
            if (withConfirmPasswordPolicy)
            {
                ConfirmPrivacyPolicy(user.Device);
            }
        }

        internal void Update(User user, bool withConfirmPasswordPolicy)
        {
            // Unlike Insert, the flags loaded from the row are kept and bit 128 is added to them.
            _flags.Set(128);

            DatabaseContext.Current.Database.ExecuteNonQuery(
                UpadateCustomerSqlStatement,
                true,
                new DbStringParameter("surname", Surname, true),
                new DbIntParameter("flags", _flags.Value),
                new DbStringParameter("name", Name, true),
                new DbStringParameter("salutation", Salutation, true),
                new DbStringParameter("title", Title, true),
                new DbStringParameter("phone", Phone, true),
                new DbStringParameter("mobile", Mobile, true),
                new DbStringParameter("fax", Fax, true),
                new DbStringParameter("email", Email, true),
                new DbStringParameter("note", Note, true),
                new DbIntParameter("internalId", ContactInternalId));

            using (
                var dr =
                    DatabaseContext.Current.Database.ExecuteQueryTopOne(
                        ExistsDefaultIntoCustomerContactStatement, true,
                        new DbIntParameter("internalId", ContactInternalId)))
            {
                if (dr == null)
                {
                    // Missing default row and all four channels null: nothing is written, matching
                    // what Insert does for a new contact.
                    if (Phone != null || Mobile != null || Fax != null || Email != null)
                    {
                        var idGenerator = new Infrastructure.Database.IdGenerator.DatabaseIdGenerator(user.Device);
                        var customerContactId =
                            idGenerator.GenerateTabId(Infrastructure.Database.IdGenerator.DatabaseTable.CustomerContact);
                        DatabaseContext.Current.Database.ExecuteNonQuery(
                            InsertIntoCustomerContactSqlStatement,
                            true,
                            new DbIntParameter("customerContactId", customerContactId),
                            new DbStringParameter("phone", Phone, true),
                            new DbStringParameter("mobile", Mobile, true),
                            new DbStringParameter("fax", Fax, true),
                            new DbStringParameter("email", Email, true),
                            new DbIntParameter("customerId", ContactInternalId));
                    }
                }
                else
                {
                    // An existing default row is always updated, even when all four channels are
                    // null, so clearing every channel keeps an empty default row.
                    DatabaseContext.Current.Database.ExecuteNonQuery(
                        UpadateCustomerContactSqlStatement,
                        true,
                        new DbStringParameter("phone", Phone, true),
                        new DbStringParameter("mobile", Mobile, true),
                        new DbStringParameter("fax", Fax, true),
                        new DbStringParameter("email", Email, true),
                        new DbIntParameter("internalId", ContactInternalId));
                }
            }

            if (withConfirmPasswordPolicy)
            {
                ConfirmPrivacyPolicy(user.Device);
            }
        }

        /// <summary>
        /// The rows are removed in this order: CusContact, CustomerST, Customer, then
        /// CusRelationship. The in-memory object keeps its ContactInternalId afterwards, so calling
        /// Save on it would run Update against rows that no longer exist.
        /// </summary>
        internal void Delete()
        {
            DatabaseContext.Current.Database.ExecuteNonQuery(
                DeleteCustomerContactSqlStatement,
                true,
                new DbIntParameter("internalId", ContactInternalId));

            DatabaseContext.Current.Database.ExecuteNonQuery(
                DeleteCustomerSTSqlStatement,
                true,
                new DbIntParameter("internalId", ContactInternalId));

            DatabaseContext.Current.Database.ExecuteNonQuery(
                DeleteCustomerSqlStatement,
                true,
                new DbIntParameter("internalId", ContactInternalId));

            DatabaseContext.Current.Database.ExecuteNonQuery(
                DeleteCusRelationshipSqlStatement,
                true,
                new DbIntParameter("internalId", ContactInternalId));
        }

        /// <summary>
        /// Validates the current parameters related with customer and their conctact.
        /// </summary>
        /// <returns>Instance of customer contanct validation result.</returns>
        public CustomerContactParamsValidationResult ValidateCustomerParams()
        {
            var result = new CustomerContactParamsValidationResult(this);

            // Whitespace-only values count as empty. For example, Surname "   " with Name null
            // adds NameOrSurnameMustBeFilled.
            if (string.IsNullOrWhiteSpace(Surname) && string.IsNullOrWhiteSpace(Name))
            {
                result.AddErrorCode(CustomerContactParamsValidationError.NameOrSurnameMustBeFilled);
            }

            // Every check adds its own code, so one call can report several errors. Name, Title,
            // Surname and Salutation allow 128 characters, the three numbers 25 and the email 255.
            // A whitespace-only value skips the length check whatever its length.
            if (!string.IsNullOrWhiteSpace(Name) && Name.Length > 128)
            {
                result.AddErrorCode(CustomerContactParamsValidationError.NameTooLong);
            }

            if (!string.IsNullOrWhiteSpace(Title) && Title.Length > 128)
            {
                result.AddErrorCode(CustomerContactParamsValidationError.TitleTooLong);
            }

            if (!string.IsNullOrWhiteSpace(Surname) && Surname.Length > 128)
            {
                result.AddErrorCode(CustomerContactParamsValidationError.SurnameTooLong);
            }

            if (!string.IsNullOrWhiteSpace(Salutation) && Salutation.Length > 128)
            {
                result.AddErrorCode(CustomerContactParamsValidationError.SalutationTooLong);
            }

            if (!string.IsNullOrWhiteSpace(Mobile) && Mobile.Length > 25)
            {
                result.AddErrorCode(CustomerContactParamsValidationError.MobileTooLong);
            }

            if (!string.IsNullOrWhiteSpace(Fax) && Fax.Length > 25)
            {
                result.AddErrorCode(CustomerContactParamsValidationError.FaxTooLong);
            }

            if (!string.IsNullOrWhiteSpace(Phone) && Phone.Length > 25)
            {
                result.AddErrorCode(CustomerContactParamsValidationError.PhoneTooLong);
            }

            if (!string.IsNullOrWhiteSpace(Email) && Email.Length > 255)
            {
                result.AddErrorCode(CustomerContactParamsValidationError.EmailTooLong);
            }

            // IsValid on the returned result is what Save uses to decide whether to write.
            return result;
        }

        internal static bool CheckIfExists(int customerInternalId)
        {
            using (
                var dr =
                    DatabaseContext.Current.Database.ExecuteQueryTopOne(CheckContactStatement, true,
                        new DbIntParameter("cus_id", customerInternalId)))
            {
                // The answer is taken before the using block disposes the reader row.
                return dr != null;
            }
        }

        private void FillFieldsFromDataReader(DbDataReaderRow readerRow)
        {
            // A missing id column becomes 0 here, while a missing Flags value becomes an empty
            // Flags(0).
            ContactInternalId = readerRow.GetIntValue("ContactInternalId").GetValueOrDefault();
            Surname = readerRow.GetStringValue("Surname", true);
            Name = readerRow.GetStringValue("Name", true);
            Salutation = readerRow.GetStringValue("Salutation", true);
            Title = readerRow.GetStringValue("Title", true);
            Phone = readerRow.GetStringValue("Phone", true);
            Mobile = readerRow.GetStringValue("Mobile", true);
            Fax = readerRow.GetStringValue("Fax", true);
            Email = readerRow.GetStringValue("Email", true);
            Note = readerRow.GetStringValue("Note", true);
            _flags = new Flags(readerRow.GetIntValue("Flags").GetValueOrDefault());
        }

        private void ConfirmPrivacyPolicy(Devices.Device device)
        {
            var privacyPolicyRepository = new PrivacyPolicy.Repository.PrivacyPolicyRepository();
            // The repository is given this contact and the user's device; Insert and Update both
            // reach this only when withConfirmPasswordPolicy is true.
            privacyPolicyRepository.Insert(null, this, device);
        }
    }
}
