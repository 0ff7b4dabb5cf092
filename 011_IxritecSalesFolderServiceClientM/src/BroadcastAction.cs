/*
 * Action strings for the end broadcasts that report how a download, cancel or remove request
 * finished.
 */
namespace Ixritec.SalesFolderService.Client.MonoAndroid
{
    public class BroadcastAction
    {
        public const string DownloadEnd = "ixritec.salesFolderService.client.downloadEnd";
        public const string CancelEnd = "ixritec.salesFolderService.client.cancelEnd";

        public const string RemoveEnd = "ixritec.salesFolderService.client.removeEnd";
    }
}
