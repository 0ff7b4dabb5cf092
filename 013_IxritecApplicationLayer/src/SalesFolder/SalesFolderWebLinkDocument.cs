using Ixritec.ApplicationLayer.Users;
using Ixritec.BusinessLayer.SalesFolder;

namespace Ixritec.ApplicationLayer.SalesFolder
{
    /// <summary>
    /// Represents a sales-folder document that is a web link. It reports the WebLink data type and
    /// exposes the URL of the wrapped business document held by the base class. The constructor
    /// passes all of its arguments to the base.
    /// </summary>
    public class SalesFolderWebLinkDocument : SalesFolderDocument
    {
        public SalesFolderWebLinkDocument(User user, Ixritec.BusinessLayer.SalesFolder.SalesFolderDocument salesFolderDocument, int documentHighlightingDays) : base(user, salesFolderDocument, documentHighlightingDays)
        {
        }

        public string Url
        {
            get
            {
                return _salesFolderDocument.Url;
            }
        }

        public override SalesFolderDocumentDataType DataType
        {
            get { return SalesFolderDocumentDataType.WebLink; }
        }
    }
}
