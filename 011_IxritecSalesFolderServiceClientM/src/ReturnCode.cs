/*
 * Return codes put on end broadcasts. Values are unique only within one action: 0 is success for
 * every action, 999 is each action's generic failure, and 1 means different things for cancel and
 * download.
 */
namespace Ixritec.SalesFolderService.Client.MonoAndroid
{
    public class ReturnCode
    {
        public const int RemoveOk = 0;
        public const int RemoveFileNotFound = 11;

        public const int RemoveFailed = 999;
        public const int CancelOk = 0;
        public const int CancelFileNotFound = 1;

        public const int CancelFailed = 999;
        public const int DownloadOk = 0;
        public const int DownloadFileAlreadyDownload = 1;
        public const int DownloadFileNotFound = 100;
        public const int DownloadNetworError = 500;

        public const int DownloadFailed = 999;
    }
}
