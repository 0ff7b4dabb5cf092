/*
 * Builds the filters used to load a customer's relations. ToCustomer adds an and-clause keeping
 * customer-customer rows, and ToContact adds one keeping customer-contact rows. Both take effect
 * as soon as they are called. The full-text text is only stored until SetParametersForFilters
 * supplies the key column that its filter needs.
 */
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Infrastructure.Database.AdditionalObjects.Tables;

namespace Ixritec.BusinessLayer.Customers
{
    public class RelationFromCustomerCollectionFilterBuilder : BusinessObjectCollectionFilterBuilder
    {
        private string _searchText;

        /// <summary>
        /// Begins with "and" because it is appended to an existing where clause.
        /// </summary>
        private const string OnlyRelationsFromCustomerWithIntType = @"
        and CusRelationship.CUSR_IntType = @int_type ";

        public void FilterRelationshipsToCustomer()
        {
            AddFilter(new Filter(OnlyRelationsFromCustomerWithIntType,
                new DbIntParameter[] { new DbIntParameter("int_type", (int)RelationType.CustomerCustomer) }));
        }

        public void FilterRelationshipsToContact()
        {
            AddFilter(new Filter(OnlyRelationsFromCustomerWithIntType,
                new DbIntParameter[] { new DbIntParameter("int_type", (int)RelationType.CustomerContact) }));
        }

        public void FilterCustomersUsingFulltext(string searchText)
        {
            _searchText = searchText;
        }

        internal void SetParametersForFilters(string customerPrimaryKey)
        {
            // Null text adds nothing. Any other value, even an empty one, adds a full-text filter
            // each time this runs.
            if (_searchText != null)
            {
                var fullTextSearchCustomer = new FullTextSearchCustomer();
                AddFilter(fullTextSearchCustomer.GetFilter(_searchText, customerPrimaryKey));
            }
        }
    }
}
