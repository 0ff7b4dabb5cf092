/*
 * Works through the shared cache of pending upload requests in order and picks the handling from
 * each item's Type. Metadata items upload their photos through BlobDir before sending scene
 * metadata. Scene items upload photos one at a time before sending scene info. Merged-result and
 * monitoring items are sent directly. Items that were sent, and items that can no longer be
 * completed, are removed from the cache. Progress and results are broadcast as XML through the
 * injected action, and directory status is set remotely. InitializeUploadRequests must run before
 * any pass, and the photo callback reads _actualUploadMetaData, which is set before each blob
 * upload.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Net;
using AndroidRallatoService.Communication;
using REMUI.Android.Lib;
using REMUI.Android.Lib.Infrastructure;
using REMUI.Modules.Monitorings.Data;
using DalleZo.AndroidServices.Core;
using DalleZo.BlobSynchronization.Core;
using DalleZo.Core.Implementations.Android.NetworkCommunication;
using DalleZo.Core.Implementations.NetworkCommunication;
using DalleZo.Dir.Contract;

namespace AndroidRallatoService.Monitorings
{
    internal class UploadManager
    {
        private readonly ConnectionWrapper _connection;
        /// <summary>
        /// Static, so every instance works on the same cache; it stays null until
        /// InitializeUploadRequests runs.
        /// </summary>
        private static CacheRequests _uploadRequests;
        private readonly Action<string, string> _broadCastAction;
        private readonly AndroidLogger _logger;
        private readonly BlobDir _blobDir;
        private readonly MonitoringMetaDataResponseXml _monitoringMetaDataResponseXml;
        private readonly AndroidNetworkConnectivity _androidNetworkConnectivity;
        private CancellationToken _cancellationToken;
        /// <summary>
        /// The metadata item being processed; the blob-upload callback and
        /// ProcessSuccesfullUploadMetaDataAsync read it instead of receiving it as a parameter.
        /// </summary>
        private UploadMetaData _actualUploadMetaData;
        
        internal UploadManager(ConnectionWrapper connection, Action<string, string> broadcastAction, AndroidLogger androidLogger)
        {
            _connection = connection;
            _broadCastAction = broadcastAction;
            _androidNetworkConnectivity = new AndroidNetworkConnectivity();
            _logger = androidLogger;
            // A default-constructed token never enters the cancelled state, so blob uploads are
            // not cancelled through it.
            _cancellationToken = new CancellationToken();
            _monitoringMetaDataResponseXml = new MonitoringMetaDataResponseXml();
            // Must come after _connection is assigned, because the blob directory is built from
            // its settings.
            _blobDir = CreateBlobDir();
        }

        internal static CacheRequests Requests => _uploadRequests;

        internal static void InitializeUploadRequests(UserSessionId userSessionId, int deviceId, AndroidLogger androidLogger)
        {
            _uploadRequests = new CacheRequests(userSessionId, deviceId, androidLogger);
        }
        
        internal async Task UploadRequests()
        {
            _logger.LogNotice("Upload requests start");
            // This list is kept so it can be compared with a fresh GetRequests result at the end
            // of the pass.
            var requests = Requests.GetRequests();
            _logger.LogNotice("Cache requests count: " + requests.Count().ToString());
            foreach (var request in requests)
            {
                // Stops the pass when the network is unreachable; unprocessed items stay cached
                // for the next call.
                if (_androidNetworkConnectivity.State.Equals(NetworkState.NotReachable))
                {
                    break; 
                }

                if (request.Type == UploadItemType.MetaData)
                {
                    _actualUploadMetaData = (UploadMetaData) request;
                    var sendMultipleScenesRequest = _actualUploadMetaData.GetSendMultipleScenesRequest();
                    // Metadata is sent only after every photo has uploaded; otherwise the item
                    // stays cached with its remaining photos.
                    if (await UploadAllPhotosAsync(_actualUploadMetaData))
                    {
                        await SendMultipleSceneMetaData(sendMultipleScenesRequest);
                    }
                }

                if (request.Type == UploadItemType.SendMergedResult)
                {
                   // Runs synchronously; it is not awaited because it returns nothing to await.
                   SendMergedResultData(request);
                }
                if (request.Type == UploadItemType.Scene)
                {
                    var uploadScene = (UploadScene) request;
                    if (UploadAllPhotos(uploadScene))
                    {
                        await SendScene(uploadScene);
                    }
                }

                if (request.Type == UploadItemType.Monitoring)
                {
                    SendSession(request);
                }
            }
            
            _logger.LogNotice("Upload requests stop");
            // Starts another pass only if the cache now holds an item whose Identifier was absent
            // at the start, such as one queued during this pass. Items that merely failed and
            // stayed do not cause another pass.
            if (Requests.GetRequests().Exists(x=>!requests.Exists(y=>y.Identifier.Equals(x.Identifier))))
            {
                await UploadRequests();
            }
        }

        /// <summary>
        /// Returns true only when the photo queue empties. UploadPhoto removes a photo only on
        /// success, so a photo still present after the call means it failed.
        /// </summary>
        private bool UploadAllPhotos(UploadScene uploadScene)
        {
            var result = true; 
            // Each uploaded photo leaves the queue; a failed upload leaves the photo in place and
            // ends the loop, so it is tried again on the next run.
            while (uploadScene.UploadScenePhotos.Any())
            {
                var uploadScenePhoto = uploadScene.UploadScenePhotos.First();
                if (System.IO.File.Exists(uploadScenePhoto.FilePath))
                {
                    UploadPhoto(uploadScene, uploadScenePhoto);
                    if (uploadScene.UploadScenePhotos.Contains(uploadScenePhoto))
                    {
                        result = false;
                        break;
                    }
                }
                else
                {
                    // A missing file means the scene cannot be completed, so every cached request
                    // for that monitoring answer is dropped.
                    _logger.LogNotice("File " + uploadScenePhoto.FilePath + " not Exists. Remove all requests for monitoring " +uploadScene.MonitoringAnswerId);
                    result = false;
                    Requests.RemoveAllRequestsForMonitoringAnswer(uploadScene.MonitoringAnswerId);
                    break;
                }
            }

            return result;
        }
        
        /// <summary>
        /// Checks every file before uploading any, so one missing file removes the whole metadata
        /// item with nothing sent. The result is true only if the callback removed every photo. For
        /// example, with 3 photos and 2 successes, 1 photo remains, so the call returns false and
        /// the remaining photo is retried on a later pass.
        /// </summary>
        private async Task<bool> UploadAllPhotosAsync (UploadMetaData uploadMetaData)
        {
            var blobDirPhotos = uploadMetaData.Photos.ToList();
            _logger.LogNotice($"UploadAllPhotosAsync({uploadMetaData.MonitoringAnswerId}) start with Photo count : {blobDirPhotos.Count}");
            var uploadPhotos = true;

            foreach (var blobDirectoryPhoto in blobDirPhotos)
            {
                if (!System.IO.File.Exists(blobDirectoryPhoto.File.Path))
                {
                    uploadPhotos = false;
                    break;
                }
            }

            if (uploadPhotos)
            {
                await _blobDir.UploadBlobsAsync(blobDirPhotos, HandleOnBlobDirPhotoUploaded, LogWarning, _cancellationToken);

                var result = !uploadMetaData.Photos.Any();
                _logger.LogNotice($"UploadAllPhotosAsync({uploadMetaData.MonitoringAnswerId}) end with result : {result}");
                return result;
            }
            _logger.LogNotice($"UploadAllPhotosAsync({uploadMetaData.MonitoringAnswerId}) : Not exists all files and remove UploadMetaData");
            Requests.RemoveUploadMetaData(uploadMetaData);
            return false;
        }

        /// <summary>
        /// Called per photo by BlobDir. A failed photo is only left in the cached item. After a
        /// success, the photo is removed, progress is broadcast with no result, and once none
        /// remain the directory status becomes CreatingSession.
        /// </summary>
        private async Task HandleOnBlobDirPhotoUploaded(BlobDirPhoto blobDirPhoto, Exception exception)
        {
            if (exception == null)
            {
                _logger.LogNotice("Upload photo was successful and remove UploadMetaDataPhoto");
                Requests.RemoveUploadMetaDataPhoto(_actualUploadMetaData, blobDirPhoto);
                var metaDataResponseXml = _monitoringMetaDataResponseXml.GetXmlAsString(_actualUploadMetaData.MonitoringAnswerId, _actualUploadMetaData, null);
                _broadCastAction.Invoke(metaDataResponseXml, UploadActionName.MonitoringProgressChanged);
                if (_actualUploadMetaData.Photos.Count == 0 )
                {
                    _logger.LogNotice("RemuiExternalCommunication SetDirStatus CreatingSession");
                    await RemuiExternalCommunication.SetDirStatusAsync(_actualUploadMetaData.MonitoringDefinition, _actualUploadMetaData.MonitoringAnswerId, MonitoringDirStatus.CreatingSession);
                }
            }

            await Task.FromResult(0);
        }

        /// <summary>
        /// Passed to BlobDir as its warning callback.
        /// </summary>
        private async Task LogWarning(string message)
        {
            _logger.LogWarning(message);
            await Task.FromResult(0);
        }

        private BlobDir CreateBlobDir()
        {
            var networkClientFactory = new AndroidNetworkClientFactory();
            var blobStorageUrlProvider = new BlobStorageUrlProvider(networkClientFactory);
            var blobStorageService = new BlobStorageService(networkClientFactory);
            
            return new BlobDir(blobStorageUrlProvider, blobStorageService, _connection.ConnectionInitSettings.Url, _connection.UserSessionId.GetValue(), CreateFilesSynchronizationNetworkParams());
        }
        
        private DalleZo.BlobSynchronization.Core.NetworkCommunicationParams CreateFilesSynchronizationNetworkParams()
        {
            var clientCertificateFactory = new AndroidClientCertificateFactory(_connection.ConnectionInitSettings.Context);
            // Blocks until the client certificate is created, so building the manager waits on it.
            var clientCertificate = clientCertificateFactory.CreateAsync(_connection.ConnectionInitSettings.CertificateAlias).Result;
            return new DalleZo.BlobSynchronization.Core.NetworkCommunicationParams
            {
                Certificate = clientCertificate,
                ServerCredential = _connection.ConnectionInitSettings.BasicHttpCredentials,
            };
        }
        
        /// <summary>
        /// A null exception means success; the scene's photo is counted and the photo leaves the
        /// cached queue, which is what UploadAllPhotos checks.
        /// </summary>
        private void UploadPhoto(UploadScene uploadScene, UploadScenePhoto uploadScenePhoto)
        {
            var exception = _connection.UploadPhoto(uploadScenePhoto.UploadScenePhotoRequest, uploadScenePhoto.FilePath);
            if (exception == null)
            {
                _logger.LogNotice("Upload photo was successful");
                uploadScene.AddScenePhoto();
                Requests.RemoveUploadScenePhoto(uploadScene, uploadScenePhoto);
                _logger.LogNotice("Remove scene photo from upload requests");
            }
            else
            {
                _logger.LogNotice("Upload photo was not successful : " + exception);
            }
        }

        /// <summary>
        /// Item1 is the success flag and Item2 the exception. On success the scene is counted, a
        /// SceneTypeUploaded XML is broadcast and status becomes Analyzing.
        /// </summary>
        private async Task SendScene(UploadScene uploadScene)
        {
            var sendSceneInfoRequest = uploadScene.SendSceneInfoRequest;
            _logger.LogNotice("Upload scene info created");
            
            var sendSceneInfoResult = _connection.UploadScene(sendSceneInfoRequest);
            _logger.LogNotice("Upload scene info was sent");
            if (sendSceneInfoResult.Item1)
            {
                uploadScene.AddScene();
                var monitoringSubmitResponseXml = new MonitoringSubmitResponseXml();
                var sceneTypeUploadedXml = monitoringSubmitResponseXml.GetXmlAsString(uploadScene.MonitoringAnswerId, sendSceneInfoRequest);
                _broadCastAction.Invoke(sceneTypeUploadedXml, UploadActionName.SceneTypeUploaded);
                _logger.LogNotice("Upload scene was successful");
                _logger.LogNotice("RemuiExternalCommunication SetDirStatus Analyzing");
                await RemuiExternalCommunication.SetDirStatusAsync(sendSceneInfoRequest.MonitoringDefId, uploadScene.MonitoringAnswerId, MonitoringDirStatus.Analyzing);
            }
            else
            {
                 _logger.LogNotice("Upload scene was not successful");
            }

            // Removal depends only on there being no exception, so a false result without an
            // exception still drops the scene; with an exception it stays for retry.
            if (sendSceneInfoResult.Item2 == null)
            {
                Requests.RemoveUploadScenes(uploadScene);
            }
            else
            {
                var exception = sendSceneInfoResult.Item2;
                _logger.LogNotice("Send scene failed: " + exception.Message);
            }
        }

        private async Task SendMultipleSceneMetaData(SendMultipleScenesRequest sendMultipleScenesRequest)
        {
            var sendMultipleScenesResult = _connection.SendMetaData(sendMultipleScenesRequest);
            _logger.LogNotice($"Upload multiple scene metaData was sent AnswerId {sendMultipleScenesRequest.MonitoringAnsId}, SessionId {sendMultipleScenesRequest.SessionId}");
            if (!sendMultipleScenesResult.Item1)
            {
                _logger.LogNotice("Upload multiple scene metaData was not successful");
            }

            var exception = sendMultipleScenesResult.Item2;
            if (exception == null)
            {
                await ProcessSuccesfullUploadMetaDataAsync(MonitoringDirStatus.Analyzing, sendMultipleScenesResult.Item1);
            }
            else if ((exception is NetworkCommunicationException ex) && (ex.HttpStatusCode == (int)HttpStatusCode.InternalServerError))
            {
                await ProcessSuccesfullUploadMetaDataAsync(MonitoringDirStatus.FinishedVerification, sendMultipleScenesResult.Item1);
            }
            else
            {
                // Any other exception leaves the metadata item cached for the next pass.
                _logger.LogNotice("Send multiple scene metaData failed: " + exception.Message);
            }
        }

        /// <summary>
        /// Removes the cached item first, then broadcasts progress with the send result as the
        /// Result attribute and sets the given directory status.
        /// </summary>
        private async Task ProcessSuccesfullUploadMetaDataAsync(MonitoringDirStatus monitoringDirStatus, bool successful)
        {
            Requests.RemoveUploadMetaData(_actualUploadMetaData);
            var metaDataResponseXml =
                _monitoringMetaDataResponseXml.GetXmlAsString(_actualUploadMetaData.MonitoringAnswerId,
                    _actualUploadMetaData, successful);
            _broadCastAction.Invoke(metaDataResponseXml, UploadActionName.MonitoringProgressChanged);
            _logger.LogNotice($"RemuiExternalCommunication SetDirStatus {monitoringDirStatus.ToString()}");
            await RemuiExternalCommunication.SetDirStatusAsync(_actualUploadMetaData.MonitoringDefinition,
                _actualUploadMetaData.MonitoringAnswerId,
                monitoringDirStatus);
        }

        /// <summary>
        /// Building the request may create and persist the session id. The item is removed when no
        /// exception is returned, whatever Item1 says.
        /// </summary>
        private void SendSession(UploadItem request)
        {
            var submitMonitoring = (SubmitMonitoring) request;
            var sendSessionInfoResult = _connection.SubmitSession(submitMonitoring.GetSendSessionInfoRequest());
            _logger.LogNotice("Upload session info was sent");
            if (!sendSessionInfoResult.Item1)
            {
                _logger.LogNotice("Upload session was not successful");
            }

            if (sendSessionInfoResult.Item2 == null)
            {
                Requests.RemoveSubmitMonitoring(submitMonitoring);
            }
            else
            {
                var exception = sendSessionInfoResult.Item2;
                _logger.LogNotice("Send session failed: " + exception.Message);
            }
        }

        /// <summary>
        /// Same removal rule as the other send methods: only a returned exception keeps the item
        /// cached.
        /// </summary>
        private void SendMergedResultData(UploadItem uploadItem)
        {
            var uploadFrontendStitchData = (UploadSendMergedResult) uploadItem;
            var rirFrontendStitchData = uploadFrontendStitchData.GetRirFrontendStitchData();
            var sendMergedResultSceneResult = _connection.SendMergedResult(rirFrontendStitchData);
            _logger.LogNotice("Merged result was sent");
            if (!sendMergedResultSceneResult.Item1)
            {
                _logger.LogNotice("Upload session was not successful");
            }

            if (sendMergedResultSceneResult.Item2 == null)
            {
                Requests.RemoveMergedResult(uploadFrontendStitchData);
            }
            else
            {
                var exception = sendMergedResultSceneResult.Item2;
                _logger.LogNotice("Send merged result failed: " + exception.Message);
            }
        }
    }
}
