/*
 * Adds a full-text search condition to the group collections, matching search hits against the
 * group id.
 */
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.AdditionalObjects.Tables;

namespace Ixritec.BusinessLayer.Groups
{
    /// <summary>
    /// Adds optional conditions to the group collections.
    /// </summary>
    public class GroupCollectionFilterBuilder : BusinessObjectCollectionFilterBuilder
    {
        public void FilterGroupsUsingFulltext(string searchText)
        {
            var fullTextSearchAdditionalObject = new FullTextSearchGroup();
            // The filter is tied to GroupDefinition.GRP_ID, which both group collections select as
            // their id.
            this.AddFilter(fullTextSearchAdditionalObject.GetFilter(searchText, @"GroupDefinition.GRP_ID"));
        }
    }
}
