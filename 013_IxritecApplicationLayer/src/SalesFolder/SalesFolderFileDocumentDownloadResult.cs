/*
 * Result of downloading a sales folder file document: success, a general error, or no internet
 * connection.
 */
namespace Ixritec.ApplicationLayer.SalesFolder
{
    public enum SalesFolderFileDocumentDownloadResult
    {
        Ok,
        Error,
        InternetNotAvailable
    }
}
