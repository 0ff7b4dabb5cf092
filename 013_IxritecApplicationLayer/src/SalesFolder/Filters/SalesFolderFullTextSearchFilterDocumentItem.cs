/*
 * Presents one business-layer sales folder document as a full-text search result item. It exposes
 * the document's id, its description as the name, an attachment type derived from the file name,
 * and a thumbnail loaded by thumbnail name. Two items are equal when both wrap a document with the
 * same internal id. The wrapped document is also reachable inside the assembly.
 */
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Attachments.Data;
using Ixritec.ApplicationLayer.Infrastructure.Blobs;

namespace Ixritec.ApplicationLayer.SalesFolder.Filters
{
    public class SalesFolderFullTextSearchFilterDocumentItem : SalesFolderFullTextSearchFilterItem
    {
        readonly Ixritec.BusinessLayer.SalesFolder.SalesFolderDocument _document;

        internal SalesFolderFullTextSearchFilterDocumentItem(Ixritec.BusinessLayer.SalesFolder.SalesFolderDocument document)
        {
            _document = document;
        }

        public int InternalId => _document.SalesFolderDocumentInternalId;

        public override SalesFolderFullTextSearchFilterItemType Type => SalesFolderFullTextSearchFilterItemType.Document;

        public string Name => _document.Description;

        /// <summary>
        /// Recomputed from the file name on every read through a static helper.
        /// </summary>
        public AttachmentType FileType => SalesFolderFileDocument.GetAttachmentType(_document.FileName);

        public async Task<BlobFile> GetThumbnailAsync()
        {
            // The thumbnail is looked up by the document's thumbnail name, not by its id.
            return await SalesFolderFileDocument.GetThumbnailAsync(_document.ThumbnailName);
        }

        public override bool Equals(object obj)
        {
            bool result = false;

            SalesFolderFullTextSearchFilterDocumentItem item = obj as SalesFolderFullTextSearchFilterDocumentItem;

            if (item != null)
            {
                // SalesFolderFullTextSearchFilterItem does not override Equals, so this is
                // reference equality. It is kept only when either item lacks a document.
                result = base.Equals(obj);

                if(this.BlSalesFolderDocument != null && item.BlSalesFolderDocument != null)
                {
                    result = this.BlSalesFolderDocument.SalesFolderDocumentInternalId == item.BlSalesFolderDocument.SalesFolderDocumentInternalId;
                }
            }

            return result;
        }

        internal Ixritec.BusinessLayer.SalesFolder.SalesFolderDocument BlSalesFolderDocument => _document;
    }
}
