/*
 * Builds filters for label node collections from free-text search input.
 */
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.AdditionalObjects.Tables;

namespace Ixritec.BusinessLayer.SalesFolder
{
    public class SalesFolderLabelNodeCollectionFilterBuilder :
        BusinessObjectCollectionFilterBuilder
    {
        /// <summary>
        /// Creates a full-text filter keyed on SFT_ID and adds it to this builder's filters.
        /// </summary>
        public void FilterSalesFolderLabelNodesUsingFulltext(string searchText)
        {
            var fullTextSearch = new FullTextSearchSalesFolderLabelNode();

            AddFilter(
                fullTextSearch.GetFilter(
                    searchText,
                    "SFT_ID"));
        }
    }
}
