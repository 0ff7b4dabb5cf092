/*
 * Intent action strings that pick the request type. The factory compares them ignoring case.
 */
namespace Ixritec.SalesFolderService.Client.MonoAndroid
{
    public class SalesFolderActionName
    {
        public const string DownloadStart = "ixritec.salesFolderService.client.downloadStart";
        public const string CancelStart = "ixritec.salesFolderService.client.cancelStart";

        public const string RemoveStart = "ixritec.salesFolderService.client.removeStart";
    }
}
