/*
 * Extra keys on end broadcasts. IntentId has the same value as the start-intent key, so requests
 * and replies use one name.
 */
namespace Ixritec.SalesFolderService.Client.MonoAndroid
{
    public class BroadcastExtraDataName
    {
        public const string TotalLength = "totalLength";
        public const string DownloadedLength = "downloadedLength";
        public const string IntentId = "intentId";
        public const string ReturnCode = "returnCode";
        public const string ReturnCodeDetails = "returnCodeDetails";
    }
}
