/*
 * Keeps a list of contact ids from CusContact, scoped to one customer by a default condition. A
 * Contact is built for an id only when the base collection asks for it through Load.
 * SetPersonInternalId can change the scope after construction, and a filter builder can narrow the
 * list further before items are loaded.
 */
using System.Collections.Generic;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Customers
{
    public class ContactCollection : BusinessObjectCollection<int, Contact>
    {
        /// <summary>
        /// With a null id, the collection starts in a state that matches no rows until
        /// SetPersonInternalId supplies one.
        /// </summary>
        internal ContactCollection(int? personInternalId) : base("CUSC_ID", "CusContact")
        {
            SetDefaultCondition(personInternalId);
        }

        public Contact GetContact(int contactInternalId)
        {
            return GetObjectByInternalId(contactInternalId);
        }

        public Contact GetContactAtIndex(int index)
        {
            return GetObjectAtIndex(index);
        }

        public IEnumerable<int> LoadItems(ContactCollectionFilterBuilder filterBuilder)
        {
            return base.LoadItems(filterBuilder);
        }

        protected override Contact Load(int contactInternalId)
        {
            return new Contact(contactInternalId);
        }

        internal void SetPersonInternalId(int personInternalId)
        {
            SetDefaultCondition(personInternalId);
        }

        void SetDefaultCondition(int? personInternalId)
        {
            // Clearing first makes a second call replace the customer scope, instead of adding a
            // second CUS_ID condition on top of the first.
            base.ClearDefaultCondition();

            if (personInternalId != null)
            {
                base.AddDefaultCondition(" AND CUS_ID = @personInternalId", new DbIntParameter("personInternalId", personInternalId));
            }
            else
            {
                // 1 = 2 is never true, so a collection without a customer id loads no contacts
                // rather than every contact in the table.
                base.AddDefaultCondition(" AND 1 = 2", new DbParameter[0]);
            }
        }
    }

    public class ContactCollectionFilterBuilder : BusinessObjectCollectionFilterBuilder
    {
        public void FilterContactsWithFilledEmail()
        {
            // Only SQL NULL is excluded; an email stored as an empty string still passes this
            // filter.
            AddFilter(new Filter(" AND CUSC_Email is not null", new DbParameter[0]));
        }
    }
}
