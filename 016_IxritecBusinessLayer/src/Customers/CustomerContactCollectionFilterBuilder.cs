namespace Ixritec.BusinessLayer.Customers
{
    using Codelists;
    using Infrastructure;
    using Infrastructure.Database.AdditionalObjects.Tables;
    using Infrastructure.Database.DbWrappers;

    /// <summary>
    /// Customer contact collection filter builder. Use this class to add filter to your load request.
    /// </summary>
    public class CustomerContactCollectionFilterBuilder : BusinessObjectCollectionFilterBuilder
    {
        /// <summary>
        /// Matches persons who are the second party (Cus_id2) of a relationship with internal type
        /// 200 and the given relationship type.
        /// </summary>
        private const string OnlyCustomerContactWithRelationshipStatement =
         @"
         and Exists (select 1 
                     from CusRelationShip 
                     where CusRelationShip.Cus_id2 = Customer.Cus_Id
                       and CusRelationShip.CUSR_IntType = @Cusr_IntType
                       and CusRelationShip.Cusr_Type= @Cusr_Type) ";

        private string _searchText;

        /// <summary>
        /// Filters customer contacts using fulltext search.
        /// </summary>
        /// <param name="searchText">Text to be filtered.</param>
        public void FilterCustomersUsingFulltext(string searchText)
        {
            // Only stored here; the filter is built later when SetParametersForFilters runs. A
            // null value adds no filter.
            _searchText = searchText;
        }

        /// <summary>
        /// Filters the record ids to include only contacts based on the provided relationship
        /// </summary>
        /// <param name="relationship">Relationship to filter the contacts</param>
        public void FilterCustomerContactRelationship(CodelistItem relationship)
        {
            AddFilter(new Filter(OnlyCustomerContactWithRelationshipStatement,
                    new DbIntParameter("Cusr_IntType", (int)RelationType.CustomerContact),
                    new DbIntParameter("Cusr_Type", relationship.CodelistItemInternalId)));
        }

        /// <summary>
        /// Filters added by earlier calls stay, so each call with search text set adds one more
        /// full-text filter.
        /// </summary>
        internal void SetParametersForFilters(string customerPrimaryKey)
        {
            if (_searchText != null)
            {
                var fullTextSearchCustomer = new FullTextSearchCustomer();
                AddFilter(fullTextSearchCustomer.GetFilter(_searchText, customerPrimaryKey));
            }
        }
    }
}
