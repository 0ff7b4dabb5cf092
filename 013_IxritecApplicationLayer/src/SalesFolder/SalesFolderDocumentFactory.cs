/*
 * Chooses the application-layer document subclass for a business-layer document from its data
 * type.
 */
using Ixritec.ApplicationLayer.Users;
using Ixritec.BusinessLayer.SalesFolder;

namespace Ixritec.ApplicationLayer.SalesFolder
{
    internal class SalesFolderDocumentFactory
    {
        internal static SalesFolderDocument Create(User user, BusinessLayer.SalesFolder.SalesFolderDocument salesFolderDocument, int documentHighlightingDays)
        {
            SalesFolderDocument document = null;
            // File and WebLink each map to their own subclass. Any other data type leaves document
            // null, and null is what the caller receives.
            switch (salesFolderDocument.DataType)
            {
                case BusinessLayer.SalesFolder.SalesFolderDocumentDataType.File:
                    document = new SalesFolderFileDocument(user, salesFolderDocument, documentHighlightingDays);
                    break;
                case BusinessLayer.SalesFolder.SalesFolderDocumentDataType.WebLink:
                    document = new SalesFolderWebLinkDocument(user, salesFolderDocument, documentHighlightingDays);
                    break;
            }
            return document;
        }
    }
}
