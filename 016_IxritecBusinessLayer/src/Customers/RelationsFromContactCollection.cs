/*
 * Loads and edits the relations of one contact to other contacts and to customers. The base
 * collection is built from a primary key column, a from clause, where conditions and their
 * parameters. It returns only relations where this contact is on the contact side, that are valid
 * today, and whose related party belongs to the user's sales teams. Load reads a row's stored kind
 * and creates the matching relation type. The Add, Delete and LoadItems methods keep the database
 * and the collection's items in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Users;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Customers
{
    public class RelationsFromContactCollection : BusinessObjectCollection<int, RelationFromContact>
    {
        /// <summary>
        /// Joins Customer to the other party. For customer-contact rows that is CUS_ID1, the
        /// customer. For contact-contact rows it is CUS_ID2, the related contact. The codelist that
        /// holds the relationship names also depends on the kind. The join is a left outer join, so
        /// a relation with no matching type still appears.
        /// </summary>
        private const string DataSourceStatementCusRelationship = @"
         CusRelationship
         join Customer
              on Customer.CUS_ID = (case when (CUSR_IntType = @customerContact) 
                                      then CUS_ID1
                                      else CUS_ID2 
                                    end)
         left outer join Codelist as CodelistRelationshipType
              on CodelistRelationshipType.CL_ID = (case when (CUSR_IntType = @customerContact) 
                                                     then @clIdTypeCustomerContact
                                                     else @clIdTypeContactContact
                                                   end)
             and CodelistRelationshipType.CL_KEY = CusRelationship.CUSR_Type";

        /// <summary>
        /// This contact must be CUS_ID2 of a customer-contact row or CUS_ID1 of a contact-contact
        /// row. Rows of any other kind are left out.
        /// </summary>
        private const string OnlyContactRelatedStatement = @"
         AND (case when (CUSR_IntType = @customerContact) 
                then CUS_ID2 = @cus_id
                else CUS_ID1 = @cus_id 
              end)
         AND CUSR_IntType IN (@contactContact, @customerContact)";


        /// <summary>
        /// The related party must belong to the user's default sales team.
        /// </summary>
        private const string DefaultSTRelated = @"
         and exists (select 1
                       from CustomerST
                      where CustomerST.CUS_ID = Customer.CUS_ID
                        AND CustomerST.ST_ID = @defaultSalesTeamId)";

        /// <summary>
        /// The related party must belong to at least one of the user's sales teams.
        /// </summary>
        private const string AllUserSTsRelated = @"
         and exists (select 1 
                       from CustomerST as CustomerSTContact 
                             join User_TabST
                               on User_tabST.ST_ID = CustomerSTContact.ST_ID
                              and User_tabST.USR_ID = @usr_id
                      where CustomerSTContact.CUS_ID = Customer.CUS_ID)";

        /// <summary>
        /// Compares dates only, and both bounds are inclusive, so a relation whose ValidTill is
        /// today is still included. A null bound leaves that side open.
        /// </summary>
        private const string OnlyValidContactsStatement = @" 
         and (CusRelationship.CUSR_ValidFrom is null OR date(CusRelationship.CUSR_ValidFrom) <= date(@now))
         and (CusRelationship.CUSR_ValidTill is null OR date(CusRelationship.CUSR_ValidTill) >= date(@now))";

        private const string RelationshipIntTypeStatement = @"
         select CusRelationship.CUSR_IntType as IntType
           from CusRelationship
          where CusRelationship.CUSR_ID = @primaryKey";

        /// <summary>
        /// Uses Name2 alone when Name is null. Otherwise it joins Name and Name2, treating a null
        /// as empty, so "Smith" and "John" sort as "SmithJohn".
        /// </summary>
        internal const string ContactNameSorting =
                @"(case when Customer.CUS_NAME is null
                                                      then Customer.CUS_Name2
                                                      else
                                                      coalesce(Customer.CUS_NAME, '') || coalesce(Customer.CUS_Name2, '') 
                                                      end)"; 

        private readonly CustomerContact _contact;

        /// <summary>
        /// onlyDefaultSt chooses between the default-team rule and the all-teams rule. Both team
        /// parameters are always passed, though only one of them is used in the query.
        /// </summary>
        internal RelationsFromContactCollection(CustomerContact contact, User user, bool onlyDefaultSt = true)
            : base("CusRelationship.CUSR_ID",
                   DataSourceStatementCusRelationship,
                   OnlyContactRelatedStatement +
                   OnlyValidContactsStatement +
                   (onlyDefaultSt ? DefaultSTRelated : AllUserSTsRelated),
                   new DbIntParameter("cus_id", contact.ContactInternalId),
                   new DbIntParameter("contactContact", (int)RelationType.ContactContact),
                   new DbIntParameter("customerContact", (int)RelationType.CustomerContact),
                   new DbIntParameter("clIdTypeContactContact", (int)CodelistItemId.ContactContactRelationship),
                   new DbIntParameter("clIdTypeCustomerContact", (int)CodelistItemId.CustomerContactRelationship),
                   new DbDateParameter("@now", CurrentDateTime.Instance.Get()),
                   new DbIntParameter("usr_id", user.UserInternalId),
                   new DbIntParameter("defaultSalesTeamId", user.DefaultSalesTeam.SalesTeamInternalId)
                  )
        {
            _contact = contact;

            // Customer-contact rows sort by customer name and contact-contact rows by the joined
            // contact name. Ties are ordered by the codelist's CL_TParam and then by CUS_NAME4.
            SetItemsOrder(
                new SortingDescription(@"(case when (CUSR_IntType = @customerContact) 
                                           then Customer.CUS_NAME
                                           else (case when Customer.CUS_NAME is null
                                                      then Customer.CUS_Name2
                                                      else
                                                      coalesce(Customer.CUS_NAME, '') || coalesce(Customer.CUS_Name2, '') 
                                                      end)
                                         end)", 
                             SortingDirection.Ascending),
                 new SortingDescription("CodelistRelationshipType.CL_TParam", SortingDirection.Ascending),
                 new SortingDescription("Customer.CUS_NAME4", SortingDirection.Ascending)
                );
        }

        public RelationFromContact GetRelationFromContact(int index)
        {
            return GetObjectAtIndex(index);
        }
            
        public RelationFromContact GetRelationFromContactByInternalId(int relationDromCustomerInternalId)
        { 
            return GetObjectByInternalId(relationDromCustomerInternalId);
        }

        /// <summary>
        /// Returns a new contact that is not attached to this collection or to any relation.
        /// </summary>
        public CustomerContact CreateCustomerContact()
        {
            return new CustomerContact();
        }

        /// <summary>
        /// The new relation is bound to this contact and added to the collection. It is not stored
        /// until its Save is called.
        /// </summary>
        public ContactToContactRelation AddContactRelation()
        {
            var contactToContact = new ContactToContactRelation(_contact);
            InsertItem(contactToContact);

            return contactToContact;
        }

        public ContactToCustomerRelation AddCustomerRelation()
        {
            var contactToCustomer = new ContactToCustomerRelation(_contact);
            InsertItem(contactToCustomer);

            return contactToCustomer;
        }

        /// <summary>
        /// Delete runs first, so if it throws the item stays in the collection.
        /// </summary>
        public void DeleteRelation(RelationFromContact relation)
        {
            relation.Delete();
            DeleteItem(relation);
        }

        /// <summary>
        /// The flag is set before Delete runs, so Delete sees it. The item then leaves the
        /// collection.
        /// </summary>
        public void DeleteContactWithRelation(ContactToContactRelation relationToContact)
        {
            relationToContact.DeleteContact = true;

            relationToContact.Delete();

            DeleteItem(relationToContact);
        }

        /// <summary>
        /// Adds the full-text filter keyed on Customer.CUS_ID before the base collection loads its
        /// keys.
        /// </summary>
        public IEnumerable<int> LoadItems(RelationFromContactCollectionFilterBuilder filterBuilder)
        {
            filterBuilder.SetParametersForFilters("Customer.CUS_ID");
            return base.LoadItems(filterBuilder);
        }

        protected override RelationFromContact Load(int primaryKey)
        {
            return LoadRelationFromContact(primaryKey);
        }

        /// <summary>
        /// Reads only the relation's stored kind. A missing row and any kind other than the two
        /// this collection handles both end in RecordNotFoundException.
        /// </summary>
        private RelationFromContact LoadRelationFromContact(int primaryKey)
        {
            using (var dataReader = DatabaseContext.Current.Database.ExecuteQueryTopOne
                (RelationshipIntTypeStatement, true, new DbIntParameter("primaryKey", primaryKey)))
            {
                if (dataReader == null)
                {
                    throw new RecordNotFoundException();
                }

                var customerType = dataReader.GetIntValue("IntType").Equals((int)RelationType.CustomerContact);
                var contactType = dataReader.GetIntValue("IntType").Equals((int)RelationType.ContactContact);

                if (customerType)
                {
                    // Customer-contact rows become ContactToCustomerRelation and contact-contact
                    // rows become ContactToContactRelation, both bound to this contact.
                    return new ContactToCustomerRelation(primaryKey, _contact);
                }
                else
                {
                    if (contactType)
                    {
                        return new ContactToContactRelation(primaryKey, _contact);
                    }
                    else
                    {
                        throw new RecordNotFoundException();
                    }
                }
            }
        }
    }
}
