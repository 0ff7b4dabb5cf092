/*
 * Adds optional conditions to a distribution list collection query: a full-text search keyed on
 * DISTL_ID, and a filter on the private flag.
 */
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.AdditionalObjects.Tables;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.DistributionLists
{
    public class DistributionListCollectionFilterBuilder : BusinessObjectCollectionFilterBuilder
    {
        private const string OnlyDistributionListWithTypeStatement = @"
         and DISTL_Private = @private";
        
        public void FilterDistributionListsUsingFulltext(string searchText)
        {
            var fullTextSearchAdditionalObject = new FullTextSearchDistributionList();
            this.AddFilter(fullTextSearchAdditionalObject.GetFilter(searchText, @"DistributionList.DISTL_ID"));
        }

        public void FilterDistributionListsWithType(DistributionListType type)
        {
            // Personal maps to private = true, and Global or any other type maps to false, which
            // matches how Load tells the two kinds apart.
            this.AddFilter(new Filter(OnlyDistributionListWithTypeStatement,
                                      new DbBoolParamter("private", type == DistributionListType.Personal)));
        }
    }
}
