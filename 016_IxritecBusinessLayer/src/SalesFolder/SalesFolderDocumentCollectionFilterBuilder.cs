/*
 * Builds a document collection filter out of SQL condition fragments, each passed to the inherited
 * AddFilter together with its bound parameters. Each public method adds one condition, and each
 * fragment opens with "and", so calls can be combined and each added condition narrows the same
 * query over the SalesFolderDocument table. Document types are turned into their stored text by
 * the shared converter before they are bound.
 */
namespace Ixritec.BusinessLayer.SalesFolder
{
    public class SalesFolderDocumentCollectionFilterBuilder :
        Infrastructure.BusinessObjectCollectionFilterBuilder
    {
        /// <summary>
        /// Keeps documents that carry at least one tag whose IdPath starts with the given node's
        /// IdPath, so tags on the node and tags under it both match; for a node path of "1.4", a
        /// tag with path "1.4.9" qualifies.
        /// </summary>
        private const string OnlySalesFolderDocumentsUnderLabelNodeStatement = @"
         and SalesFolderDocument.SFD_ID in (
            select sfdt.SFD_ID
              from SalesFolderDocumentTag sfdt
              join SalesFolderTag_withFullTagView sft
                on sft.SFT_ID = sfdt.SFT_ID
             where sft.SFT_IDPath like @labelNodeIdPath || '%')";
        private const string OnlySalesFolderDocumentsByTypeStatement = @"
         and SalesFolderDocument.SFD_IntType = @type";
        private const string OnlySalesFolderDocumentsByIdStatement = @"
         and SalesFolderDocument.SFD_ID = @internalId";
        private readonly SalesFolderDocumentTypeConverter _salesFolderDocumentTypeConverter;

        public SalesFolderDocumentCollectionFilterBuilder()
        {
            _salesFolderDocumentTypeConverter = new SalesFolderDocumentTypeConverter();
        }

        /// <summary>
        /// The full-text table object builds the whole condition itself, tied to the document id
        /// column.
        /// </summary>
        public void FilterSalesFolderDocumentsUsingFulltext(string searchText)
        {
            var ftsSfd = new Infrastructure.Database.AdditionalObjects.Tables.FullTextSearchSalesFolderDocument();

            AddFilter(ftsSfd.GetFilter(searchText, "SalesFolderDocument.SFD_ID"));
        }

        public void FilterSalesFolderDocumentsWithLabelNode(SalesFolderLabelNode labelNode)
        {
            AddFilter(new Infrastructure.Filter(
                OnlySalesFolderDocumentsUnderLabelNodeStatement,
                new Infrastructure.Database.DbWrappers.DbParameter[]
                {
                    new Infrastructure.Database.DbWrappers.DbStringParameter("labelNodeIdPath", labelNode.IdPath, true)
                }));
        }

        /// <summary>
        /// The type is compared as text, because the column holds the converter's string form; a
        /// type the converter does not know throws NotSupportedException before any filter is
        /// added.
        /// </summary>
        public void FilterSalesFolderDocumentsByType(SalesFolderDocumentType type)
        {
            AddFilter(new Infrastructure.Filter(
                OnlySalesFolderDocumentsByTypeStatement,
                new Infrastructure.Database.DbWrappers.DbParameter[]
                {
                    new Infrastructure.Database.DbWrappers.DbStringParameter("type", _salesFolderDocumentTypeConverter.ToString(type), true)
                }));
        }

        public void FilterSalesFolderDocumentsById(int internalId)
        {
            AddFilter(new Infrastructure.Filter(
                OnlySalesFolderDocumentsByIdStatement,
                new Infrastructure.Database.DbWrappers.DbParameter[]
                {
                    new Infrastructure.Database.DbWrappers.DbIntParameter("@internalId", internalId)
                }));
        }
    }
}
