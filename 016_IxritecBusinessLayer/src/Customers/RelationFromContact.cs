/*
 * Base for relations that start from a contact. It holds that contact and gives derived types a
 * shared Save and duplicate checks. Save validates first. It then updates when the relation
 * already has an id, inserts when it has none, and throws when validation fails. Both
 * ExistsRelation overloads run one query that reports whether another CusRelationship row already
 * links the same pair with the same type.
 */
using System;
using System.Linq;
using Ixritec.BusinessLayer.Users;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Customers
{
    public abstract class RelationFromContact : Relation
    {
        /// <summary>
        /// The type is compared with "is" rather than "=", so a null type can match a row whose
        /// type is also null. A relation that already has an id skips its own row, so saving it
        /// again is not counted as a duplicate of itself.
        /// </summary>
        private const string ExistRelationStatement = @"
         select 1
           from CusRelationship
          where CusRelationship.CUS_ID1 = @cusId1
            and CusRelationship.CUS_ID2 = @cusId2
            and CusRelationship.CUSR_Type is @type
            and (   (@internalId is null)
                 or (CusRelationship.CUSR_ID <> @internalId))";

        private readonly CustomerContact _contact;

        protected RelationFromContact(CustomerContact contact)
        {
            _contact = contact;
        }

        public void Save(User user, bool confirmPasswordPolicy)
        {
            // An invalid relation is never written. The caller gets an InvalidOperationException
            // with no message.
            if (Validate().IsValid)
            {
                if (RelationInternalId.HasValue)
                {
                    Update(user, confirmPasswordPolicy);
                }
                else
                {
                    InsertRelation(user, confirmPasswordPolicy);
                }
            }
            else
            {
                throw new InvalidOperationException();
            }
        }

        internal abstract void Update(User user, bool confirmPasswordPolicy);

        internal abstract void Delete();

        internal abstract void InsertRelation(User user, bool confirmPasswordPolicy);

        /// <summary>
        /// This contact is stored in CUS_ID1 and the related contact in CUS_ID2.
        /// </summary>
        protected bool ExistsRelation(ContactToContactRelation relation)
        {
            using (var existsRecord = 
                DatabaseContext.Current.Database.ExecuteQueryTopOne(
                    ExistRelationStatement,
                    true,
                    new DbIntParameter("cusId1", _contact.ContactInternalId),
                    new DbIntParameter("cusId2", relation.Contact.ContactInternalId),
                    new DbIntParameter("type", relation.Relationship == null ? (int?)null : relation.Relationship.CodelistItemInternalId),
                    new DbIntParameter("internalId", relation.RelationInternalId)))
            {
                return existsRecord != null;
            }
        }

        /// <summary>
        /// Here the customer is stored in CUS_ID1 and this contact in CUS_ID2, the reverse of the
        /// contact-to-contact check. This matches how RelationsFromContactCollection reads
        /// customer-contact rows.
        /// </summary>
        protected bool ExistsRelation(ContactToCustomerRelation relation)
        {
            using (var existsRecord =
                DatabaseContext.Current.Database.ExecuteQueryTopOne(
                    ExistRelationStatement,
                    true,
                    new DbIntParameter("cusId1", relation.Customer.CustomerInternalId),
                    new DbIntParameter("cusId2", _contact.ContactInternalId),
                    new DbIntParameter("type", relation.Relationship == null ? (int?)null : relation.Relationship.CodelistItemInternalId),
                    new DbIntParameter("internalId", relation.RelationInternalId)))
            {
                return existsRecord != null;
            }
        }
    }
}
