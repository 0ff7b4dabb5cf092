/*
 * Cancels one download, or all of them, in response to an Intent, and records which intent asked
 * for the cancel. Execute reads the optional fileId extra into a field. If it is set, the cancel
 * is stored under that id, the pending download action is dropped and the manager cancels that
 * file; otherwise the same three steps apply to all files. HandleError relies on that field, so it
 * must follow Execute on the same instance, and it builds the cancelEnd broadcast info.
 */
using System;
using Android.Content;
using Ixritec.SalesFolderService.Client.DownloadManaging;
using Ixritec.SalesFolderService.Client.MonoAndroid.SalesFolderActionExecuting.Downloading;

namespace Ixritec.SalesFolderService.Client.MonoAndroid.SalesFolderActionExecuting.Cancelling
{
    public class Cancel : ISalesFolderAction
    {
        private readonly IDownloadActionStore downloadActionStore;
        private readonly ICancelActionStore cancelActionStore;
        private readonly IDownloadManager downloadManager;
        /// <summary>
        /// Set by Execute and read by HandleError; stays 0 if HandleError runs first on a new
        /// instance.
        /// </summary>
        private int fileId;

        public Cancel(IDownloadActionStore downloadActionStore, ICancelActionStore cancelActionStore,
            IDownloadManager downloadManager)
        {
            this.downloadActionStore = downloadActionStore;
            this.cancelActionStore = cancelActionStore;
            this.downloadManager = downloadManager;
        }

        /// <summary>
        /// Only intentId is required; fileId is optional, so the int list below is empty.
        /// </summary>
        public string[] GetStringMandatoryParamsNames()
        {
            return new[]
                                               {
                                                   "intentId"
                                               };
        }

        public string[] GetIntMandatoryParamsNames()
        {
            return new string[0];
        }
        
        public EndBroadcastInfo Execute(Intent intent)
        {
            CancelDownload(intent);
            // Returns null on success; only HandleError yields end broadcast info here.
            return null;
        }

        public EndBroadcastInfo HandleError(Exception exception, Intent intent)
        {
            // Drops the cancel record made in CancelDownload; the store falls back to the
            // cancel-all entry when fileId has none.
            cancelActionStore.Remove(fileId);
            return CreateEndCancelBroadcastInfo(exception, intent);
        }

        private void CancelDownload(Intent intent)
        {
            fileId = intent.GetIntExtra("fileId", Constants.UndefinedFileId);
            var intentId = intent.GetStringExtra("intentId");
            if (IsFileIdSpecified(fileId))
            {
                // CancelActionStore uses Dictionary.Add, so a second cancel for a file id that is
                // still recorded throws here and reaches HandleError.
                cancelActionStore.Add(fileId, intentId);
                downloadActionStore.Remove(fileId);
                downloadManager.CancelDownloadingFile(fileId);
            }
            else
            {
                cancelActionStore.AddWithoutFileId(intentId);
                downloadActionStore.RemoveAll();
                downloadManager.CancelAllDownloads();
            }
        }

        private static EndBroadcastInfo CreateEndCancelBroadcastInfo(Exception exception, Intent intent)
        {
            // Any exception other than CancelFileNotFoundException maps to CancelFailed.
            var returnCode = ReturnCode.CancelFailed;
            if (exception is CancelFileNotFoundException)
            {
                returnCode = ReturnCode.CancelFileNotFound;
            }

            return new EndBroadcastInfo("ixritec.salesFolderService.client.cancelEnd")
                                       {
                                           IntentId = intent.GetStringExtra("intentId"), 
                                           ReturnCode = returnCode, 
                                           ReturnCodeDetails = exception.ToString()
                                       };
        }

        private static bool IsFileIdSpecified(int fileId)
        {
            return fileId != Constants.UndefinedFileId;
        }
    }
}
