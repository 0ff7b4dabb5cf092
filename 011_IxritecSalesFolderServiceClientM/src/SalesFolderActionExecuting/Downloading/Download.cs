/*
 * Starts a download for a request. It records which request id asked for the file id, then hands a
 * task built from the intent's extras to the download manager. It returns no broadcast, because
 * the service sends the end broadcast later when the manager raises its finish event. When
 * validation or starting fails, it builds a failed DownloadEnd broadcast and removes the recorded
 * entry. The one exception is the already-downloading case: there the stored entry belongs to the
 * earlier request and has to stay.
 */
using System;
using Android.Content;
using Ixritec.SalesFolderService.Client.DownloadManaging;
using Ixritec.SalesFolderService.Client.DownloadManaging.DownloadTaskExecuting;
using DalleZo.AndroidServices.Core;

namespace Ixritec.SalesFolderService.Client.MonoAndroid.SalesFolderActionExecuting.Downloading
{
    public class Download : ISalesFolderAction
    {
        private readonly IDownloadActionStore _downloadActionStore;
        private readonly IDownloadManager _downloadManager;
        /// <summary>
        /// Stays UndefinedFileId until Execute reads the file id. That tells HandleError whether
        /// Execute got far enough to store anything. If the executor's parameter check throws
        /// first, nothing is removed.
        /// </summary>
        private int _fileId;
        private readonly AndroidLogger _logger;
        public Download(AndroidLogger logger, IDownloadActionStore downloadActionStore, IDownloadManager downloadManager)
        {
            _logger = logger;
            this._downloadActionStore = downloadActionStore;
            this._downloadManager = downloadManager;
            _fileId = Constants.UndefinedFileId;
        }

        /// <summary>
        /// The executor checks these before Execute runs. Basic auth login, password and
        /// certificate alias are not listed, so they may be absent and are then read as null.
        /// </summary>
        public string[] GetStringMandatoryParamsNames()
        {
            return new string[] { ServiceStartExtraDataName.IntentId,
                                  ServiceStartExtraDataName.StorageRoot,
                                  ServiceStartExtraDataName.FileUpdated,
                                  ServiceStartExtraDataName.FileName,
                                  ServiceStartExtraDataName.ServerUri,
                                  ServiceStartExtraDataName.SessionId
            };
        }

        public string[] GetIntMandatoryParamsNames()
        {
            return new string[] { ServiceStartExtraDataName.FileId };
        }

        public EndBroadcastInfo? Execute(Intent intent)
        {
            _logger.LogNotice("Download Execute start");
            var intentId = intent.GetStringExtra(ServiceStartExtraDataName.IntentId);
            _fileId = intent.GetIntExtra(ServiceStartExtraDataName.FileId, Constants.UndefinedFileId);
            // The store keeps the first id added for a file id. A second request for a file that
            // is already stored leaves the earlier request's id in place.
            this._downloadActionStore.Add(_fileId, intentId);

            var downloadTask = GetDownloadTaskInfo(intent);
            // An exception from here goes back to the executor, which calls HandleError on this
            // same instance with _fileId already set.
            this._downloadManager.DownloadFile(downloadTask);
            // Null tells the executor to send nothing now. The DownloadEnd broadcast comes from
            // the service when the file finishes.
            return null;
        }

        public EndBroadcastInfo? HandleError(Exception exception, Intent intent)
        {
            var endBroadcastInfo = CreateEndDownloadBroadcastInfo(exception, intent);

            RemoveDownloadActionFromStore(endBroadcastInfo);

            return endBroadcastInfo;
        }

        private static IDownloadTaskInfo GetDownloadTaskInfo(Intent intent)
        {
            var fileId = intent.GetIntExtra(ServiceStartExtraDataName.FileId, Constants.UndefinedFileId);
            var fileUpdated = intent.GetStringExtra(ServiceStartExtraDataName.FileUpdated);
            var fileName = intent.GetStringExtra(ServiceStartExtraDataName.FileName);
            var storageRoot = intent.GetStringExtra(ServiceStartExtraDataName.StorageRoot);
            var serverUri = intent.GetStringExtra(ServiceStartExtraDataName.ServerUri);
            // Guid.Parse throws on a malformed session id. That throw lands in HandleError and is
            // reported as DownloadFailed (999).
            var sessionId = UserSessionId.Create(Guid.Parse(intent.GetStringExtra(ServiceStartExtraDataName.SessionId)));
            var basicAuthLogin = intent.GetStringExtra(ServiceStartExtraDataName.BasicAuthLogin);
            var basicAuthPassword = intent.GetStringExtra(ServiceStartExtraDataName.BasicAuthPassword);
            var certificateAlias = intent.GetStringExtra(ServiceStartExtraDataName.CertificateAlias);

            return new DownloadTaskInfo(new DownloadFileInfo(fileId, fileUpdated, fileName), storageRoot, serverUri, sessionId, basicAuthLogin, basicAuthPassword, certificateAlias);
        }
        private static EndBroadcastInfo CreateEndDownloadBroadcastInfo(Exception exception, Intent intent)
        {
            int returnCode = ReturnCode.DownloadFailed;
            // Only an already-downloading exception gets its own code (1). Every other exception
            // maps to DownloadFailed (999).
            var fileAlreadyDowloadingException = exception as DownloadFileAlreadyDownloadingException;
            if (fileAlreadyDowloadingException != null)
            {
                returnCode = ReturnCode.DownloadFileAlreadyDownload;
            }
            return new EndBroadcastInfo(BroadcastAction.DownloadEnd)
            {
                IntentId = intent.GetStringExtra(ServiceStartExtraDataName.IntentId),
                ReturnCode = returnCode,
                ReturnCodeDetails = exception.ToString()
            };
        }

        private void RemoveDownloadActionFromStore(EndBroadcastInfo endBroadcastInfo)
        {
            // The entry is kept in the already-downloading case because Add did not overwrite it.
            // It still holds the earlier request's id, and the finish handler needs that id.
            if (FileIdIsSet() && endBroadcastInfo.ReturnCode != ReturnCode.DownloadFileAlreadyDownload)
            {
                _logger.LogNotice($"Remove action from download store -> _fileId: {_fileId}");
                this._downloadActionStore.Remove(this._fileId);
            }
        }

        private Boolean FileIdIsSet()
        {
            return !(this._fileId == Constants.UndefinedFileId);
        }
    }
}
