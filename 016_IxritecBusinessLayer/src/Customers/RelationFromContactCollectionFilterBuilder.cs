/*
 * Builds the filters used to load a contact's relations. The two relationship methods each add an
 * and-clause on CUSR_IntType straight away: ToCustomer keeps customer-contact rows and ToContact
 * keeps contact-contact rows. The full-text text is only stored at first. Its filter is added when
 * SetParametersForFilters receives the customer key column, which
 * RelationsFromContactCollection.LoadItems passes as Customer.CUS_ID.
 */
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Infrastructure.Database.AdditionalObjects.Tables;

namespace Ixritec.BusinessLayer.Customers
{
    public class RelationFromContactCollectionFilterBuilder : BusinessObjectCollectionFilterBuilder
    {
        private string _searchText;

        private const string OnlyRelationsFromContactWithIntType = @"
        and CusRelationship.CUSR_IntType = @int_type ";

        public void FilterRelationshipsToCustomer()
        {
            AddFilter(new Filter(OnlyRelationsFromContactWithIntType,
                                   new DbIntParameter[] { new DbIntParameter("int_type", (int)RelationType.CustomerContact) }));
        }

        public void FilterRelationshipsToContact()
        {
            AddFilter(new Filter(OnlyRelationsFromContactWithIntType,
                                 new DbIntParameter[] { new DbIntParameter("int_type", (int)RelationType.ContactContact) }));
        }

        public void FilterCustomersUsingFulltext(string searchText)
        {
            _searchText = searchText;
        }

        internal void SetParametersForFilters(string customerPrimaryKey)
        {
            // A null text means no full-text search, but an empty string is not null and still
            // adds a filter. Every call adds the filter again.
            if (_searchText != null)
            {
                var fullTextSearchCustomer = new FullTextSearchCustomer();
                AddFilter(fullTextSearchCustomer.GetFilter(_searchText, customerPrimaryKey));
            }
        }
    }
}
