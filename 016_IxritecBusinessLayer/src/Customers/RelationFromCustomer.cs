/*
 * Base for relations that start from a customer. It holds that customer and gives derived types a
 * shared Save and duplicate checks. Save validates first. It then updates when the relation
 * already has an id, inserts when it has none, and throws InvalidOperationException when
 * validation fails. Both ExistsRelation overloads run one query that reports whether another
 * CusRelationship row already links the same pair with the same type.
 */
using System;
using System.Linq;
using Ixritec.BusinessLayer.Users;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Customers
{
    public abstract class RelationFromCustomer : Relation
    {
        private const string ExistRelationStatement = @"
         select 1
           from CusRelationship
          where CusRelationship.CUS_ID1 = @cusId1
            and CusRelationship.CUS_ID2 = @cusId2
            and CusRelationship.CUSR_Type is @type
            and (   (@internalId is null)
                 or (CusRelationship.CUSR_ID <> @internalId))";

        private readonly Customer _customer;

        protected RelationFromCustomer(Customer customer)
        {
            _customer = customer;
        }

        public void Save(User user, bool confirmPasswordPolicy)
        {
            // The relation's id decides whether the row is updated or inserted. Nothing is written
            // when validation fails.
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
        /// This customer always goes in CUS_ID1 and the related contact in CUS_ID2.
        /// </summary>
        protected bool ExistsRelation(CustomerToContactRelation relation)
        {
            using (var existsRecord =
                DatabaseContext.Current.Database.ExecuteQueryTopOne(
                    ExistRelationStatement,
                    true,
                    new DbIntParameter("cusId1", _customer.CustomerInternalId),
                    new DbIntParameter("cusId2", relation.Contact.ContactInternalId),
                    new DbIntParameter("type", relation.Relationship == null ? (int?)null : relation.Relationship.CodelistItemInternalId),
                    new DbIntParameter("internalId", relation.RelationInternalId)))
            {
                return existsRecord != null;
            }
        }

        /// <summary>
        /// Both customers are compared by id: this one in CUS_ID1, the related one in CUS_ID2.
        /// </summary>
        protected bool ExistsRelation(CustomerToCustomerRelation relation)
        {
            using (var existsRecord =
                DatabaseContext.Current.Database.ExecuteQueryTopOne(
                    ExistRelationStatement,
                    true,
                    new DbIntParameter("cusId1", _customer.CustomerInternalId),
                    new DbIntParameter("cusId2", relation.Customer.CustomerInternalId),
                    new DbIntParameter("type", relation.Relationship == null ? (int?)null : relation.Relationship.CodelistItemInternalId),
                    new DbIntParameter("internalId", relation.RelationInternalId)))
            {
                return existsRecord != null;
            }
        }
    }
}
