/*
 * Adds optional restrictions to ClassificationNodeCollection: full-text search, root nodes only,
 * or the direct children of one node.
 */
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.AdditionalObjects.Tables;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Customers.Classifications
{
    public class ClassificationNodeCollectionFilterBuilder : BusinessObjectCollectionFilterBuilder
    {
        #region Statement 

        private const string OnlyTopClassificationNode = @"
         and ClassificationNode.CHN_Super_Id is null";

        private const string OnlyChildrenClassificationNode = @"
         and ClassificationNode.CHN_Super_Id = @parentId";

        #endregion

        #region Filters

        /// <summary>
        /// Hands the search condition to FullTextSearchClassificationNode, matched on
        /// ClassificationNode.CHN_ID.
        /// </summary>
        public void FilterClassificationNodesUsingFulltext(string searchText)
        {
            var fullTextSearchClassificationNode = new FullTextSearchClassificationNode();
            this.AddFilter(fullTextSearchClassificationNode.GetFilter(searchText, "ClassificationNode.CHN_ID"));
        }

        public void FilterRootClassificationNodes()
        {
            this.AddFilter(new Filter(OnlyTopClassificationNode));
        }

        /// <summary>
        /// Matches only direct children, not deeper descendants. Combined with
        /// FilterRootClassificationNodes it matches no node, since a parent id cannot be null and
        /// equal to a value at once.
        /// </summary>
        public void FilterChildrenClassificationNodes(ClassificationNode parentClassificationNode)
        {
            this.AddFilter(new Filter(OnlyChildrenClassificationNode, new DbIntParameter("parentId", parentClassificationNode.ClassificationNodeInternalId)));
        }

        #endregion
       
    }
}
